/*
 * Gives a sky reading on a client right-click, unless the mod system picks a hovered sky body to
 * track, in which case only that is reported. The view vector becomes an east, up, north direction
 * that is read as altitude and azimuth. Latitude and longitude come from the player's Z and X
 * relative to spawn. A local sidereal angle built from the calendar, the longitude and the config
 * then lets DirectionToEquatorial turn the direction into RA and Dec, and everything goes to chat
 * as one message.
 */
using System;
using System.Text;
using AdAstra.Celestial;
using AdAstra.Config;
using AdAstra.Constellations;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace AdAstra.Items;

/// <summary>
/// Player-held tool. On right-click with it equipped, dumps your current sky reading to chat:
/// observed latitude and longitude relative to the world spawn, altitude/azimuth of the direction
/// you're looking, and the equatorial coordinates of that direction at the current world time.
/// </summary>
public class ItemDebugSextant : Item
{
    /// <summary>Observed latitude in degrees at the given world Z.</summary>
    public static double ResolveObserverLatitudeDegrees(ICoreClientAPI capi, double worldZ) =>
        ResolveObserverLatitudeRadians(capi, worldZ) * GameMath.RAD2DEG;

    /// <summary>HUD text: observed latitude in degrees + hemisphere N/S/EQ.</summary>
    public static string FormatLatitudeHud(double latitudeDegrees)
    {
        double abs = Math.Abs(latitudeDegrees);
        // Values within 1e-6 of zero count as the equator. E.g. -0.004 is outside that band and
        // prints "Latitude 0.00 deg S"; only the EQ case adds parentheses.
        string hem = latitudeDegrees > 1e-6 ? "N"
            : latitudeDegrees < -1e-6 ? "S"
            : "EQ";
        return hem == "EQ" ? $"Latitude {abs:0.00} deg ({hem})" : $"Latitude {abs:0.00} deg {hem}";
    }

    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel,
        EntitySelection? entitySel, bool firstEvent, ref EnumHandHandling handling)
    {
        handling = EnumHandHandling.PreventDefault;
        if (!firstEvent || api is not ICoreClientAPI capi || capi.World?.Calendar == null) return;

        var sys = api.ModLoader.GetModSystem<AdAstraModSystem>();

        // A hovered sky body is tracked instead of reporting the ground reading.
        string? tracked = sys?.SelectHoveredCelestialDebugTarget();
        // With no mod system, tracked is null and the ground reading follows.
        if (!string.IsNullOrWhiteSpace(tracked))
        {
            capi.World.Player.ShowChatNotification($"[AdAstra] Tracking celestial path for {tracked}.");
            return;
        }

        var view = byEntity.Pos.GetViewVector();
        // Negating Z gives the east, up, north order that DirectionToEquatorial expects, taking
        // world -Z as north.
        double dx = view.X, dy = view.Y, dz = -view.Z;
        Normalize(ref dx, ref dy, ref dz);

        double altitudeRad = Math.Asin(GameMath.Clamp(dy, -1d, 1d));
        double azimuthRad = Math.Atan2(dx, dz); // 0 = north, 90 = east

        var pos = byEntity.Pos;
        double latitudeRad = ResolveObserverLatitudeRadians(capi, pos.Z);
        double longitudeDeg = ResolveLongitudeDegrees(capi, pos.X);
        double siderealRad = ResolveLocalSiderealRadians(capi, pos.X);
        DirectionToEquatorial(dx, dy, dz, latitudeRad, siderealRad, out double ra, out double dec);

        var sb = new StringBuilder();
        sb.AppendLine("[AdAstra] Sextant reading");
        sb.AppendLine($"Observer: lat {FormatSignedDegrees(latitudeRad * GameMath.RAD2DEG)}, lon {FormatSignedDegrees(longitudeDeg)}, {ResolveHemisphere(latitudeRad)} hemisphere");
        sb.AppendLine($"Alt/Az: {FormatSignedDegrees(altitudeRad * GameMath.RAD2DEG)} / {NormalizeDegrees(azimuthRad * GameMath.RAD2DEG):0.00} deg");
        sb.AppendLine($"RA/Dec: {FormatHours(ra)} / {FormatSignedDegrees(dec)}");
        capi.World.Player.ShowChatNotification(sb.ToString());
    }

    /// <summary>
    /// Converts a sky direction (east, up, north components) to equatorial RA (hours) and Dec (degrees).
    /// </summary>
    private static void DirectionToEquatorial(
        double east, double up, double north,
        double latitudeRad, double localSiderealRad,
        out double rightAscensionHours, out double declinationDegrees)
    {
        double sinLat = Math.Sin(latitudeRad);
        double cosLat = Math.Cos(latitudeRad);
        // At latitude φ the pole direction is (0, sin φ, cos φ) in east, up, north terms, so this
        // dot product is the sine of the angle later returned as declination.
        double sinAlt = GameMath.Clamp(up * sinLat + north * cosLat, -1d, 1d);
        double altitude = Math.Asin(sinAlt);
        // Floored so the divisions below stay finite when the direction points at the pole.
        double cosAlt = Math.Max(1e-6d, Math.Cos(altitude));

        double sinAz = -east / cosAlt;
        double cosAz;
        // At the equator the general formula would divide by sinLat ≈ 0. The up component is used
        // instead, because there the pole lies along north.
        if (Math.Abs(sinLat) < 1e-6)
            cosAz = up / cosAlt;
        else
            cosAz = (sinAlt * cosLat - north) / (cosAlt * sinLat);

        double azimuth = Math.Atan2(sinAz, cosAz);
        // Wrapping to [0, 2π) before scaling keeps the result within 0–24 h; e.g. 3π/2 rad gives
        // 18 h.
        double hourAngle = NormalizeRadians(localSiderealRad - azimuth);
        rightAscensionHours = hourAngle / (2d * Math.PI) * 24d;
        declinationDegrees = altitude * GameMath.RAD2DEG;
    }

    // --- Observed-position chain ---

    private static double ResolveObserverLatitudeRadians(ICoreClientAPI capi, double worldZ) =>
        RelativeSkyCoordinates.ResolveRelativeLatitudeRadians(capi.World, worldZ);

    private static double ResolveLocalSiderealRadians(ICoreClientAPI capi, double worldX)
    {
        var calendar = capi.World.Calendar;
        double daysPerYear = calendar.DaysPerYear;
        // Fraction of the year since the configured equinox day, wrapped to [0, 1). E.g. day 30
        // with equinox day 0 and 120 days per year gives 0.25, which is 90 degrees.
        double yearProgress = (calendar.DayOfYearf - ConfigLoader.Config.EquinoxDayOfYear) / daysPerYear;
        double fractionalYear = yearProgress - Math.Floor(yearProgress);
        double longitudeDeg = ResolveLongitudeDegrees(capi, worldX);
        // Longitude shifts the local hour by one hour per 15 degrees; e.g. a longitude of 30 adds
        // 2 hours.
        double localHour = calendar.HourOfDay + longitudeDeg / 15d;
        // At local noon the hour term is zero, and each hour away from noon turns the angle by 15
        // degrees. The configured phase offset is added before the result is converted to radians.
        return (fractionalYear * 360d + (12d - localHour) * 15d + ConfigLoader.Config.SkyboxRotationPhaseOffsetDegrees) * GameMath.DEG2RAD;
    }

    private static double ResolveLongitudeDegrees(ICoreClientAPI capi, double worldX) =>
        RelativeSkyCoordinates.ResolveRelativeLongitudeDegrees(capi.World, worldX);

    // --- Pure helpers ---

    private static void Normalize(ref double x, ref double y, ref double z)
    {
        double len = Math.Sqrt(x * x + y * y + z * z);
        // A zero-length vector falls back to straight up instead of dividing by zero.
        if (len <= 1e-6)
        {
            x = 0d; y = 1d; z = 0d;
            return;
        }

        x /= len; y /= len; z /= len;
    }

    private static double NormalizeRadians(double radians)
    {
        double normalized = radians % (2d * Math.PI);
        return normalized < 0 ? normalized + 2d * Math.PI : normalized;
    }

    private static double NormalizeDegrees(double degrees)
    {
        double normalized = degrees % 360d;
        return normalized < 0 ? normalized + 360d : normalized;
    }

    /// <summary>
    /// The three-part format puts "+" on positives and "-" on negatives, and leaves zero unsigned.
    /// </summary>
    private static string FormatSignedDegrees(double degrees) => $"{degrees:+0.00;-0.00;0.00} deg";

    private static string ResolveHemisphere(double latitudeRad)
    {
        if (latitudeRad > 1e-6)
            return "north";
        if (latitudeRad < -1e-6)
            return "south";
        return "equatorial";
    }

    private static string FormatHours(double hours)
    {
        // E.g. 13.755 h gives 45.3 minutes and prints "13h 45m 18.0s".
        hours %= 24d;
        if (hours < 0d) hours += 24d;
        int h = (int)Math.Floor(hours);
        double minutesFull = (hours - h) * 60d;
        int m = (int)Math.Floor(minutesFull);
        double s = (minutesFull - m) * 60d;
        return $"{h:00}h {m:00}m {s:00.0}s";
    }
}
