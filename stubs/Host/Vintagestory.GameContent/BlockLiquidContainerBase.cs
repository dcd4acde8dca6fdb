// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    public class BlockLiquidContainerBase : BlockContainer, ILiquidSource, ILiquidSink
    {
        /// <summary>The liquid's container properties, or null when the stack is no liquid.</summary>
        public static WaterTightContainableProps GetContainableProps(ItemStack stack)
        {
            var attr = stack?.Collectible?.Attributes?["waterTightContainerProps"];
            return attr != null && attr.Exists ? attr.AsObject<WaterTightContainableProps>() : null;
        }

        /// <summary>The liquid in the container stack (its first content).</summary>
        public virtual ItemStack GetContent(ItemStack containerStack)
        {
            var contents = GetContents(api?.World, containerStack);
            return contents.Length > 0 ? contents[0] : null;
        }

        /// <summary>Takes up to quantityItems of the liquid out of the container stack; null when it is empty.</summary>
        public virtual ItemStack TryTakeContent(ItemStack containerStack, int quantityItems)
        {
            var content = GetContent(containerStack);
            if (content == null) return null;
            var taken = content.Clone();
            taken.StackSize = System.Math.Min(quantityItems, content.StackSize);
            content.StackSize -= taken.StackSize;
            SetContents(containerStack, content.StackSize > 0 ? new[] { content } : new ItemStack[0]);
            return taken;
        }

        public virtual float CapacityLitres => Attributes?["capacityLitres"].AsFloat(10) ?? 10;

        /// <summary>Adds up to desiredLitres of the liquid (within capacity, onto the same liquid or none) to current; returns the items moved.</summary>
        protected int AddLiquid(ref ItemStack current, ItemStack liquidStack, float desiredLitres)
        {
            var props = GetContainableProps(liquidStack);
            if (props == null || (current != null && !current.Equals(api?.World, liquidStack))) return 0;
            int have = current?.StackSize ?? 0;
            int room = (int)(CapacityLitres * props.ItemsPerLitre) - have;
            int moved = System.Math.Max(0, System.Math.Min(System.Math.Min(room, liquidStack.StackSize), (int)(desiredLitres * props.ItemsPerLitre)));
            if (moved == 0) return 0;
            if (current == null) { current = liquidStack.Clone(); current.StackSize = 0; }
            current.StackSize += moved;
            return moved;
        }

        /// <summary>Fills the placed container's first slot.</summary>
        public virtual int TryPutLiquid(BlockPos pos, ItemStack liquidStack, float desiredLitres)
        {
            if (!(api.World.BlockAccessor.GetBlockEntity(pos) is BlockEntityLiquidContainer be)) return 0;
            var slot = be.Inventory[0];
            var current = slot.Itemstack;
            int moved = AddLiquid(ref current, liquidStack, desiredLitres);
            if (moved > 0) { slot.Itemstack = current; slot.MarkDirty(); }
            return moved;
        }

        /// <summary>Fills the container stack's contents.</summary>
        public virtual int TryPutLiquid(ItemStack containerStack, ItemStack liquidStack, float desiredLitres)
        {
            var contents = GetContents(api?.World, containerStack);
            var current = contents.Length > 0 ? contents[0] : null;
            int moved = AddLiquid(ref current, liquidStack, desiredLitres);
            if (moved > 0) SetContents(containerStack, new[] { current });
            return moved;
        }
    }
}
