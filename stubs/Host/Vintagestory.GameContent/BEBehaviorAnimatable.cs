// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>Gives a block entity an animation util for its shape.</summary>
    public class BEBehaviorAnimatable : BlockEntityBehavior
    {
        public BlockEntityAnimationUtil animUtil;

        public BEBehaviorAnimatable(BlockEntity blockentity) : base(blockentity) { }

        public override void Initialize(ICoreAPI api, JsonObject properties)
        {
            base.Initialize(api, properties);
            animUtil = new BlockEntityAnimationUtil(api, Blockentity);
        }
    }
}
