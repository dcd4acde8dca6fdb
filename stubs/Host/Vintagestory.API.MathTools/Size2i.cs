// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    public class Size2i
    {
        public int Width;
        public int Height;

        public Size2i() { }
        public Size2i(int width, int height) { Width = width; Height = height; }
    }
}
