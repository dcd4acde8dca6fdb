// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>Where an entity lives, which decides its physics (air: no gravity).</summary>
    public enum EnumHabitat { Land, Sea, Air, Underwater }
}
