/*
 * Describes one brewing recipe: a liquid whose code path contains "water" and a stack of the
 * configured grounds item become the configured output item, at most two litres' worth per craft.
 * Matches only checks the two stacks and reports how much of the liquid would be used. TryCraft
 * checks temperature, the quality argument and the slot count, reruns Matches, then rewrites both
 * inventory slots itself. In both methods slot 0 must hold the liquid and slot 1 the grounds.
 * TemperatureMatch maps a temperature onto 0–1 between the two limits.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace CoffeeMod
{
    public class CoffeeRecipe
    {
        public string Code { get; set; } = "default";

        public string InputDomain { get; set; } = "coffeeandtea";
        public string InputPath { get; set; } = "coffee-grounds";

        public string OutputDomain { get; set; } = "coffeeandtea";
        public string OutputPath { get; set; } = "coffeeportion";

        public double Duration { get; set; } = 2;

        // Minimum water temperature to allow crafting.
        public double MinTemperature { get; set; } = 80;
        public double MaxTemperature { get; set; } = 100;

        /// <summary>
        /// outsize comes out as a share of the liquid, not an item count. For example, 300 water
        /// items at 100 per litre give 3 litres; with 5 grounds, min(3, 5) = 3 is clamped to 2, so
        /// outsize is 2/3.
        /// </summary>
        public bool Matches(ItemStack[] stacks, float temperature, out float outsize)
        {
            outsize = 0f;
            if (stacks == null || stacks.Length < 2) return false;

            ItemStack liquidStack = stacks[0];
            ItemStack grindStack = stacks[1];
            if (liquidStack == null || grindStack == null) return false;
            if (liquidStack.Collectible == null || !liquidStack.Collectible.IsLiquid()) return false;

            WaterTightContainableProps props = BlockLiquidContainerBase.GetContainableProps(liquidStack);
            if (props == null || props.ItemsPerLitre <= 0f) return false;

            string liquidPath = liquidStack.Collectible.Code?.Path ?? string.Empty;
            // The path test is ordinal, so case must match; the liquid's domain is not checked.
            if (!liquidPath.Contains("water", StringComparison.Ordinal) && liquidPath != "waterportion") return false;

            AssetLocation grindCode = grindStack.Collectible?.Code;
            if (grindCode == null || grindCode.Domain != InputDomain || grindCode.Path != InputPath) return false;

            if (grindStack.StackSize <= 0) return false;

            float potentialOuts = liquidStack.StackSize / props.ItemsPerLitre;
            float grindRequired = grindStack.StackSize;
            float usable = GameMath.Clamp(Math.Min(potentialOuts, grindRequired), 0f, 2f);
            outsize = potentialOuts <= 0 ? 0f : usable / potentialOuts;

            return outsize > 0f;
        }

        public bool TryCraft(ICoreAPI api, InventoryBase slots, float temperature, double craftingTime, double quality)
        {
            if (api == null || slots == null) return false;

            if (temperature < MinTemperature) return false;
            if (quality < Duration) return false;
            if (slots.Count < 2) return false;

            ItemSlot liquidSlot = slots[0];
            ItemSlot grindSlot = slots[1];
            if (liquidSlot?.Itemstack == null || grindSlot?.Itemstack == null) return false;

            if (!Matches(new[] { liquidSlot.Itemstack, grindSlot.Itemstack }, temperature, out float usable)) return false;
            if (usable <= 0f) return false;

            WaterTightContainableProps props = BlockLiquidContainerBase.GetContainableProps(liquidSlot.Itemstack);
            if (props == null || props.ItemsPerLitre <= 0f) return false;

            // The items-per-litre ratio is rounded to a whole number so the output lands on whole
            // items. For example, 300 water at 100 per litre with 1 grounds gives craftUnits =
            // min(2, 3, 1) = 1 and outsize = 100.
            int ratio = (int)Math.Round(props.ItemsPerLitre, MidpointRounding.AwayFromZero);
            float potentialOuts = liquidSlot.Itemstack.StackSize / (float)ratio;
            float grindRequired = grindSlot.Itemstack.StackSize;
            float craftUnits = Math.Min(2f, Math.Min(potentialOuts, grindRequired));

            int outsize = (int)Math.Round(craftUnits * ratio, MidpointRounding.AwayFromZero);
            if (outsize <= 0) return false;

            Item outItem = api.World.GetItem(new AssetLocation(OutputDomain, OutputPath));
            if (outItem == null) return false;

            // The liquid slot's stack is replaced outright by the output stack, which then takes
            // the craft temperature and a fresh mark.
            liquidSlot.Itemstack = new ItemStack(outItem, outsize);
            liquidSlot.Itemstack.Collectible.SetTemperature(api.World, liquidSlot.Itemstack, temperature, true);
            ItemFreshLiquidPortion.MarkFresh(api.World, liquidSlot.Itemstack);

            // One grounds item is used per craft unit, rounded, never fewer than one and never
            // more than the stack holds; a stack emptied this way is cleared to null.
            int grindUsed = Math.Min(grindSlot.Itemstack.StackSize, Math.Max(1, (int)Math.Round(craftUnits, MidpointRounding.AwayFromZero)));
            grindSlot.Itemstack.StackSize -= grindUsed;
            if (grindSlot.Itemstack.StackSize <= 0)
            {
                grindSlot.Itemstack = null;
            }

            return true;
        }

        /// <summary>
        /// Gives a linear position inside the range: with the defaults 80 and 100, a temperature of
        /// 90 gives 0.5. Math.Max keeps the divisor at least 1.
        /// </summary>
        public double TemperatureMatch(float temperature)
        {
            if (temperature <= MinTemperature) return 0.0;
            if (temperature >= MaxTemperature) return 1.0;
            return (temperature - MinTemperature) / Math.Max(1.0, MaxTemperature - MinTemperature);
        }
    }
}
