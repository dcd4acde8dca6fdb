// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>What heating does to a collectible.</summary>
    public enum EnumSmeltType { Smelt, Fire, Bake, Cook, Convert }
}
