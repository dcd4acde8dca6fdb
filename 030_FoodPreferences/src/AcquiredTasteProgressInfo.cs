/*
 * Immutable snapshot of acquired-taste progress and its windowed cap.
 */
namespace FoodPreferences;

public readonly record struct AcquiredTasteProgressInfo(
    float Progress,
    float Threshold,
    float WindowProgress,
    float WindowCap,
    float WindowHours,
    float WindowRefreshHoursRemaining)
{
    /// <summary>
    /// Zero or negative threshold counts as inactive.
    /// </summary>
    public bool IsActive => Threshold > 0f;
}
