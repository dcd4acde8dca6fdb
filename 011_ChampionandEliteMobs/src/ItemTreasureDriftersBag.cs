/*
 * Item subclass with an empty constructor, adding no behavior beyond the base Item.
 */
using Vintagestory.API.Common;

namespace Champion_and_Elite_Mobs
{
    public sealed class ItemTreasureDriftersBag : Item
    {
        public ItemTreasureDriftersBag()
        {
        }
    }
}
