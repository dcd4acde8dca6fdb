/*
 * Turns meal modifiers, satiety amounts and in-game hour counts into invariant-culture display
 * strings, and clamps meal modifiers to the range -0.5 to 0.5. FormatInGameDuration chooses
 * between the hours-and-minutes and days-and-hours formatters, depending on whether the time
 * reaches one day.
 */
using System;
using System.Globalization;
using Vintagestory.API.MathTools;

namespace FoodPreferences;

public static class FoodPreferenceFormatting
{
    public const float MinMealModifier = -0.5f;
    public const float MaxMealModifier = 0.5f;

    public static string FormatPercent(float modifier)
    {
        float percent = modifier * 100f;
        // Zero also gets a plus sign; for example, 0.125 becomes "+12.5%" and -0.3 becomes "-30%".
        string prefix = percent >= 0f ? "+" : string.Empty;
        return prefix + percent.ToString("0.##", CultureInfo.InvariantCulture) + "%";
    }

    public static string FormatSatiety(float satiety)
    {
        return satiety.ToString("0.##", CultureInfo.InvariantCulture);
    }

    public static string FormatSignedSatiety(float satiety)
    {
        string prefix = satiety >= 0f ? "+" : string.Empty;
        return prefix + satiety.ToString("0.##", CultureInfo.InvariantCulture);
    }

    public static string FormatInGameTimeRemaining(float hoursRemaining)
    {
        // Negative input counts as zero and partial minutes round up: 1.51 hours is 90.6 minutes,
        // shown as "1h 31m".
        int totalMinutes = Math.Max(0, (int)Math.Ceiling(Math.Max(0f, hoursRemaining) * 60f));
        int wholeHours = totalMinutes / 60;
        int wholeMinutes = totalMinutes % 60;
        return $"{wholeHours}h {wholeMinutes}m";
    }

    public static string FormatInGameDaysHoursRemaining(float hoursRemaining, float hoursPerDay)
    {
        // A non-finite day length falls back to 24 and anything below 1 is raised to 1, so the
        // division below never divides by zero.
        float safeHoursPerDay = Math.Max(1f, float.IsFinite(hoursPerDay) ? hoursPerDay : 24f);
        int wholeHours = Math.Max(0, (int)Math.Ceiling(Math.Max(0f, hoursRemaining)));
        int hoursPerDayWhole = Math.Max(1, (int)Math.Round(safeHoursPerDay));
        // Example: 50.2 hours with 24-hour days rounds up to 51 hours, giving "2d 3h".
        int wholeDays = wholeHours / hoursPerDayWhole;
        int remainderHours = wholeHours % hoursPerDayWhole;
        return $"{wholeDays}d {remainderHours}h";
    }

    public static string FormatInGameDuration(float hoursRemaining, float hoursPerDay)
    {
        float safeHoursPerDay = Math.Max(1f, float.IsFinite(hoursPerDay) ? hoursPerDay : 24f);
        float safeHours = Math.Max(0f, hoursRemaining);
        if (safeHours >= safeHoursPerDay)
        {
            return FormatInGameDaysHoursRemaining(safeHours, safeHoursPerDay);
        }

        return FormatInGameTimeRemaining(safeHours);
    }

    public static float ClampMealModifier(float modifier)
    {
        return GameMath.Clamp(modifier, MinMealModifier, MaxMealModifier);
    }
}
