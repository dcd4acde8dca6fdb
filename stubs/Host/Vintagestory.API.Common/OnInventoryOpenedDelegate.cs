// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A player opened the inventory.</summary>
    public delegate void OnInventoryOpenedDelegate(IPlayer player);
    /// <summary>A player closed the inventory.</summary>
    public delegate void OnInventoryClosedDelegate(IPlayer player);
}
