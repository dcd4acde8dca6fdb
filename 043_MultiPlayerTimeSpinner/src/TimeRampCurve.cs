/*
 * Lists ramp curve choices; PlayerScaledCalendarConfig.Curve defaults to Slow.
 */
namespace MultiPlayerTimeSpinner
{
    public enum TimeRampCurve
    {
        /// <summary>
        /// Zero, so default(TimeRampCurve) is Slow.
        /// </summary>
        Slow = 0,
        Linear = 1,
        Fast = 2,
    }
}
