// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A move of items between slots (only named in signatures so far).</summary>
    public class ItemStackMoveOperation
    {
    }
}
