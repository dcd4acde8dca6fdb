using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace WalkingStick
{
    /// <summary>
    /// Sets fire to the flammable blocks that the flame stick's cone reaches.
    /// </summary>
    public static class FlameBlockIgniter
    {
        /// <summary>
        /// Each block whose centre lies within range of start and within half of coneAngle (degrees)
        /// of dir, and that burns (has a burn duration), gets a fire block in the free space above it.
        /// </summary>
        public static void IgniteBlocksInCone(IWorldAccessor world, Vec3d start, Vec3d dir, float range, float coneAngle)
        {
            Block fire = world.GetBlock(new AssetLocation("fire"));
            if (fire == null) return;

            IBlockAccessor ba = world.BlockAccessor;
            double minCos = Math.Cos(coneAngle / 2 * GameMath.DEG2RAD);
            int r = (int)Math.Ceiling(range);
            int sx = (int)Math.Floor(start.X), sy = (int)Math.Floor(start.Y), sz = (int)Math.Floor(start.Z);

            for (int dx = -r; dx <= r; dx++)
            for (int dy = -r; dy <= r; dy++)
            for (int dz = -r; dz <= r; dz++)
            {
                var pos = new BlockPos(sx + dx, sy + dy, sz + dz);
                double vx = pos.X + 0.5 - start.X, vy = pos.Y + 0.5 - start.Y, vz = pos.Z + 0.5 - start.Z;
                double dist = Math.Sqrt(vx * vx + vy * vy + vz * vz);
                if (dist > range || dist < 0.001) continue;
                if ((vx * dir.X + vy * dir.Y + vz * dir.Z) / dist < minCos) continue;

                Block block = ba.GetBlock(pos);
                if (block == null || (block.CombustibleProps?.BurnDuration ?? 0) <= 0) continue;

                BlockPos above = pos.UpCopy();
                if (ba.GetBlock(above)?.BlockId != 0) continue;
                ba.SetBlock(fire.BlockId, above);
            }
        }
    }
}
