/*
 * Records one ingredient's nutrition, its preference modifiers, its base and adjusted satiety, and
 * whether it counts toward preferences.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace FoodPreferences;

public readonly record struct FoodPreferenceNutritionAdjustment(
    ItemStack Ingredient,
    FoodNutritionProperties Nutrition,
    string IngredientCode,
    float PreferenceModifier,
    float Modifier,
    float BaseSatiety,
    float AdjustedSatiety,
    bool CountsForPreferences);
