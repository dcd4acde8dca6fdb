// Stand-in for the host game's API.
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace Vintagestory.GameContent
{
    /// <summary>Target finding shared by the stand-in's AI tasks.</summary>
    internal static class AiTaskTargets
    {
        /// <summary>Whether the entity's code path matches one of the codes (a trailing * matches any rest).</summary>
        public static bool Matches(Entity e, string[] codes)
            => e?.Code != null && codes != null && codes.Any(c => WildcardUtil.Match(c, e.Code.Path) || WildcardUtil.Match(c, e.Code.ToString()));

        /// <summary>The nearest living entity (not the seeker) matching the codes within range, or any player when codes is null.</summary>
        public static Entity Nearest(EntityAgent self, float range, string[] codes)
            => self.World.GetNearestEntity(self.ServerPos.XYZ, range, range, e => e != self && e.Alive && (codes == null ? e is EntityPlayer : Matches(e, codes)));

        /// <summary>The point the given distance from the entity, straight away from (or towards, with negative distance) the other position.</summary>
        public static Vec3d Away(Entity self, Vec3d from, double distance)
        {
            var me = self.ServerPos.XYZ;
            double dx = me.X - from.X, dz = me.Z - from.Z, len = Math.Sqrt(dx * dx + dz * dz);
            if (len < 1e-6) { dx = 1; dz = 0; len = 1; }
            return new Vec3d(me.X + dx / len * distance, me.Y, me.Z + dz / len * distance);
        }

        public static void LookAt(Entity self, Vec3d target)
        {
            double dx = target.X - self.ServerPos.X, dz = target.Z - self.ServerPos.Z;
            self.ServerPos.Yaw = (float)Math.Atan2(dx, dz);
        }
    }
}
