using gates.src.blockentity;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace gates.src.block
{
    /// <summary>
    /// A multiblock that opens and closes: an interaction with the model block or any spacer goes to the
    /// model's block entity, and removing a spacer removes the whole structure.
    /// </summary>
    public abstract class OpenableMultiBlock : AbstractMultiBlock
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            if (!DoesBehaviorAllow(world, byPlayer, blockSel))
            {
                return true;
            }

            var modelPos = FindStartPositionOfMultiblockByPos(blockSel.Position);
            GetBlockEntityOfInteraction<MultiBlockEntity>(modelPos, world)?.OnBlockInteract();
            return true;
        }

        public override void OnBlockRemoved(IWorldAccessor world, BlockPos blockPos)
        {
            base.OnBlockRemoved(world, blockPos);

            if (Code.ToString() != ModelBlock().Code.ToString())
            {
                var modelPos = FindStartPositionOfMultiblockByPos(blockPos);
                GetBlock<OpenableMultiBlock>(modelPos, world)?.OnBlockRemoved(world, modelPos);
            }
        }
    }
}
