// Replaces OpenTK.Mathematics' Vector4 (OpenTK 4, not served here): a single-precision 4D vector, used as a matrix row.
namespace OpenTK.Mathematics
{
    public struct Vector4
    {
        public float X, Y, Z, W;

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
    }
}
