/*
 * Liquid-only coffeepot slot that adds no behavior beyond the capacity passed to its base.
 */
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace CoffeeMod
{
    internal class ItemSlotCoffeepotLiquid : ItemSlotLiquidOnly
    {
        public ItemSlotCoffeepotLiquid(InventoryBase inventory, float capacityLitres) : base(inventory, capacityLitres)
        {
        }
    }
}
