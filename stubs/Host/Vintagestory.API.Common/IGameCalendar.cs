// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public interface IGameCalendar
    {
        double TotalHours { get; }
        double TotalDays { get; }
        long ElapsedSeconds { get; }
        float HourOfDay { get; }
        int Year { get; }
        int Month { get; }
        int DayOfYear { get; }
        int DaysPerMonth { get; }
        int DaysPerYear { get; }
        float HoursPerDay { get; }
        float SpeedOfTime { get; }
        float CalendarSpeedMul { get; set; }
        EnumMoonPhase MoonPhase { get; }
        double MoonPhaseExact { get; }
        EnumSeason GetSeason(Vintagestory.API.MathTools.BlockPos pos);
        float GetDayLightStrength(double x, double z);
        void SetTimeSpeedModifier(string name, float speed);
        void RemoveTimeSpeedModifier(string name);
        void Add(float hours);
    }

    public enum EnumMoonPhase { Empty = 0, Grow1 = 1, Grow2 = 2, Grow3 = 3, Full = 4, Shrink1 = 5, Shrink2 = 6, Shrink3 = 7 }
    public enum EnumSeason { Spring, Summer, Fall, Winter }
}
