// Replaces OpenTK.Mathematics' Vector3 (OpenTK 4, not served here): a single-precision 3D vector.
using System;

namespace OpenTK.Mathematics
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static readonly Vector3 UnitX = new Vector3(1f, 0f, 0f);
        public static readonly Vector3 UnitY = new Vector3(0f, 1f, 0f);

        public float LengthSquared => X * X + Y * Y + Z * Z;

        public static float Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static Vector3 Normalize(Vector3 v)
        {
            float length = MathF.Sqrt(v.LengthSquared);
            // A zero-length vector comes back unchanged here. OpenTK divides by the zero length
            // instead, which gives NaN components.
            return length == 0f ? v : v * (1f / length);
        }

        /// <summary>Rotates v by the unit quaternion q (q v q*).</summary>
        public static Vector3 Transform(Vector3 v, Quaternion q)
        {
            var u = new Vector3(q.X, q.Y, q.Z);
            Vector3 t = 2f * Cross(u, v);
            return v + q.W * t + Cross(u, t);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator *(float s, Vector3 v) => new Vector3(s * v.X, s * v.Y, s * v.Z);
        public static Vector3 operator *(Vector3 v, float s) => s * v;

        public override string ToString() => $"({X}, {Y}, {Z})";
    }
}
