// Stand-in for the host game's API.
namespace Vintagestory.API
{
    /// <summary>Parts import the namespace Vintagestory.API; none of them calls a type of it, so it holds only this.</summary>
    internal static class NamespaceAnchor { }
}
