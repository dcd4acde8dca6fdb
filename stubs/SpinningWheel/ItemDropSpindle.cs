// Replaces the outside plug-in Spinning Wheel: the drop spindle, which spins the fiber held in the off hand, one spin per finished use.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace SpinningWheel.Items
{
    public class ItemDropSpindle : Item
    {
        /// <summary>A use of at least 1.9 s with spinnable fiber (attribute spinningProps: output code and quantity) in the off hand is one spin; after spinsPerCompletion spins one fiber becomes the output.
        /// The spindle keeps the count of the finished cycle ("spins") until the next spin starts a new one.</summary>
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (secondsUsed < 1.9f || slot?.Itemstack == null) return;
            var fiberSlot = byEntity.LeftHandItemSlot;
            var props = fiberSlot?.Itemstack?.ItemAttributes?["spinningProps"];
            if (props == null || !props.Exists) return;

            int needed = Attributes?["spinsPerCompletion"].AsInt(2) ?? 2;
            var attrs = slot.Itemstack.Attributes;
            int spins = attrs.GetInt("spins");
            if (spins >= needed) spins = 0;
            attrs.SetInt("spins", ++spins);
            attrs.SetString("outputType", props["output"].AsString());
            attrs.SetInt("outputQuantity", props["quantity"].AsInt(1));
            if (spins < needed) return;

            var output = byEntity.World.GetItem(new AssetLocation(props["output"].AsString()));
            fiberSlot.TakeOut(1);
            fiberSlot.MarkDirty();
            if (output == null) return;
            var stack = new ItemStack(output, props["quantity"].AsInt(1));
            var player = (byEntity as EntityPlayer)?.Player;
            if (player == null || !player.InventoryManager.TryGiveItemstack(stack)) byEntity.World.SpawnItemEntity(stack, byEntity.Pos.XYZ);
        }
    }
}
