// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    public class Vec2d
    {
        public double X;
        public double Y;

        public Vec2d() { }
        public Vec2d(double x, double y) { X = x; Y = y; }
        /// <summary>Scales the vector to length 1 (a zero vector stays zero).</summary>
        public Vec2d Normalize() { double l = System.Math.Sqrt(X * X + Y * Y); if (l > 0) { X /= l; Y /= l; } return this; }
        public static Vec2d operator *(Vec2d a, double f) => new Vec2d(a.X * f, a.Y * f);
        public static Vec2d operator /(Vec2d a, double f) => new Vec2d(a.X / f, a.Y / f);
    }
}
