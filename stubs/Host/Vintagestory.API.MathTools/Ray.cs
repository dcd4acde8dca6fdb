// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.MathTools
{
    /// <summary>A ray: a start point and a direction.</summary>
    public class Ray
    {
        public Vec3d origin;
        public Vec3d dir;

        public Ray() { origin = new Vec3d(); dir = new Vec3d(); }
        public Ray(Vec3d origin, Vec3d dir) { this.origin = origin; this.dir = dir; }

        /// <summary>A ray from the position looking along pitch and yaw (radians), as long as the range.</summary>
        public static Ray FromAngles(Vec3d pos, float pitch, float yaw, float range)
        {
            double cosPitch = Math.Cos(pitch);
            var dir = new Vec3d(-Math.Sin(yaw) * cosPitch, Math.Sin(pitch), -Math.Cos(yaw) * cosPitch);
            return new Ray(pos.Clone(), new Vec3d(dir.X * range, dir.Y * range, dir.Z * range));
        }
    }
}
