// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A slot that holds liquid up to a capacity in litres.</summary>
    public class ItemSlotWatertight : ItemSlotSurvival
    {
        public float capacityLitres;
        public ItemSlotWatertight(InventoryBase inventory, float capacityLitres = 6) : base(inventory)
        {
            this.capacityLitres = capacityLitres;
        }
    }
}
