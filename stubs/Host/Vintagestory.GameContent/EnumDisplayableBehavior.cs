// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>How a displayed item sits: plainly, or upright like a barrel that nothing may overlap.</summary>
    public enum EnumDisplayableBehavior
    {
        Default,
        Barrel
    }
}
