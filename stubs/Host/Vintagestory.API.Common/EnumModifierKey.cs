// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    [System.Flags]
    public enum EnumModifierKey { CTRL = 1, SHIFT = 2, ALT = 4 }
}
