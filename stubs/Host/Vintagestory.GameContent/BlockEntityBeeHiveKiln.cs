// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The large (beehive) kiln: items on the ground storages inside turn into their fired stacks.</summary>
    public class BlockEntityBeeHiveKiln : BlockEntity
    {
        /// <summary>Turns the slot's stack into its kiln-fired stack (its combustible props' smelted stack).</summary>
        public void ConvertItemToBurned(BlockEntityGroundStorage groundStorage, ItemSlot itemSlot, int doorOpen)
        {
            if (itemSlot?.Itemstack == null) return;
            var props = itemSlot.Itemstack.Collectible.GetCombustibleProperties(Api.World, itemSlot.Itemstack, null);
            var fired = props?.SmeltedStack?.ResolvedItemstack;
            if (fired == null) return;
            int size = itemSlot.Itemstack.StackSize;
            itemSlot.Itemstack = fired.Clone();
            itemSlot.Itemstack.StackSize = size / System.Math.Max(1, props.SmeltedRatio);
            itemSlot.MarkDirty();
            groundStorage?.MarkDirty(true);
        }
    }
}
