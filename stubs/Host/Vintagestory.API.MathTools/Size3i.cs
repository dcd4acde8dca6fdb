// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    /// <summary>A whole-number size in three dimensions (width x, height y, length z).</summary>
    public class Size3i
    {
        public int Width, Height, Length;
        public Size3i() { }
        public Size3i(int width, int height, int length) { Width = width; Height = height; Length = length; }
    }
}
