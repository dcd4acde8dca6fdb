// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public enum EnumAnimationBlendMode { Add = 0, Average = 1, AddAverage = 2 }
}
