// Stand-in for the host game's API.
namespace Vintagestory.API.Datastructures
{
    /// <summary>Two ints, as a value.</summary>
    public struct FastVec2i
    {
        public int X;
        public int Y;
        public FastVec2i(int x, int y) { X = x; Y = y; }
    }
}
