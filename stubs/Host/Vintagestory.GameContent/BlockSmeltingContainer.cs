// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace Vintagestory.GameContent
{
    /// <summary>A crucible that smelts the ores in a firepit's cooking slots. The stand-in smelts when all
    /// ingredients are of one metal: the units (100 per smelted stack, times its size, over the smelted ratio) go
    /// as that metal into the smelted variant of the crucible. Alloys (GetMatchingAlloy) are not known.</summary>
    public class BlockSmeltingContainer : BlockContainer
    {
        /// <summary>The stacks in the cooking slots, equal stacks merged.</summary>
        public ItemStack[] GetIngredients(IWorldAccessor world, ISlotProvider cookingSlotsProvider)
        {
            var list = new List<ItemStack>();
            foreach (var slot in cookingSlotsProvider.Slots)
            {
                if (slot.Empty) continue;
                var same = list.FirstOrDefault(s => s.Equals(world, slot.Itemstack, "temperature"));
                if (same != null) same.StackSize += slot.Itemstack.StackSize;
                else list.Add(slot.Itemstack.Clone());
            }
            return list.ToArray();
        }

        /// <summary>The lowest temperature of the stacks.</summary>
        public float GetIngredientsTemperature(IWorldAccessor world, ItemStack[] ingredients)
        {
            float min = float.MaxValue;
            foreach (var s in ingredients) if (s != null) min = Math.Min(min, s.Collectible.GetTemperature(world, s));
            return min == float.MaxValue ? 0 : min;
        }

        /// <summary>The metal of a stack: its "metal" variant, else the last part of its code.</summary>
        public static string GetMetal(ItemStack stack)
        {
            if (stack?.Collectible == null) return null;
            return stack.Collectible.Variant.TryGetValue("metal", out var metal) ? metal : stack.Collectible.Code.Path.Split('-').Last();
        }

        static ItemStack SmeltedOf(IWorldAccessor world, ItemStack stack)
            => stack.Collectible.GetCombustibleProperties(world, stack, null)?.SmeltedStack?.ResolvedItemstack;

        static int Units(IWorldAccessor world, ItemStack stack)
        {
            var props = stack.Collectible.GetCombustibleProperties(world, stack, null);
            if (props?.SmeltedStack?.ResolvedItemstack == null) return 0;
            return stack.StackSize * 100 * props.SmeltedStack.ResolvedItemstack.StackSize / Math.Max(1, props.SmeltedRatio);
        }

        /// <summary>The alloy that the ingredients make; the stand-in knows no alloys.</summary>
        public AlloyRecipe GetMatchingAlloy(IWorldAccessor world, ItemStack[] stacks) => null;

        ItemStack SingleMetal(IWorldAccessor world, ItemStack[] stacks)
        {
            ItemStack metal = null;
            foreach (var s in stacks)
            {
                var smelted = SmeltedOf(world, s);
                if (smelted == null) return null;
                if (metal != null && !metal.Equals(world, smelted, "temperature")) return null;
                metal = smelted;
            }
            return metal;
        }

        public override bool CanSmelt(IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemStack inputStack, ItemStack outputStack)
        {
            var stacks = GetIngredients(world, cookingSlotsProvider);
            return stacks.Length > 0 && SingleMetal(world, stacks) != null;
        }

        public override float GetMeltingPoint(IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemSlot inputSlot)
        {
            float max = 0;
            foreach (var s in GetIngredients(world, cookingSlotsProvider)) max = Math.Max(max, s.Collectible.GetMeltingPoint(world, cookingSlotsProvider, new DummySlot(s)));
            return max;
        }

        public override void DoSmelt(IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemSlot inputSlot, ItemSlot outputSlot)
        {
            var stacks = GetIngredients(world, cookingSlotsProvider);
            var metal = SingleMetal(world, stacks);
            if (metal == null || !(world.GetBlock(CodeWithVariant("type", "smelted")) is BlockSmeltedContainer smelted)) return;
            int units = stacks.Sum(s => Units(world, s));
            var output = new ItemStack(smelted, 1);
            smelted.SetContents(output, metal.Clone(), units);
            output.Collectible.SetTemperature(world, output, GetIngredientsTemperature(world, stacks), true);
            outputSlot.Itemstack = output;
            inputSlot.Itemstack = null;
            foreach (var slot in cookingSlotsProvider.Slots) slot.Itemstack = null;
        }

        /// <summary>What smelting would give, for the firepit dialog.</summary>
        public string GetOutputText(IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemSlot inputSlot)
        {
            var stacks = GetIngredients(world, cookingSlotsProvider);
            var metal = SingleMetal(world, stacks);
            if (metal == null) return null;
            return Lang.Get("Will create {0} units of {1}", stacks.Sum(s => Units(world, s)), GetMetal(metal));
        }
    }
}
