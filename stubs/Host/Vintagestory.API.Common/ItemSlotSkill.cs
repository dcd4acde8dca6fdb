// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A slot that shows a selectable skill rather than holding an item.</summary>
    public class ItemSlotSkill : ItemSlot
    {
        public ItemSlotSkill(InventoryBase inventory) : base(inventory) { }
    }
}
