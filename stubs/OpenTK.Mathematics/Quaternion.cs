// Replaces OpenTK.Mathematics' Quaternion (OpenTK 4, not served here): a rotation as (X, Y, Z, W).
namespace OpenTK.Mathematics
{
    public struct Quaternion
    {
        public float X, Y, Z, W;

        public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        public static readonly Quaternion Identity = new Quaternion(0f, 0f, 0f, 1f);
    }
}
