// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>The inventory of one creative-menu tab: every listed stack, taken without end.</summary>
    public class CreativeInventoryTab : InventoryGeneric
    {
        public CreativeInventoryTab(int quantitySlots, string invId, ICoreAPI api) : base(quantitySlots, invId, api) { }
    }
}
