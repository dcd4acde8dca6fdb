/*
 * Tooltip data: an ingredient effect derives its modifier and delta from base and adjusted
 * satiety, while tooltip info derives adjusted satiety from a stored modifier.
 */
using System.Collections.Generic;

namespace FoodPreferences;

public readonly record struct FoodPreferenceIngredientEffect(
    string Key,
    string Name,
    float BaseSatiety,
    float AdjustedSatiety)
{
    /// <summary>
    /// A zero or negative base gives a modifier of 0.
    /// </summary>
    public float Modifier => BaseSatiety <= 0f ? 0f : AdjustedSatiety / BaseSatiety - 1f;

    public float DeltaSatiety => AdjustedSatiety - BaseSatiety;
}

public readonly record struct FoodPreferenceTooltipInfo(
    string Label,
    float Modifier,
    float BaseSatiety,
    bool IsDiscovered,
    IReadOnlyList<FoodPreferenceIngredientEffect>? IngredientEffects = null)
{
    public float AdjustedSatiety => BaseSatiety * (1f + Modifier);
}
