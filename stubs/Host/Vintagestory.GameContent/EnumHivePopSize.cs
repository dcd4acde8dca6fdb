// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    public enum EnumHivePopSize { Nonviable = 0, Small = 1, Large = 2 }
}
