// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>Whether breaking a clutter block gives the block back.</summary>
    public enum EnumClutterDropRule { NeverObtain, AlwaysObtain, Reparable }
}
