// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.MathTools
{
    /// <summary>A 4×4 transform, column-major in Values; each operation is applied after (to the right of) the ones before.</summary>
    public class Matrixf
    {
        public float[] Values = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
        /// <summary>A new identity matrix.</summary>
        public static Matrixf Create() => new Matrixf();

        public Matrixf() { }
        public Matrixf(float[] values) { Values = (float[])values.Clone(); }

        public Matrixf Mul(Matrixf b) => Mul(b.Values);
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

        /// <summary>Puts the given matrix in front: Values becomes a × Values.</summary>
        public Matrixf ReverseMul(float[] a) { var own = Values; Values = (float[])a.Clone(); return Mul(own); }

        public Matrixf Set(float[] values) { Values = (float[])values.Clone(); return this; }
        public Matrixf Set(double[] values) { Values = System.Array.ConvertAll(values, v => (float)v); return this; }
        public Matrixf Clone() => new Matrixf { Values = (float[])Values.Clone() };

        /// <summary>The column-major matrix times the vector.</summary>
        public Vec4d TransformVector(Vec4d v)
        {
            var m = Values;
            return new Vec4d(
                m[0] * v.X + m[4] * v.Y + m[8] * v.Z + m[12] * v.W,
                m[1] * v.X + m[5] * v.Y + m[9] * v.Z + m[13] * v.W,
                m[2] * v.X + m[6] * v.Y + m[10] * v.Z + m[14] * v.W,
                m[3] * v.X + m[7] * v.Y + m[11] * v.Z + m[15] * v.W);
        }

        public Vec4f TransformVector(Vec4f v)
        {
            var r = TransformVector(new Vec4d(v.X, v.Y, v.Z, v.W));
            return new Vec4f((float)r.X, (float)r.Y, (float)r.Z, (float)r.W);
        }

        /// <summary>Inverts the matrix in place (left unchanged when it cannot be inverted).</summary>
        public Matrixf Invert()
        {
            var m = Values;
            var inv = new double[16];
            inv[0] = m[5] * m[10] * m[15] - m[5] * m[11] * m[14] - m[9] * m[6] * m[15] + m[9] * m[7] * m[14] + m[13] * m[6] * m[11] - m[13] * m[7] * m[10];
            inv[4] = -m[4] * m[10] * m[15] + m[4] * m[11] * m[14] + m[8] * m[6] * m[15] - m[8] * m[7] * m[14] - m[12] * m[6] * m[11] + m[12] * m[7] * m[10];
            inv[8] = m[4] * m[9] * m[15] - m[4] * m[11] * m[13] - m[8] * m[5] * m[15] + m[8] * m[7] * m[13] + m[12] * m[5] * m[11] - m[12] * m[7] * m[9];
            inv[12] = -m[4] * m[9] * m[14] + m[4] * m[10] * m[13] + m[8] * m[5] * m[14] - m[8] * m[6] * m[13] - m[12] * m[5] * m[10] + m[12] * m[6] * m[9];
            inv[1] = -m[1] * m[10] * m[15] + m[1] * m[11] * m[14] + m[9] * m[2] * m[15] - m[9] * m[3] * m[14] - m[13] * m[2] * m[11] + m[13] * m[3] * m[10];
            inv[5] = m[0] * m[10] * m[15] - m[0] * m[11] * m[14] - m[8] * m[2] * m[15] + m[8] * m[3] * m[14] + m[12] * m[2] * m[11] - m[12] * m[3] * m[10];
            inv[9] = -m[0] * m[9] * m[15] + m[0] * m[11] * m[13] + m[8] * m[1] * m[15] - m[8] * m[3] * m[13] - m[12] * m[1] * m[11] + m[12] * m[3] * m[9];
            inv[13] = m[0] * m[9] * m[14] - m[0] * m[10] * m[13] - m[8] * m[1] * m[14] + m[8] * m[2] * m[13] + m[12] * m[1] * m[10] - m[12] * m[2] * m[9];
            inv[2] = m[1] * m[6] * m[15] - m[1] * m[7] * m[14] - m[5] * m[2] * m[15] + m[5] * m[3] * m[14] + m[13] * m[2] * m[7] - m[13] * m[3] * m[6];
            inv[6] = -m[0] * m[6] * m[15] + m[0] * m[7] * m[14] + m[4] * m[2] * m[15] - m[4] * m[3] * m[14] - m[12] * m[2] * m[7] + m[12] * m[3] * m[6];
            inv[10] = m[0] * m[5] * m[15] - m[0] * m[7] * m[13] - m[4] * m[1] * m[15] + m[4] * m[3] * m[13] + m[12] * m[1] * m[7] - m[12] * m[3] * m[5];
            inv[14] = -m[0] * m[5] * m[14] + m[0] * m[6] * m[13] + m[4] * m[1] * m[14] - m[4] * m[2] * m[13] - m[12] * m[1] * m[6] + m[12] * m[2] * m[5];
            inv[3] = -m[1] * m[6] * m[11] + m[1] * m[7] * m[10] + m[5] * m[2] * m[11] - m[5] * m[3] * m[10] - m[9] * m[2] * m[7] + m[9] * m[3] * m[6];
            inv[7] = m[0] * m[6] * m[11] - m[0] * m[7] * m[10] - m[4] * m[2] * m[11] + m[4] * m[3] * m[10] + m[8] * m[2] * m[7] - m[8] * m[3] * m[6];
            inv[11] = -m[0] * m[5] * m[11] + m[0] * m[7] * m[9] + m[4] * m[1] * m[11] - m[4] * m[3] * m[9] - m[8] * m[1] * m[7] + m[8] * m[3] * m[5];
            inv[15] = m[0] * m[5] * m[10] - m[0] * m[6] * m[9] - m[4] * m[1] * m[10] + m[4] * m[2] * m[9] + m[8] * m[1] * m[6] - m[8] * m[2] * m[5];
            double det = m[0] * inv[0] + m[1] * inv[4] + m[2] * inv[8] + m[3] * inv[12];
            if (det == 0) return this;
            for (int i = 0; i < 16; i++) Values[i] = (float)(inv[i] / det);
            return this;
        }

        public Matrixf Identity() { Values = new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }; return this; }
        public Matrixf Translate(double x, double y, double z) => Translate((float)x, (float)y, (float)z);
        public Matrixf Translate(Vec3f by) => Translate(by.X, by.Y, by.Z);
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

        /// <summary>Turns about X, then Y, then Z (radians).</summary>
        public Matrixf Rotate(float radX, float radY, float radZ) => RotateX(radX).RotateY(radY).RotateZ(radZ);
        public Matrixf RotateX(float rad) => RotateXDeg(rad * 180 / (float)Math.PI);
        public Matrixf RotateZ(float rad) => RotateZDeg(rad * 180 / (float)Math.PI);

        public Matrixf RotateY(float rad)
        {
            float c = (float)Math.Cos(rad), s = (float)Math.Sin(rad);
            return Mul(new float[] { c, 0, -s, 0, 0, 1, 0, 0, s, 0, c, 0, 0, 0, 0, 1 });
        }
    }
}
