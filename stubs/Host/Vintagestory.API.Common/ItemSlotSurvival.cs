// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A plain slot of a survival inventory: it holds anything.</summary>
    public class ItemSlotSurvival : ItemSlot
    {
        public ItemSlotSurvival(InventoryBase inventory) : base(inventory) { }
    }
}
