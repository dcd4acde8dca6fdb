using Vintagestory.API.Common;

namespace AdAstra.Constellations;

/// <summary>
/// The calendar moment a sky query is made for: year, day of the year, hour of the day and the
/// length of the year.
/// </summary>
public readonly record struct SkyQueryTime(int Year, float DayOfYear, float HourOfDay, int DaysPerYear)
{
    public static SkyQueryTime FromCalendar(IGameCalendar calendar)
    {
        return new SkyQueryTime(calendar.Year, calendar.DayOfYear, calendar.HourOfDay, calendar.DaysPerYear);
    }
}
