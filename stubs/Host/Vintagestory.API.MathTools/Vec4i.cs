// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    public class Vec4i
    {
        public int X, Y, Z, W;
        public Vec4i() { }
        public Vec4i(int x, int y, int z, int w) { X = x; Y = y; Z = z; W = w; }
        public Vec4i(BlockPos pos, int w) : this(pos.X, pos.Y, pos.Z, w) { }
    }
}
