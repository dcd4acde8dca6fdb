/*
 * Works out how a player's food preferences change the satiety of meals and single foods, for
 * tooltips and for what is eaten. BlockMeal stacks get per-content nutrition from the game. Other
 * stacks with stored ingredients use content nutrition, then per-ingredient nutrition as a
 * fallback, and collectible codes whose content call threw are recorded in a shared static set so
 * later calls skip that call. Every game nutrition call is wrapped so that an exception becomes a
 * false result. Ingredients are paired with nutrition entries and given a tier modifier from
 * FoodPreferenceService, summed into details, scaled for pie servings, and merged into
 * per-ingredient effects keyed by ingredient code.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace FoodPreferences;

public static class FoodPreferenceSatietyCalculator
{
    /// <summary>
    /// Used as a set: the byte value is always 0. It holds normalized codes of non-BlockMeal
    /// collectibles whose content-nutrition call threw. MarkUnsafeNonBlockMealNutrition adds codes
    /// and ShouldAvoidPatchedBlockMealNutritionForNonBlockMeal reads them. Nothing here removes
    /// entries, so a marked code skips the content call for the rest of the process.
    /// </summary>
    private static readonly ConcurrentDictionary<string, byte> UnsafeNonBlockMealNutritionCodes = new(StringComparer.Ordinal);

    /// <summary>
    /// Tries the BlockMeal route first. It takes the non-empty contents and the nutrition and
    /// health multipliers, and asks for per-content nutrition, scaling by stack size only when the
    /// meal has no recipe code. Any non-BlockMeal, a BlockMeal with no contents, or one whose
    /// content nutrition failed or came back empty goes to the non-block route. In both routes the
    /// display base is the unadjusted satiety times the pie serving scale.
    /// </summary>
    public static bool TryGetMealSatietyDetails(
        CollectibleObject collectible,
        ItemSlot inSlot,
        IWorldAccessor world,
        IPlayer player,
        FoodPreferenceService service,
        out FoodPreferenceMealSatietyDetails details)
    {
        details = default;
        var stack = inSlot.Itemstack;
        if (stack == null || FoodPreferenceUtility.IsKnownNonFoodDoughContainerState(stack)) return false;

        var consumer = player?.Entity;

        if (collectible is BlockMeal blockMeal)
        {
            var contents = blockMeal.GetNonEmptyContents(world, stack);
            if (contents.Length > 0)
            {
                // mul[0] is passed as the nutrition multiplier and mul[1] as the health
                // multiplier, matching the parameter order of TryGetContentNutritionProperties.
                float[] mul = blockMeal.GetNutritionHealthMul(null, inSlot, consumer);
                // A thrown content call becomes an empty array here, so this meal falls through to
                // the non-block route below and is not abandoned.
                if (!TryGetContentNutritionProperties(world, inSlot, contents, consumer, blockMeal.GetRecipeCode(world, stack) == null, mul[0], mul[1], out var nutritionProperties))
                    nutritionProperties = Array.Empty<FoodNutritionProperties>();

                if (nutritionProperties.Length > 0)
                {
                    var adjustments = GetMealNutritionAdjustments(world, consumer, contents, nutritionProperties, player, service);
                    // The adjustment sums stay unscaled while the display base gets the pie scale.
                    // GetMealIngredientEffects later rescales each ingredient by the ratio of
                    // these two values.
                    details = CreateMealSatietyDetails(adjustments, ApplyTooltipSatietyScale(collectible, stack, SumSatiety(nutritionProperties)));
                    // details is already filled, but a meal whose base or adjusted total is not
                    // positive still reports false.
                    return details.BaseSatiety > 0 && details.AdjustedSatiety > 0;
                }
            }
        }

        if (!TryBuildNonBlockMealNutritionAdjustments(collectible, inSlot, stack, world, consumer, player, service, out var fallbackAdjustments))
            return false;

        details = CreateMealSatietyDetails(fallbackAdjustments, ApplyTooltipSatietyScale(
            collectible,
            stack,
            GetNonBlockMealBaseSatiety(collectible, inSlot, stack, world, consumer)));
        return details.BaseSatiety > 0 && details.AdjustedSatiety > 0;
    }

    /// <summary>
    /// Projects the details onto the smaller info record and drops the adjustment list.
    /// </summary>
    public static bool TryGetMealSatietyInfo(
        CollectibleObject collectible,
        ItemSlot inSlot,
        IWorldAccessor world,
        IPlayer player,
        FoodPreferenceService service,
        out FoodPreferenceMealSatietyInfo info)
    {
        info = default;
        if (!TryGetMealSatietyDetails(collectible, inSlot, world, player, service, out var details)) return false;

        info = new FoodPreferenceMealSatietyInfo(details.IngredientBaseSatiety, details.IngredientAdjustedSatiety, details.DisplayBaseSatiety);
        return true;
    }

    /// <summary>
    /// A stack with stored ingredients is treated as a meal; any other stack is treated as a single
    /// food. When something is undiscovered, the tooltip shows the undiscovered label with modifier
    /// 0, the flag false and no effects, but it still carries the real base satiety.
    /// </summary>
    public static bool TryCreateTooltipInfo(
        CollectibleObject collectible,
        ItemSlot inSlot,
        IWorldAccessor world,
        IPlayer player,
        FoodPreferenceService service,
        out FoodPreferenceTooltipInfo info)
    {
        info = default;
        var stack = inSlot.Itemstack;
        if (stack == null || FoodPreferenceUtility.IsKnownNonFoodDoughContainerState(stack))
            return false;

        if (HydrateOrDiedrateCompatibility.ShouldExcludeFromFoodPreferences(stack, world))
            return false;

        if (FoodPreferenceUtility.HasIngredients(stack))
        {
            var ingredients = FoodPreferenceUtility.ReadIngredients(stack, world);
            if (ingredients.Count == 0) return false;
            // Gives no tooltip when every ingredient is excluded by
            // HydrateOrDiedrateCompatibility.
            if (ingredients.Count > 0 && !ingredients.Any(ingredient => !HydrateOrDiedrateCompatibility.ShouldExcludeFromFoodPreferences(ingredient, world)))
                return false;

            if (!TryGetMealSatietyDetails(collectible, inSlot, world, player, service, out var satietyInfo))
                return false;

            // One undiscovered ingredient is enough to hide the label and modifier for the whole
            // meal.
            if (!service.AreAllIngredientsDiscovered(player, ingredients))
            {
                info = new FoodPreferenceTooltipInfo(
                    Lang.Get("foodpreferences:undiscovered"),
                    0,
                    satietyInfo.DisplayBaseSatiety,
                    false,
                    null);
                return true;
            }

            var label = GetMealLabel(ingredients, world, player, service);
            var modifier = satietyInfo.DisplayModifier;
            // Effects come from the details overload, so the satiety computation is not run a
            // second time.
            info = new FoodPreferenceTooltipInfo(
                label,
                modifier,
                satietyInfo.DisplayBaseSatiety,
                true,
                GetMealIngredientEffects(collectible, stack, satietyInfo));
            return true;
        }

        // A single food needs its own nutrition properties. A throw or a null result gives no
        // tooltip.
        if (!TryGetCollectibleNutritionProperties(collectible, world, stack, player?.Entity, out var stackNutrition) || stackNutrition == null)
            return false;

        var sourceCode = FoodPreferenceUtility.IngredientCode(stack);
        if (!service.IsDiscovered(player, sourceCode))
        {
            info = new FoodPreferenceTooltipInfo(
                Lang.Get("foodpreferences:undiscovered"),
                0,
                stackNutrition.Satiety,
                false,
                null);
            return true;
        }

        // Looks up the tier for the stack's own ingredient code. Unlike the meal path, this code
        // is not passed through ResolveIngredientCode first.
        var tier = service.GetTier(player, sourceCode);
        var sourceModifier = service.GetTierModifier(tier);
        info = new FoodPreferenceTooltipInfo(
            tier.DisplayName(),
            sourceModifier,
            stackNutrition.Satiety,
            true,
            null);
        return true;
    }

    /// <summary>
    /// Follows the same routing as TryGetMealSatietyDetails but applies no preferences. One
    /// difference: for a BlockMeal with contents, a thrown content call returns 0 and does not try
    /// the non-block route. A successful call with no entries also returns 0.
    /// </summary>
    public static float GetMealBaseSatiety(CollectibleObject collectible, ItemSlot inSlot, IWorldAccessor world, EntityAgent? consumer)
    {
        var stack = inSlot.Itemstack;
        if (stack == null || FoodPreferenceUtility.IsKnownNonFoodDoughContainerState(stack))
            return 0f;

        float baseSatiety;
        if (collectible is BlockMeal blockMeal)
        {
            var contents = blockMeal.GetNonEmptyContents(world, stack);
            if (contents.Length > 0)
            {
                float[] mul = blockMeal.GetNutritionHealthMul(null, inSlot, consumer);
                if (!TryGetContentNutritionProperties(world, inSlot, contents, consumer, blockMeal.GetRecipeCode(world, stack) == null, mul[0], mul[1], out var nutritionProperties))
                    return 0f;

                return ApplyTooltipSatietyScale(collectible, stack, SumSatiety(nutritionProperties));
            }
        }

        baseSatiety = GetNonBlockMealBaseSatiety(collectible, inSlot, stack, world, consumer);
        return ApplyTooltipSatietyScale(collectible, stack, baseSatiety);
    }

    /// <summary>
    /// Collects the tiers of the non-excluded ingredients and returns the mixed label as soon as a
    /// second distinct tier appears. For example, tiers A, A, B give "mixed" when B is reached. If
    /// every ingredient is excluded, the set stays empty and the label comes from the tier type's
    /// default value.
    /// </summary>
    public static string GetMealLabel(IEnumerable<ItemStack> ingredients, IWorldAccessor world, IPlayer? player, FoodPreferenceService service)
    {
        var tiers = new HashSet<FoodPreferenceTier>();
        foreach (var ingredient in ingredients)
        {
            if (HydrateOrDiedrateCompatibility.ShouldExcludeFromFoodPreferences(ingredient, world))
                continue;

            tiers.Add(service.GetMealIngredientTier(player, FoodPreferenceUtility.IngredientCode(ingredient)));
            if (tiers.Count > 1)
                return Lang.Get("foodpreferences:tooltip.mixed");
        }

        var tier = tiers.FirstOrDefault();
        return tier.DisplayName();
    }

    /// <summary>
    /// For callers that already hold the ingredients and nutrition lists. No display scale is
    /// passed, so the display base equals the summed ingredient base.
    /// </summary>
    public static FoodPreferenceMealSatietyInfo GetMealSatietyInfo(
        IWorldAccessor world,
        EntityAgent? consumer,
        IEnumerable<ItemStack> ingredients,
        IEnumerable<FoodNutritionProperties> nutritionProperties,
        IPlayer? player,
        FoodPreferenceService service)
    {
        var details = CreateMealSatietyDetails(GetMealNutritionAdjustments(world, consumer, ingredients, nutritionProperties, player, service));
        return new FoodPreferenceMealSatietyInfo(details.IngredientBaseSatiety, details.IngredientAdjustedSatiety, details.DisplayBaseSatiety);
    }

    /// <summary>
    /// Reads the stored ingredients and returns false if there are none. Unless the collectible is
    /// flagged to avoid it, it asks for content nutrition with multipliers of 1 and no stack-size
    /// scaling. If no adjustments result, it builds them from each ingredient's own nutrition. When
    /// the content route was used, the result is finally rescaled so that its base total matches
    /// the collectible's own satiety.
    /// </summary>
    private static bool TryBuildNonBlockMealNutritionAdjustments(
        CollectibleObject collectible,
        ItemSlot inSlot,
        ItemStack stack,
        IWorldAccessor world,
        EntityAgent? consumer,
        IPlayer player,
        FoodPreferenceService service,
        out List<FoodPreferenceNutritionAdjustment> adjustments)
    {
        adjustments = new List<FoodPreferenceNutritionAdjustment>();

        // Soft-dough wrappers, pies, pots, and similar containers are not BlockMeal instances,
        // but their nutrition APIs can still trigger the same external crashes. Never ask
        // ExpandedFoods recipe/meal patches to compute the nested container; read only the
        // ordinary stored meal ingredients and the collectible's own safe nutrition properties.
        var ingredients = FoodPreferenceUtility.ReadIngredients(stack, world);
        if (ingredients.Count == 0)
            return false;

        var shouldAvoidPatchedNutrition = ShouldAvoidPatchedBlockMealNutritionForNonBlockMeal(collectible, stack);
        // A successful call that returns an empty array is not marked unsafe; it just leads to the
        // fallback below.
        if (!shouldAvoidPatchedNutrition &&
            TryGetContentNutritionProperties(world, inSlot, ingredients.ToArray(), consumer, false, 1f, 1f, out var contentNutritionProperties))
        {
            if (contentNutritionProperties.Length > 0)
            {
                adjustments = GetMealNutritionAdjustments(world, consumer, ingredients, contentNutritionProperties, player, service);
            }
        }
        else if (!shouldAvoidPatchedNutrition)
        {
            // A throw marks the code for all later calls and also turns on the avoid flag for the
            // rest of this call. That skips the stack-level rescale below.
            MarkUnsafeNonBlockMealNutrition(collectible, stack);
            shouldAvoidPatchedNutrition = true;
        }

        if (adjustments.Count == 0)
        {
            adjustments = BuildFallbackMealNutritionAdjustments(
                ingredients,
                world,
                consumer,
                player,
                service,
                out var hasIncompletePreferenceIngredient);

            // A missing counted ingredient only causes failure when the content route is avoided.
            // Otherwise the partial list is kept and then rescaled to the stack's satiety.
            if (hasIncompletePreferenceIngredient && shouldAvoidPatchedNutrition)
                return false;
        }
        if (adjustments.Count == 0)
            return false;

        if (shouldAvoidPatchedNutrition)
            return true;

        // If the stack's own nutrition call throws, the unscaled adjustments are kept and the
        // method still succeeds.
        if (!TryGetCollectibleNutritionProperties(collectible, world, stack, consumer, out var pieNutrition))
            return true;

        var stackSatiety = pieNutrition?.Satiety ?? 0f;
        // Example: bases 2 and 6 (total 8) with a stack satiety of 12 give multiplier 1.5, so the
        // bases become 3 and 9. A null or zero stack satiety leaves the list unchanged.
        adjustments = ScaleAdjustmentsToTargetBaseSatiety(adjustments, stackSatiety);
        return adjustments.Count > 0;
    }

    /// <summary>
    /// Uses each ingredient's own nutrition. An ingredient whose lookup fails or returns null is
    /// skipped, and if it counts for preferences the out flag is raised. Excluded ingredients still
    /// add their base satiety, but with a modifier of 0.
    /// </summary>
    private static List<FoodPreferenceNutritionAdjustment> BuildFallbackMealNutritionAdjustments(
        IEnumerable<ItemStack> ingredients,
        IWorldAccessor world,
        EntityAgent? consumer,
        IPlayer? player,
        FoodPreferenceService service,
        out bool hasIncompletePreferenceIngredient)
    {
        hasIncompletePreferenceIngredient = false;
        var adjustments = new List<FoodPreferenceNutritionAdjustment>();
        foreach (var ingredient in ingredients)
        {
            var countsForPreferences = !HydrateOrDiedrateCompatibility.ShouldExcludeFromFoodPreferences(ingredient, world);
            if (!TryGetSafeIngredientNutritionProperties(world, ingredient, consumer, out var nutrition) ||
                nutrition == null)
            {
                if (countsForPreferences)
                    hasIncompletePreferenceIngredient = true;

                continue;
            }

            // The resolved code is used for the tier lookup, and it also becomes the key under
            // which effects are later merged.
            var code = service.ResolveIngredientCode(player, FoodPreferenceUtility.IngredientCode(ingredient));
            var ingredientModifier = countsForPreferences
                ? service.GetTierModifier(service.GetMealIngredientTier(player, code))
                : 0f;
            var modifier = ingredientModifier;
            adjustments.Add(new FoodPreferenceNutritionAdjustment(
                ingredient,
                nutrition,
                code,
                ingredientModifier,
                modifier,
                nutrition.Satiety,
                FoodPreferenceService.ApplyIngredientModifier(nutrition.Satiety, modifier),
                countsForPreferences));
        }

        return adjustments;
    }

    /// <summary>
    /// Always returns a new list. The input is copied unchanged when it is empty, when the target
    /// or the current total is not positive, or when the multiplier is non-finite, not positive, or
    /// within 0.0001 of 1. Otherwise each base is multiplied, the adjusted value is recomputed from
    /// the scaled base with the same modifier, and the code, modifiers and counting flag are kept.
    /// </summary>
    private static List<FoodPreferenceNutritionAdjustment> ScaleAdjustmentsToTargetBaseSatiety(
        IReadOnlyList<FoodPreferenceNutritionAdjustment> adjustments,
        float targetBaseSatiety)
    {
        if (adjustments.Count == 0 || targetBaseSatiety <= 0f)
            return adjustments.ToList();

        float totalBaseSatiety = 0;
        foreach (var adjustment in adjustments)
            totalBaseSatiety += adjustment.BaseSatiety;

        if (totalBaseSatiety <= 0f)
            return adjustments.ToList();

        var multiplier = targetBaseSatiety / totalBaseSatiety;
        if (!float.IsFinite(multiplier) || multiplier <= 0 || Math.Abs(multiplier - 1f) < 0.0001f)
            return adjustments.ToList();

        var scaled = new List<FoodPreferenceNutritionAdjustment>(adjustments.Count);
        foreach (var adjustment in adjustments)
        {
            var scaledBase = adjustment.BaseSatiety * multiplier;
            scaled.Add(new FoodPreferenceNutritionAdjustment(
                adjustment.Ingredient,
                adjustment.Nutrition,
                adjustment.IngredientCode,
                adjustment.PreferenceModifier,
                adjustment.Modifier,
                scaledBase,
                FoodPreferenceService.ApplyIngredientModifier(scaledBase, adjustment.Modifier),
                adjustment.CountsForPreferences));
        }

        return scaled;
    }

    /// <summary>
    /// Takes the content-nutrition sum first. If that fails or is not positive, it sums each
    /// ingredient's own nutrition. Finally, a positive satiety on the collectible itself replaces
    /// either sum: contents summing to 5 with a stack satiety of 8 give 8. Unlike
    /// TryBuildNonBlockMealNutritionAdjustments, the stack-level call is made even when the content
    /// route is avoided.
    /// </summary>
    private static float GetNonBlockMealBaseSatiety(
        CollectibleObject collectible,
        ItemSlot inSlot,
        ItemStack stack,
        IWorldAccessor world,
        EntityAgent? consumer)
    {
        var ingredients = FoodPreferenceUtility.ReadIngredients(stack, world);
        if (ingredients.Count == 0)
            return 0f;

        var shouldAvoidPatchedNutrition = ShouldAvoidPatchedBlockMealNutritionForNonBlockMeal(collectible, stack);
        float baseSatiety = 0f;

        if (!shouldAvoidPatchedNutrition &&
            TryGetContentNutritionProperties(world, inSlot, ingredients.ToArray(), consumer, false, 1f, 1f, out var nutrition))
        {
            baseSatiety = SumSatiety(nutrition);
        }
        else if (!shouldAvoidPatchedNutrition)
        {
            MarkUnsafeNonBlockMealNutrition(collectible, stack);
        }

        if (baseSatiety <= 0f)
        {
            foreach (var ingredient in ingredients)
            {
                if (TryGetSafeIngredientNutritionProperties(world, ingredient, consumer, out var ingredientNutrition) &&
                    ingredientNutrition is not null)
                {
                    baseSatiety += ingredientNutrition.Satiety;
                }
            }
        }

        // The return value is ignored. A throw leaves stackNutrition null, so the earlier sum
        // stands.
        TryGetCollectibleNutritionProperties(collectible, world, stack, consumer, out var stackNutrition);
        if (stackNutrition is not null && stackNutrition.Satiety > 0f)
            baseSatiety = stackNutrition.Satiety;

        return baseSatiety;
    }

    /// <summary>
    /// Sums base and adjusted satiety over the adjustments. A display base that is not positive
    /// (including the default 0) falls back to the summed base.
    /// </summary>
    private static FoodPreferenceMealSatietyDetails CreateMealSatietyDetails(
        IReadOnlyList<FoodPreferenceNutritionAdjustment> adjustments,
        float displayBaseSatiety = 0f)
    {
        float baseSatiety = 0f;
        float adjustedSatiety = 0f;
        foreach (var adjustment in adjustments)
        {
            baseSatiety += adjustment.BaseSatiety;
            adjustedSatiety += adjustment.AdjustedSatiety;
        }

        var resolvedDisplayBaseSatiety = displayBaseSatiety > 0f ? displayBaseSatiety : baseSatiety;

        return new FoodPreferenceMealSatietyDetails(
            baseSatiety,
            adjustedSatiety,
            resolvedDisplayBaseSatiety,
            adjustments);
    }

    /// <summary>
    /// Pairs ingredients in order with the non-null nutrition entries by position. A null
    /// ingredient, or one whose own stack nutrition throws or is null, is skipped without using up
    /// an entry, and the loop stops when the entries run out. For example, [A, B without nutrition,
    /// C] with [n0, n1] pairs A with n0 and C with n1. The per-ingredient lookup only decides
    /// whether to skip; the values always come from the list.
    /// </summary>
    public static List<FoodPreferenceNutritionAdjustment> GetMealNutritionAdjustments(
        IWorldAccessor world,
        EntityAgent? consumer,
        IEnumerable<ItemStack> ingredients,
        IEnumerable<FoodNutritionProperties> nutritionProperties,
        IPlayer? player,
        FoodPreferenceService service)
    {
        var nutritionList = nutritionProperties
            .Where(nutrition => nutrition is not null)
            .ToList();

        if (nutritionList.Count == 0)
            return new List<FoodPreferenceNutritionAdjustment>();

        var adjustments = new List<FoodPreferenceNutritionAdjustment>(nutritionList.Count);
        int nutritionIndex = 0;
        foreach (var ingredient in ingredients)
        {
            if (ingredient is null)
                continue;

            if (!TryGetIngredientStackNutritionProperties(world, ingredient, consumer, out var stackNutrition) ||
                stackNutrition is null)
                continue;

            if (nutritionIndex >= nutritionList.Count)
                break;

            var ingredientNutrition = nutritionList[nutritionIndex++];
            var code = service.ResolveIngredientCode(player, FoodPreferenceUtility.IngredientCode(ingredient));
            var countsForPreferences = !HydrateOrDiedrateCompatibility.ShouldExcludeFromFoodPreferences(ingredient, world);
            var ingredientModifier = countsForPreferences
                ? service.GetTierModifier(service.GetMealIngredientTier(player, code))
                : 0f;
            var modifier = ingredientModifier;
            adjustments.Add(new FoodPreferenceNutritionAdjustment(
                ingredient,
                ingredientNutrition,
                code,
                ingredientModifier,
                modifier,
                ingredientNutrition.Satiety,
                FoodPreferenceService.ApplyIngredientModifier(ingredientNutrition.Satiety, modifier),
                countsForPreferences));
        }

        return adjustments;
    }

    /// <summary>
    /// Never true for a BlockMeal. Otherwise it is true when the code was already marked, or when
    /// the type name, code domain, code path or any stack attribute key contains a marker. As a
    /// last case, it is true for any stack with stored ingredients whose domain is neither "game"
    /// nor "survival".
    /// </summary>
    private static bool ShouldAvoidPatchedBlockMealNutritionForNonBlockMeal(CollectibleObject collectible, ItemStack stack)
    {
        if (collectible is BlockMeal)
            return false;

        // The code falls back to the stack's collectible. It is normalized the same way as in
        // MarkUnsafeNonBlockMealNutrition, so the lookup matches what was stored.
        var code = collectible.Code?.ToShortString() ?? stack.Collectible?.Code?.ToShortString();
        if (!string.IsNullOrWhiteSpace(code) && UnsafeNonBlockMealNutritionCodes.ContainsKey(FoodPreferenceUtility.NormalizeFoodCode(code)))
            return true;

        if (ContainsUnsafeMealMarker(collectible.GetType().FullName) ||
            ContainsUnsafeMealMarker(collectible.GetType().Name))
        {
            return true;
        }

        var domain = collectible.Code?.Domain ?? stack.Collectible?.Code?.Domain ?? string.Empty;
        var path = collectible.Code?.Path ?? stack.Collectible?.Code?.Path ?? string.Empty;
        if (ContainsUnsafeMealMarker(domain) || ContainsUnsafeMealMarker(path))
            return true;

        var attributes = stack.Attributes;
        if (attributes is null)
            return false;

        foreach (var attribute in attributes)
        {
            if (ContainsUnsafeMealMarker(attribute.Key))
                return true;
        }

        return FoodPreferenceUtility.HasIngredients(stack) &&
               !string.Equals(domain, "game", StringComparison.Ordinal) &&
               !string.Equals(domain, "survival", StringComparison.Ordinal);
    }

    /// <summary>
    /// Case-insensitive substring test against a fixed marker list. Null or whitespace gives false.
    /// </summary>
    private static bool ContainsUnsafeMealMarker(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return false;

        return value.Contains("expandedfoods", StringComparison.OrdinalIgnoreCase) ||
               value.Contains("efrecipes", StringComparison.OrdinalIgnoreCase) ||
               value.Contains("culinary", StringComparison.OrdinalIgnoreCase) ||
               value.Contains("aculinaryartillery", StringComparison.OrdinalIgnoreCase) ||
               value.Contains("ItemExpandedRawFood", StringComparison.OrdinalIgnoreCase) ||
               value.Contains("ExpandedRawFood", StringComparison.OrdinalIgnoreCase) ||
               value.Contains("softdough", StringComparison.OrdinalIgnoreCase) ||
               value.Contains("soft-dough", StringComparison.OrdinalIgnoreCase) ||
               value.Contains("rawfood", StringComparison.OrdinalIgnoreCase) ||
               value.Contains("bowl", StringComparison.OrdinalIgnoreCase) ||
               value.Contains("meal", StringComparison.OrdinalIgnoreCase) ||
               value.Contains("pie", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Any exception gives false with an empty array. A null result from the game becomes an empty
    /// array with true, so true does not mean there are entries.
    /// </summary>
    private static bool TryGetContentNutritionProperties(
        IWorldAccessor world,
        ItemSlot inSlot,
        ItemStack[] contentStacks,
        EntityAgent? consumer,
        bool mulWithStacksize,
        float nutritionMul,
        float healthMul,
        out FoodNutritionProperties[] nutritionProperties)
    {
        nutritionProperties = Array.Empty<FoodNutritionProperties>();

        try
        {
            nutritionProperties = BlockMeal.GetContentNutritionProperties(
                world,
                inSlot,
                contentStacks,
                consumer,
                mulWithStacksize,
                nutritionMul,
                healthMul) ?? Array.Empty<FoodNutritionProperties>();
            return true;
        }
        catch
        {
            nutritionProperties = Array.Empty<FoodNutritionProperties>();
            return false;
        }
    }

    /// <summary>
    /// Prefers the collectible's own nutrition. If that throws or is null, it falls back to
    /// BlockMeal's ingredient-stack lookup, which can succeed with null, so callers also check for
    /// null.
    /// </summary>
    private static bool TryGetSafeIngredientNutritionProperties(
        IWorldAccessor world,
        ItemStack ingredient,
        EntityAgent? consumer,
        out FoodNutritionProperties? nutrition)
    {
        nutrition = null;

        if (ingredient.Collectible is not null &&
            TryGetCollectibleNutritionProperties(ingredient.Collectible, world, ingredient, consumer, out nutrition) &&
            nutrition is not null)
        {
            return true;
        }

        return TryGetIngredientStackNutritionProperties(world, ingredient, consumer, out nutrition);
    }

    /// <summary>
    /// Returns true even when the game returns null; only an exception gives false.
    /// </summary>
    private static bool TryGetIngredientStackNutritionProperties(
        IWorldAccessor world,
        ItemStack ingredient,
        EntityAgent? consumer,
        out FoodNutritionProperties? nutrition)
    {
        nutrition = null;

        try
        {
            nutrition = BlockMeal.GetIngredientStackNutritionProperties(world, ingredient, consumer);
            return true;
        }
        catch
        {
            nutrition = null;
            return false;
        }
    }

    private static bool TryGetCollectibleNutritionProperties(
        CollectibleObject collectible,
        IWorldAccessor world,
        ItemStack stack,
        Entity? consumer,
        out FoodNutritionProperties? nutrition)
    {
        nutrition = null;

        try
        {
            nutrition = collectible.GetNutritionProperties(world, stack, consumer);
            return true;
        }
        catch
        {
            nutrition = null;
            return false;
        }
    }

    /// <summary>
    /// Skips BlockMeal and blank codes. TryAdd makes repeated marking harmless.
    /// </summary>
    private static void MarkUnsafeNonBlockMealNutrition(CollectibleObject collectible, ItemStack stack)
    {
        if (collectible is BlockMeal)
            return;

        var code = collectible.Code?.ToShortString() ?? stack.Collectible?.Code?.ToShortString();
        if (string.IsNullOrWhiteSpace(code))
            return;

        UnsafeNonBlockMealNutritionCodes.TryAdd(FoodPreferenceUtility.NormalizeFoodCode(code), 0);
    }

    /// <summary>
    /// Recomputes the details from the slot. It returns an empty list when there is no stack, no
    /// details, or no adjustments.
    /// </summary>
    public static List<FoodPreferenceIngredientEffect> GetMealIngredientEffects(
        CollectibleObject collectible,
        ItemSlot inSlot,
        IWorldAccessor world,
        IPlayer? player,
        FoodPreferenceService service)
    {
        var stack = inSlot.Itemstack;
        if (stack is null)
            return new List<FoodPreferenceIngredientEffect>();

        if (!TryGetMealSatietyDetails(collectible, inSlot, world, player, service, out var details))
            return new List<FoodPreferenceIngredientEffect>();

        return details.Adjustments.Count == 0
            ? new List<FoodPreferenceIngredientEffect>()
            : GetMealIngredientEffects(collectible, stack, details);
    }

    public static List<FoodPreferenceIngredientEffect> GetMealIngredientEffects(
        CollectibleObject collectible,
        ItemStack stack,
        FoodPreferenceMealSatietyDetails details)
    {
        if (details.Adjustments.Count == 0)
            return new List<FoodPreferenceIngredientEffect>();

        // Scale is display base over ingredient base. With an ingredient base of 4 and a display
        // base of 8 (two pie servings), every effect doubles. A zero ingredient base uses the pie
        // serving scale, and a non-finite or non-positive result becomes 1.
        var scale = details.IngredientBaseSatiety <= 0f
            ? GetTooltipSatietyScale(collectible, stack)
            : details.DisplayBaseSatiety / details.IngredientBaseSatiety;

        if (!float.IsFinite(scale) || scale <= 0f)
            scale = 1f;

        return AggregateIngredientEffects(details.Adjustments
            .Select(adjustment => new FoodPreferenceIngredientEffect(
                adjustment.IngredientCode ?? FoodPreferenceUtility.IngredientCode(adjustment.Ingredient) ?? adjustment.Ingredient.GetName(),
                adjustment.Ingredient.GetName(),
                adjustment.BaseSatiety * scale,
                adjustment.AdjustedSatiety * scale)));
    }

    /// <summary>
    /// Keeps only ingredients that count for preferences and scales both values by the fraction
    /// eaten. A base of 6 at 0.5 becomes 3. A fraction of zero or less gives an empty list.
    /// </summary>
    public static List<FoodPreferenceIngredientEffect> GetAcceptedIngredientEffects(
        IEnumerable<FoodPreferenceNutritionAdjustment> adjustments,
        float servingFractionConsumed)
    {
        if (servingFractionConsumed <= 0f)
            return new List<FoodPreferenceIngredientEffect>();

        return AggregateIngredientEffects(adjustments
            .Where(adjustment => adjustment.CountsForPreferences)
            .Select(adjustment => new FoodPreferenceIngredientEffect(
                adjustment.IngredientCode ?? FoodPreferenceUtility.IngredientCode(adjustment.Ingredient) ?? adjustment.Ingredient.GetName(),
                adjustment.Ingredient.GetName(),
                adjustment.BaseSatiety * servingFractionConsumed,
                adjustment.AdjustedSatiety * servingFractionConsumed)));
    }

    /// <summary>
    /// Merges effects with the same key (ordinal comparison) by adding their satiety. It keeps the
    /// order in which keys first appear and the first entry's name. An effect with base satiety of
    /// zero or less is dropped, even if its adjusted value is positive.
    /// </summary>
    private static List<FoodPreferenceIngredientEffect> AggregateIngredientEffects(IEnumerable<FoodPreferenceIngredientEffect> effects)
    {
        var aggregated = new List<FoodPreferenceIngredientEffect>();
        var indexes = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var effect in effects)
        {
            if (effect.BaseSatiety <= 0f)
                continue;

            if (indexes.TryGetValue(effect.Key, out var index))
            {
                var current = aggregated[index];
                aggregated[index] = current with
                {
                    BaseSatiety = current.BaseSatiety + effect.BaseSatiety,
                    AdjustedSatiety = current.AdjustedSatiety + effect.AdjustedSatiety
                };
                continue;
            }

            indexes[effect.Key] = aggregated.Count;
            aggregated.Add(effect);
        }

        return aggregated;
    }

    private static float ApplyTooltipSatietyScale(CollectibleObject collectible, ItemStack? stack, float satiety)
    {
        return satiety * GetTooltipSatietyScale(collectible, stack);
    }

    /// <summary>
    /// Only a BlockPie stack that has attributes gets a scale other than 1.
    /// </summary>
    private static float GetTooltipSatietyScale(CollectibleObject collectible, ItemStack? stack)
    {
        if (collectible is not BlockPie || stack?.Attributes is null)
            return 1f;

        return GetPieServingMultiplier(stack);
    }

    private static float GetPieServingMultiplier(ItemStack stack)
    {
        var attributes = stack.Attributes;
        if (attributes is null) return 1f;

        // An explicit serving count is clamped at 0.
        if (attributes.HasAttribute("quantityServings"))
            return Math.Max(0f, attributes.GetFloat("quantityServings", 1f));

        var legacyPieSize = attributes.GetAsInt("pieSize", 0);
        // pieSize 2 gives 0.5 and 4 gives 1. When neither attribute is usable, the scale is 1.
        if (legacyPieSize > 0) return legacyPieSize / 4f;

        return 1f;
    }

    /// <summary>
    /// Skips null entries; an empty input gives 0.
    /// </summary>
    private static float SumSatiety(IEnumerable<FoodNutritionProperties> nutritionProperties)
    {
        float satiety = 0;
        foreach (var nutrition in nutritionProperties)
        {
            if (nutrition is not null)
                satiety += nutrition.Satiety;
        }

        return satiety;
    }
}
