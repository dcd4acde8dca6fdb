// Replaces OpenTK.Mathematics' Vector2d (OpenTK 4, not served here): a double-precision 2D vector.
namespace OpenTK.Mathematics
{
    public struct Vector2d
    {
        public double X, Y;

        public Vector2d(double x, double y) { X = x; Y = y; }

        public override string ToString() => $"({X}, {Y})";
    }
}
