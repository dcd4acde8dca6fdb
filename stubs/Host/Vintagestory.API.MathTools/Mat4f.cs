// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    /// <summary>4x4 matrix helpers on column-major float[16] arrays; each op writes into its first argument.</summary>
    public static class Mat4f
    {
        public static float[] Create() => Identity(new float[16]);

        public static float[] Identity(float[] m)
        {
            for (int i = 0; i < 16; i++) m[i] = i % 5 == 0 ? 1 : 0;
            return m;
        }

        public static float[] Copy(float[] output, float[] a)
        {
            System.Array.Copy(a, output, 16);
            return output;
        }

        public static float[] Mul(float[] output, float[] a, float[] b) => Multiply(output, a, b);

        /// <summary>The point (x, y, z) transformed by the matrix, into output.</summary>
        public static void MulWithVec3_Position(float[] matrix, float x, float y, float z, Vec3f output)
        {
            output.X = matrix[0] * x + matrix[4] * y + matrix[8] * z + matrix[12];
            output.Y = matrix[1] * x + matrix[5] * y + matrix[9] * z + matrix[13];
            output.Z = matrix[2] * x + matrix[6] * y + matrix[10] * z + matrix[14];
        }

        public static float[] Multiply(float[] output, float[] a, float[] b)
        {
            var r = new float[16];
            for (int c = 0; c < 4; c++)
                for (int row = 0; row < 4; row++)
                {
                    float s = 0;
                    for (int k = 0; k < 4; k++) s += a[k * 4 + row] * b[c * 4 + k];
                    r[c * 4 + row] = s;
                }
            return Copy(output, r);
        }

        public static float[] Translate(float[] output, float[] input, float x, float y, float z)
        {
            var t = Create();
            t[12] = x; t[13] = y; t[14] = z;
            return Multiply(output, input, t);
        }

        public static float[] Scale(float[] output, float[] input, float[] v)
        {
            var s = Create();
            s[0] = v[0]; s[5] = v[1]; s[10] = v[2];
            return Multiply(output, input, s);
        }

        public static float[] RotateX(float[] output, float[] input, float rad)
        {
            var r = Create();
            float c = (float)System.Math.Cos(rad), s = (float)System.Math.Sin(rad);
            r[5] = c; r[6] = s; r[9] = -s; r[10] = c;
            return Multiply(output, input, r);
        }

        public static float[] RotateY(float[] output, float[] input, float rad)
        {
            var r = Create();
            float c = (float)System.Math.Cos(rad), s = (float)System.Math.Sin(rad);
            r[0] = c; r[2] = -s; r[8] = s; r[10] = c;
            return Multiply(output, input, r);
        }

        public static float[] RotateZ(float[] output, float[] input, float rad)
        {
            var r = Create();
            float c = (float)System.Math.Cos(rad), s = (float)System.Math.Sin(rad);
            r[0] = c; r[1] = s; r[4] = -s; r[5] = c;
            return Multiply(output, input, r);
        }
    }
}
