// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Util
{
    public static class ArrayConvert
    {
        /// <summary>Each three floats as one vector.</summary>
        public static Vec3f[] ToVec3fs(float[] values)
        {
            var result = new Vec3f[values.Length / 3];
            for (int i = 0; i < result.Length; i++) result[i] = new Vec3f(values[3 * i], values[3 * i + 1], values[3 * i + 2]);
            return result;
        }
    }
}
