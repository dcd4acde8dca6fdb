// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public abstract class BlockBehavior : CollectibleBehavior
    {
        public Block block;

        protected BlockBehavior(Block block) : base(block) { this.block = block; }

        public virtual bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref EnumHandling handling) => false;
        public virtual Vintagestory.API.Client.WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer, ref EnumHandling handling) => new Vintagestory.API.Client.WorldInteraction[0];
    }
}
