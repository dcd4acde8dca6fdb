// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public enum EnumEntityAnimationEndHandling { Repeat, Hold, Stop, EaseOut }
}
