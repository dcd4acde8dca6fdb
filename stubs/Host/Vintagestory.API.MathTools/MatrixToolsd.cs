// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    public static class MatrixToolsd
    {
        /// <summary>Projects a world point through the column-major view and projection matrices to window coordinates (Y from the bottom); Z is the clip-space w, negative behind the camera.</summary>
        public static Vec3d Project(Vec3d pos, double[] projection, double[] view, int width, int height)
        {
            double[] v = Mul(view, pos.X, pos.Y, pos.Z, 1);
            double[] c = Mul(projection, v[0], v[1], v[2], v[3]);
            if (c[3] == 0) return new Vec3d(0, 0, 0);
            return new Vec3d((c[0] / c[3] * 0.5 + 0.5) * width, (c[1] / c[3] * 0.5 + 0.5) * height, c[3]);
        }

        static double[] Mul(double[] m, double x, double y, double z, double w) => new[]
        {
            m[0] * x + m[4] * y + m[8] * z + m[12] * w,
            m[1] * x + m[5] * y + m[9] * z + m[13] * w,
            m[2] * x + m[6] * y + m[10] * z + m[14] * w,
            m[3] * x + m[7] * y + m[11] * z + m[15] * w,
        };
    }
}
