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
        public float DayOfYearf => (float)(TotalDays % DaysPerYear);
        public Func<double, double> OnGetLatitude { get; set; }

        /// <summary>Sky distance of the sun and moon vectors.</summary>
        public const float SkyDistance = 50;

        /// <summary>The sun circles at the latitude of OnGetLatitude (0 when unset) with a declination of up to 23.4 degrees over the year; noon is hour 12. X is east, Y up, Z south.</summary>
        public Vec3f GetSunPosition(Vec3d pos, double totalDays)
        {
            double declination = 23.4 * Math.PI / 180 * Math.Sin(2 * Math.PI * (totalDays % DaysPerYear / DaysPerYear - 0.25));
            return SkyDirection(pos, 2 * Math.PI * (totalDays % 1 - 0.5), declination);
        }

        /// <summary>The moon trails the sun by its phase: opposite it at full moon.</summary>
        public Vec3f GetMoonPosition(Vec3d pos, double totalDays)
        {
            double phase = totalDays / DaysPerMonth % 1;
            return SkyDirection(pos, 2 * Math.PI * (totalDays % 1 - 0.5 - phase), 0);
        }

        Vec3f SkyDirection(Vec3d pos, double hourAngle, double declination)
        {
            double lat = (OnGetLatitude?.Invoke(pos?.Z ?? 0) ?? 0) * Math.PI / 2;
            double up = Math.Sin(lat) * Math.Sin(declination) + Math.Cos(lat) * Math.Cos(declination) * Math.Cos(hourAngle);
            double east = -Math.Cos(declination) * Math.Sin(hourAngle);
            double north = Math.Cos(lat) * Math.Sin(declination) - Math.Sin(lat) * Math.Cos(declination) * Math.Cos(hourAngle);
            return new Vec3f((float)(east * SkyDistance), (float)(up * SkyDistance), (float)(-north * SkyDistance));
        }

        public void Tick(int ms) => TotalHoursValue += ms / 1000.0 * SpeedOfTime * CalendarSpeedMul / 3600.0;
    }
}
