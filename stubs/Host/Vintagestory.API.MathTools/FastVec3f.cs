// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    /// <summary>A plain three-float vector value.</summary>
    public struct FastVec3f
    {
        public float X, Y, Z;
        public FastVec3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public static implicit operator Vec3f(FastVec3f v) => new Vec3f(v.X, v.Y, v.Z);
        public static implicit operator FastVec3f(Vec3f v) => v == null ? default : new FastVec3f(v.X, v.Y, v.Z);
    }
}
