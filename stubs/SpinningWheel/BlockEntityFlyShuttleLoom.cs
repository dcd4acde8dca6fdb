// Replaces the outside plug-in Spinning Wheel: the fly-shuttle loom, which the mounted player works to weave the input thread into the output.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace SpinningWheel.BlockEntities
{
    public class BlockEntityFlyShuttleLoom : BlockEntityContainer
    {
        readonly InventoryGeneric inventory = new InventoryGeneric(2, null, null);
        public override InventoryBase Inventory => inventory;
        public override string InventoryClassName => "flyshuttleloom";
        /// <summary>The player sitting at the loom.</summary>
        public EntityAgent MountedBy;
        public ItemSlot InputSlot => inventory[0];
        public ItemSlot OutputSlot => inventory[1];

        /// <summary>One weave: a thread with weavingProps (input quantity, output code, quantity) becomes its output in the output slot.</summary>
        protected void WeaveInput()
        {
            var props = InputSlot.Itemstack?.ItemAttributes?["weavingProps"];
            if (props == null || !props.Exists || InputSlot.StackSize < props["inputQuantity"].AsInt(1)) return;
            var output = Api.World.GetItem(new AssetLocation(props["output"].AsString()));
            if (output == null) return;
            InputSlot.TakeOut(props["inputQuantity"].AsInt(1));
            if (OutputSlot.Itemstack == null) OutputSlot.Itemstack = new ItemStack(output, props["quantity"].AsInt(1));
            else OutputSlot.Itemstack.StackSize += props["quantity"].AsInt(1);
            MarkDirty(true);
        }
    }
}
