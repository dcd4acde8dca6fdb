/*
 * Harmony postfixes add food-preference lines to held-item tooltips, one on the generic
 * collectible method and one on the pie method. Both postfixes funnel into a wrapper that discards
 * exceptions. The guarded body resolves the preference service and local player first. Cooking
 * containers with ingredients take a meal path built from meal satiety details and per-ingredient
 * effects; every other item falls through to per-item tooltip info. Known foods get a preference
 * line with a percentage modifier, a coloured adjusted satiety line, an optional hydration line
 * and per-ingredient deltas. Undiscovered or suppressed foods get a hint instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.GameContent;
using HarmonyLib;

namespace FoodPreferences.harmony
{
    /// <summary>
    /// The class-level attribute enables attribute-driven patching. Each method's own HarmonyPatch
    /// names the exact target it postfixes.
    /// </summary>
    [HarmonyPatch]
    public static class FoodTooltipPatches
    {
        /// <summary>
        /// Adds preference and modified satiety information to the standard Vintage Story
        /// food item tooltip so players can compare alternatives directly in the item stack UI.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(CollectibleObject), nameof(CollectibleObject.GetHeldItemInfo))]
        public static void CollectibleHeldItemInfoPostfix(
            CollectibleObject __instance,
            ItemSlot inSlot,
            StringBuilder dsc,
            IWorldAccessor world,
            bool withDebugInfo)
        {
            // Pies return here, so their preference block is appended only by
            // PieHeldItemInfoPostfix. If a BlockPie call also reached this patch, the block would
            // be written twice.
            if (__instance is BlockPie)
            {
                return;
            }

            AppendPreferenceInfo(__instance, inSlot, dsc, world);
        }

        /// <summary>
        /// BlockPie instances get their lines through this patch on BlockPie's own GetHeldItemInfo.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(BlockPie), nameof(BlockPie.GetHeldItemInfo))]
        public static void PieHeldItemInfoPostfix(
            BlockPie __instance,
            ItemSlot inSlot,
            StringBuilder dsc,
            IWorldAccessor world,
            bool withDebugInfo)
        {
            AppendPreferenceInfo(__instance, inSlot, dsc, world);
        }

        private static void AppendPreferenceInfo(
            CollectibleObject collectible,
            ItemSlot inSlot,
            StringBuilder dsc,
            IWorldAccessor world)
        {
            // Any exception from the lookups or formatting is dropped. Lines already appended to
            // dsc before the throw stay in place, so a partial block can remain in the tooltip.
            try
            {
                AppendPreferenceInfoSafe(collectible, inSlot, dsc, world);
            }
            catch
            {
                // Tooltip compatibility patches must never break the base inventory UI.
            }
        }

        private static void AppendPreferenceInfoSafe(
            CollectibleObject collectible,
            ItemSlot inSlot,
            StringBuilder dsc,
            IWorldAccessor world)
        {
            // Without a service or a local player, nothing is appended and the base tooltip is
            // left as it was.
            if (!FoodPreferencesModSystem.TryGetService(world, out FoodPreferenceService service))
            {
                return;
            }

            if (!FoodPreferencesModSystem.TryGetLocalPlayer(world, out IPlayer player))
            {
                return;
            }

            // This guard lets the code below use player and inSlot.Itemstack without further null
            // checks.
            if (player?.Entity is null || inSlot?.Itemstack is null)
            {
                return;
            }

            // A container is recognised either by the handleCookingContainerInteract attribute or
            // by being a BlockCookingContainer. An empty ingredient list or a non-positive display
            // base satiety skips the meal path and falls through to the per-item path below.
            if ((collectible.Attributes?.IsTrue("handleCookingContainerInteract") ?? false) ||
                collectible is BlockCookingContainer)
            {
                List<ItemStack> containerIngredients = FoodPreferenceUtility.ReadIngredients(inSlot.Itemstack, world);
                if (containerIngredients.Count > 0)
                {
                    // The container shows nothing when every ingredient is excluded by the
                    // HydrateOrDiedrate check. A single non-excluded ingredient is enough to
                    // continue.
                    if (!containerIngredients.Any(ingredient => !HydrateOrDiedrateCompatibility.ShouldExcludeFromFoodPreferences(ingredient, world)))
                    {
                        return;
                    }

                    // Unlike the empty-ingredient case, failing to obtain meal details ends with
                    // no preference lines at all rather than trying the per-item path.
                    if (!FoodPreferenceSatietyCalculator.TryGetMealSatietyDetails(
                            collectible,
                            inSlot,
                            world,
                            player,
                            service,
                            out FoodPreferenceMealSatietyDetails details))
                    {
                        return;
                    }

                    float baseSatiety = details.DisplayBaseSatiety;
                    if (baseSatiety > 0f)
                    {
                        // A suppressed tooltip, or any undiscovered ingredient, shows the
                        // undiscovered hint. Base satiety is printed only when the tooltip is not
                        // suppressed and Forager's Gamble compatibility is off.
                        bool isBlocked = service.ShouldSuppressFoodPreferenceSatietyTooltip(player, inSlot.Itemstack, world);
                        if (isBlocked || !service.AreAllIngredientsDiscovered(player, containerIngredients))
                        {
                            AppendUndiscoveredTooltip(dsc, baseSatiety, includeBaseSatiety: !isBlocked && !service.IsForagersGambleCompatibilityEnabled);
                            FoodPreferenceDebug.Log(world, "[Food Preferences] Added undiscovered cooking container preference tooltip for {0}", inSlot.Itemstack.Collectible?.Code);
                            return;
                        }

                        // Meals pass no modifier here. The overload taking ingredient effects
                        // derives the modifier from their summed base and adjusted satiety.
                        string mealLabel = FoodPreferenceSatietyCalculator.GetMealLabel(containerIngredients, world, player, service);
                        List<FoodPreferenceIngredientEffect> ingredientEffects =
                            FoodPreferenceSatietyCalculator.GetMealIngredientEffects(collectible, inSlot.Itemstack, details);

                        AppendPreferenceTooltip(dsc, mealLabel, ingredientEffects, baseSatiety, inSlot.Itemstack, world, player);
                        FoodPreferenceDebug.Log(world, "[Food Preferences] Added cooking container preference tooltip for {0}", inSlot.Itemstack.Collectible?.Code);
                        return;
                    }
                }
            }

            // Non-containers, and containers that fell through above, use tooltip info that
            // already carries its own modifier, label and discovery flag.
            if (!FoodPreferenceSatietyCalculator.TryCreateTooltipInfo(
                    collectible,
                    inSlot,
                    world,
                    player,
                    service,
                    out FoodPreferenceTooltipInfo info))
            {
                return;
            }

            // Suppression and discovery follow the same rules as the meal path, using the item's
            // own base satiety.
            bool isTooltipBlocked = service.ShouldSuppressFoodPreferenceSatietyTooltip(player, inSlot.Itemstack, world);
            if (isTooltipBlocked || !info.IsDiscovered)
            {
                AppendUndiscoveredTooltip(dsc, info.BaseSatiety, includeBaseSatiety: !isTooltipBlocked && !service.IsForagersGambleCompatibilityEnabled);
                FoodPreferenceDebug.Log(world, "[Food Preferences] Added undiscovered preference tooltip for {0}", inSlot.Itemstack.Collectible?.Code);
                return;
            }

            AppendPreferenceTooltip(
                dsc,
                info.Label,
                info.Modifier,
                info.BaseSatiety,
                info.IngredientEffects,
                inSlot.Itemstack,
                world,
                player);

            FoodPreferenceDebug.Log(world, "[Food Preferences] Added preference tooltip for {0}", inSlot.Itemstack.Collectible?.Code);
        }

        /// <summary>
        /// Writes the preference line with the undiscovered label, then the hint, and adds the base
        /// satiety line only when includeBaseSatiety is true.
        /// </summary>
        private static void AppendUndiscoveredTooltip(StringBuilder dsc, float baseSatiety, bool includeBaseSatiety)
        {
            dsc.AppendLine(Lang.Get("foodpreferences:tooltip.preference", Lang.Get("foodpreferences:undiscovered")));
            dsc.AppendLine(Lang.Get("foodpreferences:undiscoveredhint"));

            if (includeBaseSatiety)
            {
                dsc.AppendLine(Lang.Get(
                    "foodpreferences:tooltip.basesatiety",
                    FoodPreferenceFormatting.FormatSatiety(baseSatiety)));
            }
        }

        private static void AppendPreferenceTooltip(
            StringBuilder dsc,
            string label,
            IEnumerable<FoodPreferenceIngredientEffect> ingredientEffects,
            float baseSatiety,
            ItemStack stack,
            IWorldAccessor world,
            IPlayer player)
        {
            // The effects are materialised once because they are summed twice and then passed on
            // for listing.
            List<FoodPreferenceIngredientEffect> effectList = ingredientEffects.ToList();
            // With no effects, adjustedTotal is the display base satiety, but the base sum is 0,
            // so the modifier comes out 0.
            float unmodifiedTotalBaseSatiety = effectList.Sum(effect => effect.BaseSatiety);
            float adjustedTotal = effectList.Count == 0
                ? baseSatiety
                : effectList.Sum(effect => effect.AdjustedSatiety);

            // The modifier is the adjusted sum over the base sum, minus one. For example,
            // ingredients with base 200 and 100 adjusted to 240 and 90 give 330 / 300 − 1 = 0.10.
            // A non-positive base sum yields 0 instead of dividing by zero.
            float modifier = unmodifiedTotalBaseSatiety <= 0f
                ? 0f
                : adjustedTotal / unmodifiedTotalBaseSatiety - 1f;

            // The ratio is applied to the display base satiety, not the ingredient sum. With the
            // example above, a displayed base of 600 becomes 660.
            AppendPreferenceTooltip(dsc, label, modifier, baseSatiety, effectList, stack, world, player);
        }

        private static void AppendPreferenceTooltip(
            StringBuilder dsc,
            string label,
            float modifier,
            float baseSatiety,
            IEnumerable<FoodPreferenceIngredientEffect> ingredientEffects,
            ItemStack stack,
            IWorldAccessor world,
            IPlayer player)
        {
            // The first line pairs the label with the modifier as a percentage, e.g. 0.10
            // formatted through FormatPercent.
            dsc.AppendLine(Lang.Get(
                "foodpreferences:tooltip.preferencewithmodifier",
                label,
                FoodPreferenceFormatting.FormatPercent(modifier)));

            // For example, a modifier of −0.25 turns a base of 600 into 450.
            float adjustedSatiety = baseSatiety * (1f + modifier);
            string adjustedLine = Lang.Get(
                "foodpreferences:tooltip.adjustedsatiety",
                FoodPreferenceFormatting.FormatSatiety(adjustedSatiety),
                FoodPreferenceFormatting.FormatSatiety(baseSatiety));

            // The 0.001 tolerance keeps float rounding from colouring equal values. Rises, drops
            // and unchanged values each get their own hex colour.
            if (adjustedSatiety > baseSatiety + 0.001f)
            {
                FoodPreferenceUtility.AppendColoredLine(dsc, adjustedLine, "#7DFF7D");
            }
            else if (adjustedSatiety < baseSatiety - 0.001f)
            {
                FoodPreferenceUtility.AppendColoredLine(dsc, adjustedLine, "#FF7D7D");
            }
            else
            {
                FoodPreferenceUtility.AppendColoredLine(dsc, adjustedLine, "#C8AD7F");
            }

            // Hydration sits between the satiety line and the ingredient list, and is added only
            // when the compatibility layer supplies values.
            AppendHydrationTooltip(dsc, stack, world, player);

            AppendIngredientEffects(dsc, ingredientEffects);
        }

        private static void AppendHydrationTooltip(StringBuilder dsc, ItemStack stack, IWorldAccessor world, IPlayer player)
        {
            // Without hydration info, no hydration line is written.
            if (!HydrateOrDiedrateCompatibility.TryGetHydrationTooltipInfo(player, stack, world, out HydrationTooltipInfo info))
            {
                return;
            }

            string line = Lang.Get(
                "foodpreferences:tooltip.adjustedhydration",
                FoodPreferenceFormatting.FormatSatiety(info.AdjustedHydration),
                FoodPreferenceFormatting.FormatSatiety(info.BaseHydration));

            // The same 0.001 tolerance applies as for satiety. Unlike the satiety line, an
            // unchanged hydration value is appended without colour.
            if (info.AdjustedHydration > info.BaseHydration + 0.001f)
            {
                FoodPreferenceUtility.AppendColoredLine(dsc, line, "#7DFF7D");
            }
            else if (info.AdjustedHydration < info.BaseHydration - 0.001f)
            {
                FoodPreferenceUtility.AppendColoredLine(dsc, line, "#FF7D7D");
            }
            else
            {
                dsc.AppendLine(line);
            }
        }

        private static void AppendIngredientEffects(
            StringBuilder dsc,
            IEnumerable<FoodPreferenceIngredientEffect> ingredientEffects)
        {
            // A null sequence writes nothing, not even the header.
            if (ingredientEffects is null)
            {
                return;
            }

            // Effects whose satiety delta is within 0.001 of zero are hidden. If none remain, the
            // header is omitted as well.
            List<FoodPreferenceIngredientEffect> visibleEffects = ingredientEffects
                .Where(effect => Math.Abs(effect.DeltaSatiety) > 0.001f)
                .ToList();

            if (visibleEffects.Count == 0)
            {
                return;
            }

            dsc.AppendLine(Lang.Get("foodpreferences:tooltip.ingredienteffects"));

            // Each line shows the ingredient name, its signed satiety delta and its own percentage
            // modifier.
            foreach (FoodPreferenceIngredientEffect effect in visibleEffects)
            {
                string line = Lang.Get(
                    "foodpreferences:tooltip.ingredienteffect",
                    effect.Name,
                    FoodPreferenceFormatting.FormatSignedSatiety(effect.DeltaSatiety),
                    FoodPreferenceFormatting.FormatPercent(effect.Modifier));

                // Zero deltas were filtered out above, so the else branch only receives negative
                // values.
                if (effect.DeltaSatiety > 0f)
                {
                    FoodPreferenceUtility.AppendColoredLine(dsc, line, "#7DFF7D");
                }
                else
                {
                    FoodPreferenceUtility.AppendColoredLine(dsc, line, "#FF7D7D");
                }
            }
        }
    }
}
