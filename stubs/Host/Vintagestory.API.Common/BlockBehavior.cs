// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public abstract class BlockBehavior : CollectibleBehavior
    {
        public Block block;

        protected BlockBehavior(Block block) : base(block) { this.block = block; }

        /// <summary>May add to or change the name shown for the placed block.</summary>
        public virtual void GetPlacedBlockName(System.Text.StringBuilder sb, IWorldAccessor world, Vintagestory.API.MathTools.BlockPos pos) { }
        public virtual bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref EnumHandling handling) => false;
        /// <summary>Text the behaviour adds to the placed block's info.</summary>
        public virtual string GetPlacedBlockInfo(IWorldAccessor world, Vintagestory.API.MathTools.BlockPos pos, IPlayer forPlayer) => "";
        /// <summary>The block is being broken by a player.</summary>
        public virtual void OnBlockBroken(IWorldAccessor world, Vintagestory.API.MathTools.BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier, ref EnumHandling handling) { }
        /// <summary>The block was removed from the world at pos.</summary>
        public virtual void OnBlockRemoved(IWorldAccessor world, Vintagestory.API.MathTools.BlockPos pos, ref EnumHandling handling) { }
        public virtual Vintagestory.API.Common.WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer, ref EnumHandling handling) => new Vintagestory.API.Common.WorldInteraction[0];
    }
}
