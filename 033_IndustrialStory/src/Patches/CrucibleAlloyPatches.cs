/*
 * Redirects crucible smelting to this mod's alloy registry through Harmony prefixes on
 * BlockSmeltingContainer. Vanilla alloy lookup is switched off entirely. CanSmelt, DoSmelt and
 * GetOutputText each first check whether every ingredient is liquation mixture, then ask the
 * registry for a matching recipe. They hand control back to the vanilla method when neither
 * applies or when the registry cannot be found. Liquation splits the mixture into a lead fill in
 * the smelted crucible, which carries the batch's silver, and copper bits. The same units-to-lead
 * split is computed in DoLiquation and in the output text, so both must change together.
 */
using System;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.GameContent;

namespace IndustrialStory.Patches;

// Replaces vanilla alloy matching with the crucible alloy registry and
// handles liquation batches in GetMatchingAlloy / CanSmelt / DoSmelt.
internal static class CrucibleAlloyPatches {
    /// <summary>
    /// Metal units counted per bit of input and per copper bit produced, so 4 mixture bits make 20
    /// units.
    /// </summary>
    private const int UnitsPerBit = 5;
    /// <summary>
    /// Share of the liquation units that becomes lead, rounded to whole units; the remainder
    /// becomes copper.
    /// </summary>
    private const double LeadFraction = 0.7;

    /// <summary>
    /// Matches stacks whose "metal" variant is "liquationmixture"; a null stack, collectible or
    /// variant map gives false.
    /// </summary>
    private static bool IsLiquationMixture(ItemStack s)
        => s?.Collectible?.Variant != null
           && s.Collectible.Variant.TryGetValue("metal", out var metal)
           && metal == "liquationmixture";

    /// <summary>
    /// True only when at least one ingredient is present and every non-empty one is liquation
    /// mixture. An empty or all-null array gives false, and so does any other metal in the mix.
    /// </summary>
    private static bool IsLiquationBatch(ItemStack[] stacks) {
        bool any = false;
        foreach (var s in stacks) {
            if (s?.Collectible == null) continue;
            if (!IsLiquationMixture(s)) return false;
            any = true;
        }
        return any;
    }

    private static void DoLiquation(BlockSmeltingContainer crucible, IWorldAccessor world, ItemStack[] stacks, ItemSlot inputSlot, ItemSlot outputSlot, ISlotProvider cookingSlotsProvider) {
        // Traced for 4 bits, each with silverGrade 0.5: units becomes 20 and silver becomes 10, a
        // unit-weighted sum of grades.
        int units = 0;
        double silver = 0;
        foreach (var s in stacks) {
            if (!IsLiquationMixture(s)) continue;
            int u = UnitsPerBit * s.StackSize;
            units += u;
            silver += (s.Attributes?.GetDouble("silverGrade", 0) ?? 0) * u;
        }

        // With 20 units this gives 14 lead units and 6 copper units.
        int leadUnits = (int)Math.Round(units * LeadFraction);
        int copperUnits = units - leadUnits;

        var smeltedBlock = world.GetBlock(crucible.CodeWithVariant("type", "smelted"));
        if (smeltedBlock is BlockSmeltedContainer smelted && leadUnits > 0) {
            var leadStack = new ItemStack(world.GetItem(new AssetLocation("game:ingot-lead")), 1);
            // All of the batch's silver goes into the lead alone, so the grade rises: 10 / 14 is
            // about 0.71, from 0.5 input.
            if (silver > 0) leadStack.Attributes.SetDouble("silverGrade", silver / leadUnits);

            var output = new ItemStack(smeltedBlock, 1);
            smelted.SetContents(output, leadStack, leadUnits);
            // The molten output starts at the ingredients' temperature.
            output.Collectible.SetTemperature(world, output, crucible.GetIngredientsTemperature(world, stacks), true);
            outputSlot.Itemstack = output;
        } else {
            // With no smelted variant, or with no lead units (for instance zero input units), no
            // crucible output is made.
            outputSlot.Itemstack = null;
        }

        // Integer division drops leftover units, so 6 copper units give 1 bit.
        int bits = copperUnits / UnitsPerBit;
        var bitItem = world.GetItem(new AssetLocation("game:metalbit-copper"));
        var bitsStack = bitItem != null && bits > 0 ? new ItemStack(bitItem, bits) : null;

        // A brick furnace with an eighth slot receives the bits there, merged with a held stack of
        // the same item, and the input slot is emptied. Any other provider gets the bits back in
        // the input slot, which held the crucible.
        if (cookingSlotsProvider is BlockEntityBrickFurnace furnace && furnace.Inventory.Count > 7) {
            var held = furnace.Inventory[7].Itemstack;
            if (bitsStack == null) bitsStack = held;
            else if (held != null && held.Collectible == bitsStack.Collectible) bitsStack.StackSize += held.StackSize;
            furnace.Inventory[7].Itemstack = bitsStack;
            furnace.Inventory[7].MarkDirty();
            inputSlot.Itemstack = null;
        } else {
            inputSlot.Itemstack = bitsStack;
        }

        // The charge is consumed by clearing every cooking slot after the outputs are placed.
        foreach (var slot in cookingSlotsProvider.Slots) slot.Itemstack = null;
        inputSlot.MarkDirty();
        outputSlot.MarkDirty();
    }

