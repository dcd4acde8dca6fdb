// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    /// <summary>A plain three-float vector value.</summary>
    public struct FastVec3f
    {
        public float X, Y, Z;
        public FastVec3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public FastVec3f(Vec3f v) { X = v.X; Y = v.Y; Z = v.Z; }
        public float Length() => (float)System.Math.Sqrt(X * X + Y * Y + Z * Z);
        public FastVec3f Normalize() { float l = Length(); return l == 0 ? this : new FastVec3f(X / l, Y / l, Z / l); }
        public FastVec3f Cross(FastVec3f b) => new FastVec3f(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
        public float Dot(FastVec3f b) => X * b.X + Y * b.Y + Z * b.Z;
        public static FastVec3f operator *(FastVec3f v, float f) => new FastVec3f(v.X * f, v.Y * f, v.Z * f);
        public static implicit operator Vec3f(FastVec3f v) => new Vec3f(v.X, v.Y, v.Z);
        public static implicit operator FastVec3f(Vec3f v) => v == null ? default : new FastVec3f(v.X, v.Y, v.Z);
    }
}
