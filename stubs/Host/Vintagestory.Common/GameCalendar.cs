// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.Common
{
    /// <summary>Game time: 24 hour days, 9 days a month, 12 months; advanced by the host's Tick at SpeedOfTime * CalendarSpeedMul game seconds per real second.</summary>
    public class GameCalendar : IGameCalendar, Vintagestory.API.Client.IClientGameCalendar
    {
        public double TotalHoursValue = 12 + 24 * 9 * 4;
        public Dictionary<string, float> TimeSpeedModifiers { get; } = new Dictionary<string, float> { ["baseline"] = 60 };
        public float CalendarSpeedMul { get; set; } = 0.5f;
        public int DaysPerMonth { get; set; } = 9;
        public float HoursPerDay => 24;
        public int DaysPerYear => DaysPerMonth * 12;
        public double TotalHours => TotalHoursValue;
        public double TotalDays => TotalHoursValue / HoursPerDay;
        public long ElapsedSeconds => (long)(TotalHoursValue * 3600);
        public float HourOfDay => (float)(TotalHoursValue % HoursPerDay);
        public int Year => (int)(TotalDays / DaysPerYear);
        public int Month => (int)(TotalDays % DaysPerYear / DaysPerMonth) + 1;
        public int DayOfYear => (int)(TotalDays % DaysPerYear);
        public float SpeedOfTime => TimeSpeedModifiers.Values.Sum();
        public double MoonPhaseExact => TotalDays / DaysPerMonth * 8 % 8;
        public EnumMoonPhase MoonPhase => (EnumMoonPhase)((int)Math.Round(MoonPhaseExact) % 8);

        /// <summary>Sunlight from 0 at midnight to 1 at noon, the same everywhere.</summary>
        public float GetDayLightStrength(double x, double z) => (float)(0.5 + 0.5 * Math.Cos((HourOfDay - 12) / HoursPerDay * 2 * Math.PI));
        public EnumSeason GetSeason(BlockPos pos) => (EnumSeason)((Month + 8) % 12 / 3);
        public void SetTimeSpeedModifier(string name, float speed) => TimeSpeedModifiers[name] = speed;
        public void RemoveTimeSpeedModifier(string name) => TimeSpeedModifiers.Remove(name);
        public void Add(float hours) => TotalHoursValue += hours;

        public void Tick(int ms) => TotalHoursValue += ms / 1000.0 * SpeedOfTime * CalendarSpeedMul / 3600.0;
    }
}
