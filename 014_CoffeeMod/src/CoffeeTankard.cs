/*
 * Extends the top-opened liquid container so that coffee held in it keeps its heat through
 * drinking and pouring. After a drink finishes, the stack as it was before the base handling and
 * the stack left afterwards are both passed to the coffee and tea buff helpers. When stacks merge,
 * the coffee temperatures of both containers are read before the base merge, and the hotter one,
 * capped at 100, is written back into both afterwards. Only contents coded
 * coffeeandtea:coffeeportion are read or changed.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace CoffeeMod
{
    class CoffeeTankard : BlockLiquidContainerTopOpened
    {
        private const float MaxCoffeeTemperature = 100f;

        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            // Cloned before the base call because the base drinking logic may change or empty the
            // slot's stack, and the buff helpers need the earlier contents to compare against.
            ItemStack consumedBefore = slot?.Itemstack?.Clone();
            base.OnHeldInteractStop(secondsUsed, slot, byEntity, blockSel, entitySel);
            CollectibleBehaviorCoffeeBuff.TryApplyHotCoffeeBuff(byEntity, consumedBefore, slot?.Itemstack, secondsUsed, blockSel, entitySel);
            CollectibleBehaviorTeaBuff.TryApplyHotTeaBuff(byEntity, consumedBefore, slot?.Itemstack, secondsUsed, blockSel, entitySel);
        }

        public override void TryMergeStacks(ItemStackMergeOperation op)
        {
            if (op == null)
            {
                base.TryMergeStacks(op);
                return;
            }

            IWorldAccessor world = op.World ?? api?.World;
            bool sourceHasTemp = TryGetContainedCoffeeTemperature(world, op.SourceSlot?.Itemstack, out float sourceTemp);
            bool sinkHasTemp = TryGetContainedCoffeeTemperature(world, op.SinkSlot?.Itemstack, out float sinkTemp);
            DebugLog(world, $"Tankard merge before: srcTemp={(sourceHasTemp ? sourceTemp.ToString("0.0") : "none")} sinkTemp={(sinkHasTemp ? sinkTemp.ToString("0.0") : "none")}");

            base.TryMergeStacks(op);

            if (world == null) return;

            // For example, source coffee at 90 and a sink holding no coffee give max(90, 0) = 90.
            // At or below 20, nothing is written.
            float transferTemp = Math.Min(MaxCoffeeTemperature, Math.Max(sourceHasTemp ? sourceTemp : 0f, sinkHasTemp ? sinkTemp : 0f));
            if (transferTemp <= 20f) return;

            // Both sides are written because either container may hold coffee after the merge;
            // each slot is marked dirty only when its contents actually changed.
            bool sinkUpdated = TrySetContainedCoffeeTemperature(world, op.SinkSlot?.Itemstack, transferTemp);
            bool sourceUpdated = TrySetContainedCoffeeTemperature(world, op.SourceSlot?.Itemstack, transferTemp);
            DebugLog(world, $"Tankard merge after: transferTemp={transferTemp:0.0} sinkUpdated={sinkUpdated} sourceUpdated={sourceUpdated}");

            if (sinkUpdated) op.SinkSlot?.MarkDirty();
            if (sourceUpdated) op.SourceSlot?.MarkDirty();
        }

        private static bool TryGetContainedCoffeeTemperature(IWorldAccessor world, ItemStack containerStack, out float temperature)
        {
            temperature = 0f;
            if (world == null || !(containerStack?.Collectible is BlockLiquidContainerBase containerBase)) return false;

            ItemStack content = containerBase.GetContent(containerStack);
            if (!IsCoffeePortion(content)) return false;

            temperature = content.Collectible.GetTemperature(world, content);
            return true;
        }

        private static bool TrySetContainedCoffeeTemperature(IWorldAccessor world, ItemStack containerStack, float temperature)
        {
            if (world == null || !(containerStack?.Collectible is BlockLiquidContainerBase containerBase)) return false;

            ItemStack[] contents = containerBase.GetContents(world, containerStack);
            if (contents == null || contents.Length == 0) return false;

            bool changedAny = false;
            for (int i = 0; i < contents.Length; i++)
            {
                ItemStack stack = contents[i];
                if (!IsCoffeePortion(stack)) continue;

                float clamped = Math.Min(temperature, MaxCoffeeTemperature);
                float current = stack.Collectible.GetTemperature(world, stack);
                // Differences under 0.25 degrees are skipped, so a container already near the
                // target reports no change and is not rewritten.
                if (Math.Abs(current - clamped) < 0.25f) continue;

                stack.Collectible.SetTemperature(world, stack, clamped, true);
                contents[i] = stack;
                changedAny = true;
            }

            if (!changedAny) return false;

            // The contents are written back into the container stack as one array, and only when
            // at least one portion changed.
            containerBase.SetContents(containerStack, contents);
            return true;
        }

        private static bool IsCoffeePortion(ItemStack stack)
        {
            AssetLocation code = stack?.Collectible?.Code;
            return code != null && code.Domain == "coffeeandtea" && code.Path == "coffeeportion";
        }

        private static void DebugLog(IWorldAccessor world, string msg)
        {
            if (world == null) return;
            world.Logger?.Notification("[CoffeeDebug] " + msg);
        }
    }
}
