// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public class DummyInventory : InventoryGeneric
    {
        public DummyInventory(ICoreAPI api, int quantitySlots = 1) : base(quantitySlots, "dummy", null, api) { }
    }
}
