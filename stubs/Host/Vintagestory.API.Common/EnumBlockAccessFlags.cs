// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    [System.Flags]
    public enum EnumBlockAccessFlags { None = 0, BuildOrBreak = 1, Use = 2, Traverse = 4 }
}
