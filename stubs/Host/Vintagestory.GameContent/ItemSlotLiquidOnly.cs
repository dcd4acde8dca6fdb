// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A slot that holds only liquids, up to a capacity in litres.</summary>
    public class ItemSlotLiquidOnly : ItemSlot
    {
        public float CapacityLitres;

        public ItemSlotLiquidOnly(InventoryBase inventory, float capacityLitres) : base(inventory) { CapacityLitres = capacityLitres; }

        public override bool CanHold(ItemSlot sourceSlot) => BlockLiquidContainerBase.GetContainableProps(sourceSlot?.Itemstack) != null;

        public override int GetRemainingSlotSpace(ItemStack forItemstack)
        {
            var props = BlockLiquidContainerBase.GetContainableProps(forItemstack);
            return props == null ? 0 : System.Math.Max(0, (int)(CapacityLitres * props.ItemsPerLitre) - StackSize);
        }
    }
}