    /// <summary>
    /// Returns null when the mod system or its registry is unavailable; each patch then lets the
    /// vanilla method run.
    /// </summary>
    private static CrucibleAlloyRecipeRegistry GetRegistry(IWorldAccessor world) =>
        world.Api.ModLoader.GetModSystem<IndustrialStoryModSystem>(true)?.CrucibleAlloyRegistry;

    [HarmonyPatch(typeof(BlockSmeltingContainer), nameof(BlockSmeltingContainer.GetMatchingAlloy))]
    public static class PatchGetMatchingAlloy {
        /// <summary>
        /// Always yields no alloy and skips vanilla, so alloys are matched only through the
        /// registry in the patches below.
        /// </summary>
        public static bool Prefix(ref AlloyRecipe __result) {
            __result = null;
            return false;
        }
    }

    [HarmonyPatch(typeof(BlockSmeltingContainer), nameof(BlockSmeltingContainer.CanSmelt))]
    public static class PatchCanSmelt {
        public static bool Prefix(BlockSmeltingContainer __instance, IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemStack inputStack, ItemStack outputStack, ref bool __result) {
            var registry = GetRegistry(world);
            // Returning true lets vanilla CanSmelt run unchanged.
            if (registry == null) return true;

            var stacks = __instance.GetIngredients(world, cookingSlotsProvider);
            if (IsLiquationBatch(stacks)) { __result = true; return false; }

            // Mixes the registry does not match fall through to vanilla CanSmelt.
            if (registry.GetMatchingRecipe(stacks) != null) { __result = true; return false; }
            return true;
        }
    }

    [HarmonyPatch(typeof(BlockSmeltingContainer), nameof(BlockSmeltingContainer.DoSmelt))]
    public static class PatchDoSmelt {
        public static bool Prefix(BlockSmeltingContainer __instance, IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemSlot inputSlot, ItemSlot outputSlot) {
            var registry = GetRegistry(world);
            if (registry == null) return true;

            var stacks = __instance.GetIngredients(world, cookingSlotsProvider);
            // Liquation is checked before the registry, so a batch made only of mixture never
            // reaches recipe matching.
            if (IsLiquationBatch(stacks)) { DoLiquation(__instance, world, stacks, inputSlot, outputSlot, cookingSlotsProvider); return false; }

            var recipe = registry.GetMatchingRecipe(stacks);
            if (recipe == null) return true;

            var smeltedBlock = world.GetBlock(__instance.CodeWithVariant("type", "smelted"));
            // A missing smelted variant is logged and vanilla is skipped, with no slot touched.
            if (smeltedBlock is not BlockSmeltedContainer smelted) {
                world.Logger.Error($"[CrucibleAlloy] Could not find smelted block variant for {__instance.Code}");
                return false;
            }

            var output = new ItemStack(smeltedBlock, 1);
            var product = recipe.Output.ResolvedItemstack.Clone();
            int units = recipe.GetOutputUnits(stacks);
            double silver = recipe.GetOutputSilver(stacks);
            // silverGrade is the recipe's silver total spread over its output units, and is set
            // only when both are positive so the divisor is never zero.
            if (silver > 0 && units > 0) product.Attributes.SetDouble("silverGrade", silver / units);

            smelted.SetContents(output, product, units);
            output.Collectible.SetTemperature(world, output, __instance.GetIngredientsTemperature(world, stacks), true);
            outputSlot.Itemstack = output;

            // The input slot and all cooking slots are emptied only after the output is in place.
            inputSlot.Itemstack = null;
            for (int i = 0; i < cookingSlotsProvider.Slots.Length; i++)
                cookingSlotsProvider.Slots[i].Itemstack = null;
            return false;
        }
    }

    [HarmonyPatch(typeof(BlockSmeltingContainer), nameof(BlockSmeltingContainer.GetOutputText))]
    public static class PatchGetOutputText {
        /// <summary>
        /// The input slot must hold a BlockSmeltingContainer; its ingredients, not those of
        /// __instance, drive the text.
        /// </summary>
        public static bool Prefix(BlockSmeltingContainer __instance, IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemSlot inputSlot, ref string __result) {
            if (inputSlot.Itemstack == null) return true;

            var input = inputSlot.Itemstack.Collectible as BlockSmeltingContainer;
            if (input == null) return true;

            var registry = GetRegistry(world);
            if (registry == null) return true;

            var stacks = input.GetIngredients(world, cookingSlotsProvider);
            // Repeats the DoLiquation split so the preview matches the result: 20 units read as 14
            // units of lead and 1 copper bit.
            if (IsLiquationBatch(stacks)) {
                int units = 0;
                foreach (var s in stacks)
                    if (IsLiquationMixture(s)) units += UnitsPerBit * s.StackSize;
                int leadUnits = (int)Math.Round(units * LeadFraction);
                __result = Lang.Get("Will liquate into {0} units of lead and {1} copper bits", leadUnits, (units - leadUnits) / UnitsPerBit);
                return false;
            }

            var recipe = registry.GetMatchingRecipe(stacks);
            if (recipe != null) {
                int units = recipe.GetOutputUnits(stacks);
                // Reports the unit count and the metal of the recipe's output stack.
                var metal = BlockSmeltingContainer.GetMetal(recipe.Output.ResolvedItemstack);
                __result = Lang.Get("Will create {0} units of {1}", units, metal);
                return false;
            }
            return true;
        }
    }
}
