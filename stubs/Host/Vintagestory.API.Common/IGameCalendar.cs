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
        /// <summary>The current month.</summary>
        EnumMonth MonthName => (EnumMonth)((Month - 1) % 12);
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
        /// <summary>The day of the year with its fraction.</summary>
        float DayOfYearf { get; }
        /// <summary>The game's latitude rule: -1 (south pole) to 1 (north pole) for a z position; null when none is set.</summary>
        System.Func<double, double> OnGetLatitude { get; set; }
        /// <summary>Direction (scaled to the sky distance) from the position to the sun at that time.</summary>
        Vintagestory.API.MathTools.Vec3f GetSunPosition(Vintagestory.API.MathTools.Vec3d pos, double totalDays);
        Vintagestory.API.MathTools.Vec3f GetMoonPosition(Vintagestory.API.MathTools.Vec3d pos, double totalDays);
    }

    public enum EnumMoonPhase { Empty = 0, Grow1 = 1, Grow2 = 2, Grow3 = 3, Full = 4, Shrink1 = 5, Shrink2 = 6, Shrink3 = 7 }
    public enum EnumSeason { Spring, Summer, Fall, Winter }

    public enum EnumMonth { January, February, March, April, May, June, July, August, September, October, November, December }
}
