// Stand-in for the host game's API.
namespace Vintagestory.ServerMods
{
    public enum DebugDrawMode { RGB, FirstByteGrayscale, LandformRGB, ProvinceRGB }
}
