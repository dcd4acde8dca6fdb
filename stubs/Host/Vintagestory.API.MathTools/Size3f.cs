// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    /// <summary>A size in three dimensions (width x, height y, length z).</summary>
    public class Size3f
    {
        public float Width, Height, Length;
        public Size3f() { }
        public Size3f(float width, float height, float length) { Width = width; Height = height; Length = length; }
    }
}
