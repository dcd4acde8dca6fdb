// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>What an explosion breaks: ores, all rock, or only entities.</summary>
    public enum EnumBlastType { OreBlast, RockBlast, EntityBlast }
}
