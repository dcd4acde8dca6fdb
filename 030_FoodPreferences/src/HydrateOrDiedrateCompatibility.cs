/*
 * Decides whether an item stack counts as plain water, so it stays outside food preferences, and
 * scales hydration by the player's preference modifier. Both only take effect while the Hydrate Or
 * Diedrate mod is loaded and its compatibility setting is on. Exclusion looks inside liquid
 * containers first, then checks satiety, liquid-like traits and code path markers. Hydration
 * adjustment has two paths: stacks with ingredients shift their base delta by the ingredients' net
 * change, and other stacks apply a single whole-stack modifier. Tooltip info reuses the same
 * helpers, and a small record turns base and adjusted values back into a relative modifier.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace FoodPreferences;

internal static class HydrateOrDiedrateCompatibility
{
    private const string HydrationAttributeKey = "hydration";
    private const string WaterTightContainerPropsKey = "waterTightContainerProps";
    /// <summary>
    /// Any of these substrings rules out plain water, and they are checked before the water
    /// markers, so paths like "sweetwater" or "watermelon", which contain "water", are rejected.
    /// </summary>
    private static readonly string[] NonWaterPathMarkers =
    {
        "juice", "wine", "beer", "spirit", "alcohol", "cider", "mead", "brandy", "whiskey", "vodka", "rum", "soup",
        "broth", "stew", "meal", "porridge", "jam", "honey", "milk", "cheese", "vinegar", "tea", "coffee", "lemonade",
        "potion", "tincture", "sweetwater", "yeastwater", "watermelon"
    };
    /// <summary>
    /// Matched only as whole hyphen-separated path segments, such as "rainwater", "rainwater-fresh"
    /// or "bucket-rainwater-small".
    /// </summary>
    private static readonly string[] WaterPathMarkers =
    {
        "waterportion", "boilingwaterportion", "saltwaterportion", "wellwater", "rainwater", "springwater",
        "freshwater", "boiledwater", "distilledwater", "purifiedwater", "saltwater"
    };

    /// <summary>
    /// Reads whichever config is active rather than one tied to the given world.
    /// </summary>
    public static bool IsEnabled(IWorldAccessor? world = null)
    {
        _ = world;
        FoodPreferencesConfig config = FoodPreferencesModSystem.GetAnyActiveConfig();
        return FoodPreferencesModSystem.IsHydrateOrDiedrateLoaded && config.EnableHydrateOrDiedrateCompatibility;
    }

    /// <summary>
    /// For a liquid container with readable content, only the content is judged; the container
    /// itself is judged only when it is not a container or its content can't be read.
    /// </summary>
    public static bool ShouldExcludeFromFoodPreferences(ItemStack? stack, IWorldAccessor? world)
    {
        if (!IsEnabled(world) || !FoodPreferencesModSystem.GetAnyActiveConfig().ExcludeWaterLiquidsFromPreferences)
        {
            return false;
        }

        if (stack?.Collectible == null)
        {
            return false;
        }

        if (TryGetContainerContent(stack, out ItemStack? containerContent) && containerContent?.Collectible != null)
        {
            return IsPlainWaterLiquidStack(containerContent, world);
        }

        return IsPlainWaterLiquidStack(stack, world);
    }

    /// <summary>
    /// A world is required to resolve the code, and the check then runs on a fresh stack of the
    /// resolved collectible.
    /// </summary>
    public static bool ShouldExcludeCodeFromFoodPreferences(string code, IWorldAccessor? world)
    {
        if (!IsEnabled(world) || string.IsNullOrWhiteSpace(code) || world == null)
        {
            return false;
        }

        CollectibleObject? collectible = FoodPreferenceUtility.ResolveCollectible(world, code);
        return collectible != null && ShouldExcludeFromFoodPreferences(new ItemStack(collectible), world);
    }

    public static float AdjustHydrationDelta(IPlayer? player, ItemStack? stack, IWorldAccessor? world, float baseDelta)
    {
        // Each failing guard returns baseDelta unchanged, including near-zero or non-finite
        // deltas, excluded water, and a world without a preference service.
        if (!IsEnabled(world) || !FoodPreferencesModSystem.GetAnyActiveConfig().ApplyFoodPreferenceToHydration ||
            stack?.Collectible == null || world == null || Math.Abs(baseDelta) < 0.0001f || !float.IsFinite(baseDelta) ||
            ShouldExcludeFromFoodPreferences(stack, world) || !FoodPreferencesModSystem.TryGetService(world, out FoodPreferenceService? service))
        {
            return baseDelta;
        }

        // For stacks with ingredients, per-ingredient modifiers come first, falling back to the
        // whole-stack modifier when no ingredient carries hydration.
        if (FoodPreferenceUtility.HasIngredients(stack) &&
            TryAdjustCombinedHydrationDelta(player, stack, world, service!, baseDelta, out float combinedDelta))
        {
            return combinedDelta;
        }

        float modifier = service!.GetStackModifier(player, stack, world);
        return ApplyHydrationModifier(baseDelta, modifier);
    }

    public static bool TryGetHydrationTooltipInfo(
        IPlayer? player,
        ItemStack? stack,
        IWorldAccessor? world,
        out HydrationTooltipInfo info)
    {
        info = default;
        if (!IsEnabled(world) || !FoodPreferencesModSystem.GetAnyActiveConfig().ApplyFoodPreferenceToHydration ||
            stack?.Collectible == null || world == null || ShouldExcludeFromFoodPreferences(stack, world) ||
            !FoodPreferencesModSystem.TryGetService(world, out FoodPreferenceService? service))
        {
            return false;
        }

        // For ingredient stacks the tooltip shows the ingredients' raw and adjusted sums rather
        // than the stack's own hydration attribute.
        if (FoodPreferenceUtility.HasIngredients(stack) &&
            TryGetIngredientHydrationTotals(player, stack, world, service!, out float ingredientBaseDelta, out float ingredientAdjustedDelta))
        {
            info = new HydrationTooltipInfo(ingredientBaseDelta, ingredientAdjustedDelta);
            return true;
        }

        if (!TryGetRawHydration(stack, out float baseDelta))
        {
            return false;
        }

        // Runs the full guard chain again, so the tooltip value matches what would be applied for
        // this stack.
        float adjustedDelta = AdjustHydrationDelta(player, stack, world, baseDelta);
        info = new HydrationTooltipInfo(baseDelta, adjustedDelta);
        return true;
    }

    /// <summary>
    /// For a positive delta, modifier 0.2 gives ×1.2; for a negative delta, the same modifier gives
    /// ×0.8. A favoured item therefore hydrates more and drains less.
    /// </summary>
    public static float ApplyHydrationModifier(float baseDelta, float modifier)
    {
        if (Math.Abs(baseDelta) < 0.0001f || Math.Abs(modifier) < 0.0001f || !float.IsFinite(baseDelta) || !float.IsFinite(modifier))
        {
            return baseDelta;
        }

        float multiplier = baseDelta > 0f ? 1f + modifier : 1f - modifier;
        if (!float.IsFinite(multiplier))
        {
            return baseDelta;
        }

        // The clamp keeps the sign from flipping: delta 10 with modifier -1.5 gives 10 × max(0,
        // -0.5) = 0.
        return baseDelta * Math.Max(0f, multiplier);
    }

    /// <summary>
    /// Reports false when the attribute read throws or yields a value within 0.0001 of zero,
    /// leaving hydration at 0.
    /// </summary>
    public static bool TryGetRawHydration(ItemStack? stack, out float hydration)
    {
        hydration = 0f;
        if (stack?.Collectible?.Attributes == null)
        {
            return false;
        }

        try
        {
            hydration = stack.Collectible.Attributes[HydrationAttributeKey].AsFloat();
            return Math.Abs(hydration) > 0.0001f;
        }
        catch
        {
            hydration = 0f;
            return false;
        }
    }

    /// <summary>
    /// Keeps the stack's own base delta and adds only the ingredients' net change: base 10, raw
    /// ingredients 6 and adjusted 7.2 give 11.2.
    /// </summary>
    private static bool TryAdjustCombinedHydrationDelta(IPlayer? player, ItemStack stack, IWorldAccessor world, FoodPreferenceService service, float baseDelta, out float adjustedDelta)
    {
        adjustedDelta = 0f;
        List<ItemStack> ingredients = FoodPreferenceUtility.ReadIngredients(stack, world);
        if (ingredients.Count == 0)
        {
            return false;
        }

        if (!TryGetIngredientHydrationTotals(player, stack, world, service, out float rawIngredientHydration, out float adjustedIngredientHydration))
        {
            return false;
        }

        adjustedDelta = baseDelta + (adjustedIngredientHydration - rawIngredientHydration);
        return float.IsFinite(adjustedDelta);
    }

    /// <summary>
    /// Ingredients without hydration are skipped. Excluded water ingredients add their raw value to
    /// both totals, so they contribute no change.
    /// </summary>
    private static bool TryGetIngredientHydrationTotals(IPlayer? player, ItemStack stack, IWorldAccessor world, FoodPreferenceService service, out float rawTotal, out float adjustedTotal)
    {
        rawTotal = 0f;
        adjustedTotal = 0f;
        List<ItemStack> ingredients = FoodPreferenceUtility.ReadIngredients(stack, world);
        if (ingredients.Count == 0)
        {
            return false;
        }

        foreach (ItemStack ingredient in ingredients)
        {
            if (!TryGetRawHydration(ingredient, out float hydration))
            {
                continue;
            }

            rawTotal += hydration;

            if (ShouldExcludeFromFoodPreferences(ingredient, world))
            {
                adjustedTotal += hydration;
                continue;
            }

            string ingredientCode = service.ResolveIngredientCode(player, FoodPreferenceUtility.IngredientCode(ingredient));
            // If the ingredient code can't be resolved, the modifier is 0, which leaves that
            // ingredient's hydration unchanged.
            float modifier = string.IsNullOrWhiteSpace(ingredientCode) ? 0f : service.GetIngredientModifier(player, ingredientCode);
            adjustedTotal += ApplyHydrationModifier(hydration, modifier);
        }

        // A near-zero raw total fails, so callers fall back to the whole-stack path.
        return Math.Abs(rawTotal) > 0.0001f && float.IsFinite(adjustedTotal);
    }

    /// <summary>
    /// Positive satiety disqualifies a stack unless its code is clearly plain water; with no world,
    /// that satiety check is skipped. The stack must then also look like a liquid and carry a
    /// plain-water code.
    /// </summary>
    private static bool IsPlainWaterLiquidStack(ItemStack stack, IWorldAccessor? world)
    {
        CollectibleObject? collectible = stack.Collectible;
        if (collectible?.Code == null)
        {
            return false;
        }

        if (world != null)
        {
            FoodNutritionProperties? nutrition;
            try
            {
                // A throwing nutrition lookup is treated as having no nutrition data, so satiety
                // cannot reject the stack.
                nutrition = collectible.GetNutritionProperties(world, stack, null);
            }
            catch
            {
                nutrition = null;
            }

            if (nutrition != null && nutrition.Satiety > 0f && !IsClearlyPlainWaterCode(collectible.Code))
            {
                return false;
            }
        }

        if (!LooksLikeLiquidPortionOrLiquid(collectible))
        {
            return false;
        }

        return IsClearlyPlainWaterCode(collectible.Code);
    }

    private static bool TryGetContainerContent(ItemStack stack, out ItemStack? contentStack)
    {
        contentStack = null;
        // Only BlockLiquidContainerBase collectibles are opened; anything else is judged as
        // itself.
        if (stack.Collectible is not BlockLiquidContainerBase container)
        {
            return false;
        }

        try
        {
            contentStack = container.GetContent(stack);
            return contentStack?.Collectible != null;
        }
        catch
        {
            contentStack = null;
            return false;
        }
    }

    /// <summary>
    /// Any one of four signals is enough: a liquid block, "portion", "liquid" or "wellwater" in the
    /// path, "Liquid" in the type name ignoring case, or an existing waterTightContainerProps
    /// attribute.
    /// </summary>
    private static bool LooksLikeLiquidPortionOrLiquid(CollectibleObject collectible)
    {
        if (collectible is Block block && block.IsLiquid())
        {
            return true;
        }

        string path = collectible.Code?.Path?.ToLowerInvariant() ?? string.Empty;
        if (path.Contains("portion", StringComparison.Ordinal)
            || path.Contains("liquid", StringComparison.Ordinal)
            || path.Contains("wellwater", StringComparison.Ordinal))
        {
            return true;
        }

        string typeName = collectible.GetType().FullName ?? collectible.GetType().Name;
        if (typeName.Contains("Liquid", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return collectible.Attributes?[WaterTightContainerPropsKey].Exists == true;
    }

    /// <summary>
    /// Checks run in a set order: the path must contain "water", any non-water marker then rejects,
    /// and only after that can the domain shortcut or the segment markers accept.
    /// </summary>
    private static bool IsClearlyPlainWaterCode(AssetLocation code)
    {
        string domain = code.Domain?.ToLowerInvariant() ?? string.Empty;
        string path = code.Path?.ToLowerInvariant() ?? string.Empty;
        if (!path.Contains("water", StringComparison.Ordinal))
        {
            return false;
        }

        foreach (string marker in NonWaterPathMarkers)
        {
            if (path.Contains(marker, StringComparison.Ordinal))
            {
                return false;
            }
        }

        // Accepts every "waterportion-" variant in this domain without segment matching, such as
        // "waterportion-fresh".
        if (domain == "hydrateordiedrate" && path.StartsWith("waterportion-", StringComparison.Ordinal))
        {
            return true;
        }

        foreach (string marker in WaterPathMarkers)
        {
            if (path.Equals(marker, StringComparison.Ordinal)
                || path.StartsWith(marker + "-", StringComparison.Ordinal)
                || path.Contains("-" + marker + "-", StringComparison.Ordinal)
                || path.EndsWith("-" + marker, StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }
}

/// <summary>
/// Modifier is the signed relative change: base 10 and adjusted 12 give 0.2, and base -10 with
/// adjusted -8 also gives 0.2. This inverts ApplyHydrationModifier for both signs, and a near-zero
/// base yields 0.
/// </summary>
internal readonly record struct HydrationTooltipInfo(float BaseHydration, float AdjustedHydration)
{
    public float Modifier => Math.Abs(BaseHydration) <= 0.0001f
        ? 0f
        : Math.Abs(AdjustedHydration - BaseHydration) / Math.Abs(BaseHydration) * Math.Sign(AdjustedHydration - BaseHydration);
}
