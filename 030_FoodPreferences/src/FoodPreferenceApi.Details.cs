/*
 * Bundles a meal's ingredient satiety totals with per-ingredient adjustments, and scales the
 * displayed satiety by the same relative preference change.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace FoodPreferences;

public readonly record struct FoodPreferenceMealSatietyDetails(
    float IngredientBaseSatiety,
    float IngredientAdjustedSatiety,
    float DisplayBaseSatiety,
    IReadOnlyList<FoodPreferenceNutritionAdjustment> Adjustments)
{
    /// <summary>
    /// Relative change: base 4 and adjusted 5 give 0.25. A zero or negative base yields 0 instead
    /// of dividing.
    /// </summary>
    public float PreferenceModifier => IngredientBaseSatiety <= 0f ? 0f : IngredientAdjustedSatiety / IngredientBaseSatiety - 1f;

    public float DisplayAdjustedSatiety => DisplayBaseSatiety * (1f + PreferenceModifier);

    public float BaseSatiety => IngredientBaseSatiety;

    public float AdjustedSatiety => IngredientAdjustedSatiety;

    public float DisplayModifier => PreferenceModifier;
}
