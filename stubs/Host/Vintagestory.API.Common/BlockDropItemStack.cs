// Stand-in for the host game's API.
using System;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    /// <summary>One entry of a block's drops: the stack, how many drop (rolled each time) and whether it ends the list.</summary>
    public class BlockDropItemStack
    {
        public ItemStack ResolvedItemstack;
        public NatFloat Quantity = NatFloat.createUniform(1, 0);
        public bool LastDrop;

        /// <summary>A new stack of the rolled quantity, or null when the roll is below one.</summary>
        public ItemStack GetNextItemStack(float dropQuantityMultiplier = 1)
        {
            if (ResolvedItemstack == null) return null;
            int quantity = (int)Math.Round(Quantity.nextFloat() * dropQuantityMultiplier);
            if (quantity <= 0) return null;
            ItemStack stack = ResolvedItemstack.Clone();
            stack.StackSize = quantity;
            return stack;
        }
    }
}
