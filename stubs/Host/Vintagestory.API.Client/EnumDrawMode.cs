// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public enum EnumDrawMode { Triangles, Lines, LineStrip }
}
