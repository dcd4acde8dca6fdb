// Replaces the outside plug-in Spinning Wheel: the spinning wheel, which the mounted player works to turn the input fiber into the output.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace SpinningWheel.BlockEntities
{
    public class BlockEntitySpinningWheel : BlockEntityContainer
    {
        readonly InventoryGeneric inventory = new InventoryGeneric(2, null, null);
        public override InventoryBase Inventory => inventory;
        public override string InventoryClassName => "spinningwheel";
        /// <summary>The player sitting at the wheel.</summary>
        public EntityAgent MountedBy;
        public ItemSlot InputSlot => inventory[0];
        public ItemSlot OutputSlot => inventory[1];

        /// <summary>One spin: a fiber with spinningProps (output code, quantity) becomes its output in the output slot.</summary>
        protected void SpinInput()
        {
            var props = InputSlot.Itemstack?.ItemAttributes?["spinningProps"];
            if (props == null || !props.Exists) return;
            var output = Api.World.GetItem(new AssetLocation(props["output"].AsString()));
            if (output == null) return;
            InputSlot.TakeOut(1);
            if (OutputSlot.Itemstack == null) OutputSlot.Itemstack = new ItemStack(output, props["quantity"].AsInt(1));
            else OutputSlot.Itemstack.StackSize += props["quantity"].AsInt(1);
            MarkDirty(true);
        }
    }
}
