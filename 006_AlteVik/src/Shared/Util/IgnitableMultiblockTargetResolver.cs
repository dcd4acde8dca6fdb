/*
 * Moves a block selection from a non-controller part of a multiblock onto its controller, but only
 * when the controller block offers IIgnitable. On success it changes the given BlockSelection in
 * place (position, block and hit position) and returns true. Every false return happens before any
 * change.
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Shared.Util;

public static class IgnitableMultiblockTargetResolver
{
    public static bool TryResolve(IWorldAccessor world, BlockSelection? blockSel)
    {
        if (world == null || blockSel?.Position == null)
        {
            return false;
        }

        if (world.BlockAccessor.GetBlock(blockSel.Position) is not IMultiblockOffset multiblock)
        {
            return false;
        }

        // A copy is kept because blockSel.Position is overwritten below, and the hit-position
        // shift still needs the original coordinates.
        var selectedPos = blockSel.Position.Copy();
        var controlPos = multiblock.GetControlBlockPos(selectedPos);

        // Returns false when the selection already points at the controller, since there is
        // nothing to redirect.
        if (controlPos == null ||
            (controlPos.X == selectedPos.X &&
             controlPos.Y == selectedPos.Y &&
             controlPos.Z == selectedPos.Z &&
             controlPos.dimension == selectedPos.dimension))
        {
            return false;
        }

        var controlBlock = world.BlockAccessor.GetBlock(controlPos);
        var ignitable = controlBlock.GetInterface<IIgnitable>(world, controlPos);
        if (ignitable == null)
        {
            return false;
        }

        if (blockSel.HitPosition != null)
        {
            // Example: a part one block east of the controller (dx 1) with hit X 0.5 gets hit X
            // 1.5, now measured from the controller block.
            blockSel.HitPosition = blockSel.HitPosition.AddCopy(
                selectedPos.X - controlPos.X,
                selectedPos.Y - controlPos.Y,
                selectedPos.Z - controlPos.Z);
        }

        blockSel.Position.Set(controlPos);
        blockSel.Block = controlBlock;

        return true;
    }
}
