// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    public class Vec2f
    {
        public float X;
        public float Y;

        public Vec2f() { }
        public Vec2f(float x, float y) { X = x; Y = y; }

        public Vec2f Clone() => new Vec2f(X, Y);
    }
}
