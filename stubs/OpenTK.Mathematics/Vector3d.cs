// Replaces OpenTK.Mathematics' Vector3d (OpenTK 4, not served here): a double-precision 3D vector.
namespace OpenTK.Mathematics
{
    public struct Vector3d
    {
        public double X, Y, Z;

        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public override string ToString() => $"({X}, {Y}, {Z})";
    }
}
