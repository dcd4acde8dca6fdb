using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace climbmountain
{
    /// <summary>
    /// Start-of-climb test. It is stricter than StillFacingMountain, which also accepts the side
    /// windows once a climb is active.
    /// </summary>
    internal static class MountainDetector
    {
        /// <summary>
        /// True when the 1×2 column directly in front of the player on the facing axis is solid,
        /// climbable terrain.
        /// </summary>
        public static bool Check3x3Stone(ICoreClientAPI capi, IPlayer player)
        {
            EntityPlayer ent = player.Entity;
            if (ent == null) return false;

            BlockFacing facing = BlockFacing.HorizontalFromYaw(ent.SidedPos.Yaw);
            int dx = facing.Normali.X;
            int dz = facing.Normali.Z;

            // This is the same half-block distance gate as StillFacingMountain: the player must be
            // in the half of their block nearer the wall.
            double rawYaw = System.Math.Abs(dx) == 1 ? ent.Pos.X : ent.Pos.Z;
            double frac = rawYaw - System.Math.Floor(rawYaw);
            double err = (dx + dz) > 0 ? (1.0 - frac) : frac;
            if (err > 0.5) return false;

            int px = (int)System.Math.Floor(ent.Pos.X);
            int pz = (int)System.Math.Floor(ent.Pos.Z);
            int eyeY = (int)System.Math.Floor(ent.Pos.Y);
            IBlockAccessor ba = capi.World.BlockAccessor;

            // 1×2 column immediately in front of the user must both be climbable.
            // This is the "user is staring at a wall" signal.
            int x1 = px + dx;
            int z1 = pz + dz;
            Block front1 = ba.GetBlock(new BlockPos(x1, eyeY,     z1));
            Block front2 = ba.GetBlock(new BlockPos(x1, eyeY + 1, z1));
            bool front1Climbable = front1 != null && front1.Id != 0 && front1.CollisionBoxes != null
                                   && front1.CollisionBoxes.Length > 0 && ClimbMountainConfigSync.IsClimbableMaterial(front1.BlockMaterial);
            bool front2Climbable = front2 != null && front2.Id != 0 && front2.CollisionBoxes != null
                                   && front2.CollisionBoxes.Length > 0 && ClimbMountainConfigSync.IsClimbableMaterial(front2.BlockMaterial);
            // Both blocks must be non-air, have collision boxes, and be of a climbable material.
            return front1Climbable && front2Climbable;
        }
    }
}
