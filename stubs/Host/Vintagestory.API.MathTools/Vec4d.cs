// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    public class Vec4d
    {
        /// <summary>Squared distance of the X, Y, Z part to the point.</summary>
        public double SquareDistanceTo(Vec3d pos) { double dx = X - pos.X, dy = Y - pos.Y, dz = Z - pos.Z; return dx * dx + dy * dy + dz * dz; }
        public double X, Y, Z, W;

        public Vec4d() { }
        public Vec4d(double x, double y, double z, double w) { X = x; Y = y; Z = z; W = w; }

        public Vec3d XYZ => new Vec3d(X, Y, Z);
    }
}
