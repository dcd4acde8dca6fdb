using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AlteVik.Shared.Util
{
    /// <summary>
    /// Shifts block selections onto the controller block of multiblock parts.
    /// </summary>
    internal static class SelectionTargetResolver
    {
        /// <summary>
        /// Works on a clone so the caller's selection is not changed.
        /// </summary>
        public static BlockSelection OffsetToController(BlockSelection blockSel, Vec3i offset)
        {
            BlockSelection sel = blockSel.Clone();
            sel.Position.Add(offset);
            if (sel.HitPosition != null)
            {
                // The hit position is moved the opposite way so it still points at the same world
                // spot, measured from the controller.
                sel.HitPosition = sel.HitPosition.AddCopy(-offset.X, -offset.Y, -offset.Z);
            }
            return sel;
        }

        /// <summary>
        /// Returns null when the controller is more than maxOffset blocks away on any axis, so
        /// distant or unrelated blocks are not redirected. Unless flippable, a mirrored layout (the
        /// controller on the negative side of the selection) is not redirected either.
        /// </summary>
        public static BlockSelection NormalizeToController(BlockSelection blockSel, BlockPos controllerPos, int maxOffset = 1, bool flippable = true)
        {
            if (blockSel.Position.Equals(controllerPos))
            {
                return blockSel;
            }

            int dx = controllerPos.X - blockSel.Position.X;
            int dy = controllerPos.Y - blockSel.Position.Y;
            int dz = controllerPos.Z - blockSel.Position.Z;
            if (System.Math.Abs(dx) > maxOffset ||
                System.Math.Abs(dy) > maxOffset ||
                System.Math.Abs(dz) > maxOffset ||
                (!flippable && (dx < 0 || dy < 0 || dz < 0)))
            {
                return null;
            }

            return OffsetToController(blockSel, new Vec3i(dx, dy, dz));
        }
    }
}
