// Replaces OpenTK.Mathematics' Matrix4 (OpenTK 4, not served here): a 4x4 matrix for row vectors (v * M), translation in Row3.
using System;

namespace OpenTK.Mathematics
{
    public struct Matrix4
    {
        public Vector4 Row0, Row1, Row2, Row3;

        public Matrix4(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
            float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
        {
            Row0 = new Vector4(m11, m12, m13, m14);
            Row1 = new Vector4(m21, m22, m23, m24);
            Row2 = new Vector4(m31, m32, m33, m34);
            Row3 = new Vector4(m41, m42, m43, m44);
        }

        public static readonly Matrix4 Identity = new Matrix4(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);

        /// <summary>
        /// These are getters only, unlike OpenTK, whose M11 to M44 can also be set.
        /// </summary>
        public float M11 => Row0.X; public float M12 => Row0.Y; public float M13 => Row0.Z; public float M14 => Row0.W;
        public float M21 => Row1.X; public float M22 => Row1.Y; public float M23 => Row1.Z; public float M24 => Row1.W;
        public float M31 => Row2.X; public float M32 => Row2.Y; public float M33 => Row2.Z; public float M34 => Row2.W;
        public float M41 => Row3.X; public float M42 => Row3.Y; public float M43 => Row3.Z; public float M44 => Row3.W;

        /// <summary>
        /// This indexer is private here and has no setter. OpenTK exposes a public row-and-column
        /// indexer that can be both read and written.
        /// </summary>
        float this[int row, int col]
        {
            get
            {
                Vector4 r = row == 0 ? Row0 : row == 1 ? Row1 : row == 2 ? Row2 : Row3;
                return col == 0 ? r.X : col == 1 ? r.Y : col == 2 ? r.Z : r.W;
            }
        }

        static Matrix4 FromArray(float[,] m) => new Matrix4(m[0, 0], m[0, 1], m[0, 2], m[0, 3], m[1, 0], m[1, 1], m[1, 2], m[1, 3],
            m[2, 0], m[2, 1], m[2, 2], m[2, 3], m[3, 0], m[3, 1], m[3, 2], m[3, 3]);

        public static Matrix4 CreateScale(float scale) => CreateScale(scale, scale, scale);

        public static Matrix4 CreateScale(float x, float y, float z) => new Matrix4(x, 0, 0, 0, 0, y, 0, 0, 0, 0, z, 0, 0, 0, 0, 1);

        public static Matrix4 CreateTranslation(float x, float y, float z) => new Matrix4(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1);

        /// <summary>Turns +X toward +Y (and +Y toward -X) for a positive angle.</summary>
        public static Matrix4 CreateRotationZ(float angle)
        {
            float c = MathF.Cos(angle), s = MathF.Sin(angle);
            return new Matrix4(c, s, 0, 0, -s, c, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
        }

        public static Matrix4 CreateFromQuaternion(Quaternion q)
        {
            float x = q.X, y = q.Y, z = q.Z, w = q.W;
            return new Matrix4(
                1 - 2 * (y * y + z * z), 2 * (x * y + z * w), 2 * (x * z - y * w), 0,
                2 * (x * y - z * w), 1 - 2 * (x * x + z * z), 2 * (y * z + x * w), 0,
                2 * (x * z + y * w), 2 * (y * z - x * w), 1 - 2 * (x * x + y * y), 0,
                0, 0, 0, 1);
        }

        public static Matrix4 operator *(Matrix4 a, Matrix4 b)
        {
            var m = new float[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++) m[i, j] += a[i, k] * b[k, j];
            return FromArray(m);
        }

        /// <summary>The inverse by Gauss-Jordan elimination with partial pivoting; a singular matrix throws.</summary>
        public static Matrix4 Invert(Matrix4 mat)
        {
            var a = new float[4, 8];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++) a[i, j] = mat[i, j];
                a[i, 4 + i] = 1f;
            }
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < 4; r++) if (MathF.Abs(a[r, col]) > MathF.Abs(a[pivot, col])) pivot = r;
                if (a[pivot, col] == 0f) throw new InvalidOperationException("Matrix is singular and cannot be inverted.");
                for (int j = 0; j < 8; j++) (a[col, j], a[pivot, j]) = (a[pivot, j], a[col, j]);
                float p = a[col, col];
                for (int j = 0; j < 8; j++) a[col, j] /= p;
                for (int r = 0; r < 4; r++)
                {
                    if (r == col || a[r, col] == 0f) continue;
                    float f = a[r, col];
                    for (int j = 0; j < 8; j++) a[r, j] -= f * a[col, j];
                }
            }
            var inv = new float[4, 4];
            for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) inv[i, j] = a[i, 4 + j];
            return FromArray(inv);
        }

        /// <summary>The rotation of the upper 3x3 (rows normalized to drop scale) as a unit quaternion.</summary>
        public Quaternion ExtractRotation()
        {
            // Rows are always normalized here. OpenTK's ExtractRotation takes a rowNormalize flag,
            // which defaults to true.
            var r = new float[3, 3];
            for (int i = 0; i < 3; i++)
            {
                float len = MathF.Sqrt(this[i, 0] * this[i, 0] + this[i, 1] * this[i, 1] + this[i, 2] * this[i, 2]);
                for (int j = 0; j < 3; j++) r[i, j] = len == 0f ? 0f : this[i, j] / len;
            }
            // r is the transpose of the column-vector rotation matrix R, so R[i,j] = r[j,i].
            float trace = r[0, 0] + r[1, 1] + r[2, 2];
            float x, y, z, w;
            if (trace > 0f)
            {
                float s = MathF.Sqrt(trace + 1f) * 2f;
                w = 0.25f * s; x = (r[1, 2] - r[2, 1]) / s; y = (r[2, 0] - r[0, 2]) / s; z = (r[0, 1] - r[1, 0]) / s;
            }
            else if (r[0, 0] > r[1, 1] && r[0, 0] > r[2, 2])
            {
                float s = MathF.Sqrt(1f + r[0, 0] - r[1, 1] - r[2, 2]) * 2f;
                w = (r[1, 2] - r[2, 1]) / s; x = 0.25f * s; y = (r[1, 0] + r[0, 1]) / s; z = (r[2, 0] + r[0, 2]) / s;
            }
            else if (r[1, 1] > r[2, 2])
            {
                float s = MathF.Sqrt(1f + r[1, 1] - r[0, 0] - r[2, 2]) * 2f;
                w = (r[2, 0] - r[0, 2]) / s; x = (r[1, 0] + r[0, 1]) / s; y = 0.25f * s; z = (r[2, 1] + r[1, 2]) / s;
            }
            else
            {
                float s = MathF.Sqrt(1f + r[2, 2] - r[0, 0] - r[1, 1]) * 2f;
                w = (r[0, 1] - r[1, 0]) / s; x = (r[2, 0] + r[0, 2]) / s; y = (r[2, 1] + r[1, 2]) / s; z = 0.25f * s;
            }
            return new Quaternion(x, y, z, w);
        }
    }
}
