// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public enum EnumItemClass { Block = 0, Item = 1 }
}
