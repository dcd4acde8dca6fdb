// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    public class Vec4f
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public float R { get => X; set => X = value; }
        public float G { get => Y; set => Y = value; }
        public float B { get => Z; set => Z = value; }
        public float A { get => W; set => W = value; }

        public Vec4f() { }

        /// <summary>X, Y, Z, W by index 0..3.</summary>
        public float this[int index]
        {
            get => index switch { 0 => X, 1 => Y, 2 => Z, _ => W };
            set { switch (index) { case 0: X = value; break; case 1: Y = value; break; case 2: Z = value; break; default: W = value; break; } }
        }
        public Vec3f XYZ => new Vec3f(X, Y, Z);
        public Vec4f(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        public Vec4f Set(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; return this; }
        /// <summary>Scales X, Y and Z to length 1 (W unchanged).</summary>
        public Vec4f NormalizeXYZ()
        {
            float len = (float)System.Math.Sqrt(X * X + Y * Y + Z * Z);
            if (len > 0) { X /= len; Y /= len; Z /= len; }
            return this;
        }
        public override string ToString() => "x=" + X + ", y=" + Y + ", z=" + Z + ", w=" + W;
    }
}
