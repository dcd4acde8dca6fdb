// Stand-in for the host game's API.
using Vintagestory.API.Common;
namespace Vintagestory.GameContent
{
    /// <summary>A slot of a display; it knows the display category its item shows in (what it takes is the display's own rule).</summary>
    public class ItemSlotDisplay : ItemSlot
    {
        public string DisplayCategory;
        public ItemSlotDisplay(InventoryBase inventory, string displayCategory) : base(inventory) { DisplayCategory = displayCategory; }
    }
}
