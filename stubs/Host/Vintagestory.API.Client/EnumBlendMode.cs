// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public enum EnumBlendMode { Standard, Brighten, Multiply, PremultipliedAlpha, Glow, Overlay }
}
