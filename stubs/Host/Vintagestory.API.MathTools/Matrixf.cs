// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.MathTools
{
    /// <summary>A 4×4 transform, column-major in Values; each operation is applied after (to the right of) the ones before.</summary>
    public class Matrixf
    {
        public float[] Values = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        public Matrixf Mul(float[] b)
        {
            var a = Values;
            var r = new float[16];
            for (int c = 0; c < 4; c++)
                for (int row = 0; row < 4; row++)
                    for (int k = 0; k < 4; k++)
                        r[c * 4 + row] += a[k * 4 + row] * b[c * 4 + k];
            Values = r;
            return this;
        }

        public Matrixf Identity() { Values = new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }; return this; }
        public Matrixf Translate(double x, double y, double z) => Translate((float)x, (float)y, (float)z);
        public Matrixf Scale(float x, float y, float z) => Mul(new float[] { x, 0, 0, 0, 0, y, 0, 0, 0, 0, z, 0, 0, 0, 0, 1 });
        public Matrixf Translate(float x, float y, float z) => Mul(new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1 });

        public Matrixf RotateYDeg(float deg) => RotateY(deg * (float)Math.PI / 180);

        public Matrixf RotateXDeg(float deg)
        {
            float rad = deg * (float)Math.PI / 180, c = (float)Math.Cos(rad), s = (float)Math.Sin(rad);
            return Mul(new float[] { 1, 0, 0, 0, 0, c, s, 0, 0, -s, c, 0, 0, 0, 0, 1 });
        }

        public Matrixf RotateZDeg(float deg)
        {
            float rad = deg * (float)Math.PI / 180, c = (float)Math.Cos(rad), s = (float)Math.Sin(rad);
            return Mul(new float[] { c, s, 0, 0, -s, c, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });
        }

        public Matrixf RotateX(float rad) => RotateXDeg(rad * 180 / (float)Math.PI);
        public Matrixf RotateZ(float rad) => RotateZDeg(rad * 180 / (float)Math.PI);

        public Matrixf RotateY(float rad)
        {
            float c = (float)Math.Cos(rad), s = (float)Math.Sin(rad);
            return Mul(new float[] { c, 0, -s, 0, 0, 1, 0, 0, s, 0, c, 0, 0, 0, 0, 1 });
        }
    }
}
