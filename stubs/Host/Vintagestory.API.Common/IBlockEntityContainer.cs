// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A block entity that holds an inventory.</summary>
    public interface IBlockEntityContainer
    {
        IInventory Inventory { get; }
    }
}
