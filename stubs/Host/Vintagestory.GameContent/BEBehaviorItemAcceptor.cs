// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>Holds the item a powered item-accepting block builds, and its collectible.</summary>
    public class BEBehaviorItemAcceptor : BlockEntityBehavior
    {
        public ItemStack builditem;
        public CollectibleObject builditemcollectible;

        public BEBehaviorItemAcceptor(BlockEntity blockentity) : base(blockentity) { }
    }
}
