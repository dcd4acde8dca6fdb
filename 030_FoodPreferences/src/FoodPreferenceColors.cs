/*
 * Fixed colour values for food preference display: three hex strings for satiety sign, plus a
 * four-component colour per preference tier.
 */
namespace FoodPreferences;

public static class FoodPreferenceColors
{
    public const string PositiveSatietyHex = "#7DFF7D";
    public const string NegativeSatietyHex = "#FF7D7D";
    public const string NeutralSatietyHex = "#C8AD7F";

    /// <summary>
    /// Builds a new array on every call, so callers may change it; any tier value outside the five
    /// listed gets the fallback entry.
    /// </summary>
    public static double[] GetTierColor(FoodPreferenceTier tier) => tier switch
    {
        FoodPreferenceTier.Favorite => new double[] { 0.15, 0.95, 0.20, 1.0 },
        FoodPreferenceTier.Liked => new double[] { 0.40, 0.85, 0.40, 1.0 },
        FoodPreferenceTier.Neutral => new double[] { 0.784, 0.678, 0.498, 1.0 },
        FoodPreferenceTier.Disliked => new double[] { 0.93, 0.53, 0.20, 1.0 },
        FoodPreferenceTier.Hated => new double[] { 0.93, 0.20, 0.20, 1.0 },
        _ => new double[] { 0.70, 0.70, 0.70, 1.0 }
    };
}
