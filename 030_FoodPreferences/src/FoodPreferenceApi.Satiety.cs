/*
 * Holds meal satiety totals without per-ingredient detail. Here BaseSatiety and AdjustedSatiety
 * report display values, whereas the details record maps them to ingredient totals.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace FoodPreferences;

public readonly record struct FoodPreferenceMealSatietyInfo(
    float IngredientBaseSatiety,
    float IngredientAdjustedSatiety,
    float DisplayBaseSatiety)
{
    public float PreferenceModifier => IngredientBaseSatiety <= 0f ? 0f : IngredientAdjustedSatiety / IngredientBaseSatiety - 1f;

    public float Modifier => PreferenceModifier;

    public float BaseSatiety => DisplayBaseSatiety;

    public float AdjustedSatiety => DisplayAdjustedSatiety;

    /// <summary>
    /// Display base 8 with modifier 0.25 shows 10.
    /// </summary>
    public float DisplayAdjustedSatiety => DisplayBaseSatiety * (1f + PreferenceModifier);
}
