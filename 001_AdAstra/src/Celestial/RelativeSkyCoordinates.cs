/*
 * Converts world block coordinates into sky-relative latitude and longitude. Latitude uses the
 * calendar's latitude callback when present; otherwise half the map's Z size is treated as the
 * pole-to-equator distance and Z is folded into a repeating wave. Longitude measures X from the
 * map's centre. A null world or zero map size yields 0.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AdAstra.Celestial;

public static class RelativeSkyCoordinates
{
    public static double ResolveRelativeLatitudeRadians(IWorldAccessor world, double worldZ)
    {
        if (world?.Calendar?.OnGetLatitude != null)
        {
            // The callback value is clamped to [-1, 1], so the result stays within ±π/2.
            return GameMath.Clamp(
                      (float)world.Calendar.OnGetLatitude(worldZ),
                      -1f,
                      1f) *
                  Math.PI * 0.5;
        }

        var polarEquatorDistance = ResolvePolarEquatorDistance(world);
        if (polarEquatorDistance <= 0.0)
        {
            return 0.0;
        }

        // Example: worldZ at 1.5 distances folds to 0.5, giving π/4.
        return WrapRepeatingLatitude(worldZ / polarEquatorDistance) * Math.PI * 0.5;
    }

    public static double ResolveRelativeLongitudeDegrees(IWorldAccessor world, double worldX)
    {
        if (world == null)
        {
            return 0.0;
        }

        var polarEquatorDistance = ResolvePolarEquatorDistance(world);
        if (polarEquatorDistance <= 0.0)
        {
            return 0.0;
        }

        var originX = (world.BlockAccessor?.MapSizeX ?? 0) * 0.5;
        // Four pole-to-equator distances make one full 360-degree turn.
        var horizontalSpan = polarEquatorDistance * 4.0;
        // Example: distance 1000 and an X offset of 500 give 45 degrees.
        return WrapDegrees(ShortestWrappedDelta(worldX, originX, horizontalSpan) / polarEquatorDistance * 90.0);
    }

    public static double ResolvePolarEquatorDistance(IWorldAccessor world)
    {
        if (world == null)
        {
            return 0.0;
        }

        var polarCircumference = world.BlockAccessor?.MapSizeZ ?? 0;
        return polarCircumference > 0 ? polarCircumference * 0.5 : 0.0;
    }

    private static double PositiveModulo(double value, double modulus)
    {
        var wrapped = value % modulus;
        // C# % keeps the dividend's sign, so negative remainders are shifted into [0, modulus).
        return wrapped < 0.0 ? wrapped + modulus : wrapped;
    }

    private static double ShortestWrappedDelta(double value, double origin, double period)
    {
        if (period <= 0.0)
        {
            return value - origin;
        }

        var delta = PositiveModulo(value - origin, period);
        // Keeps the delta within (-period/2, period/2].
        if (delta > period * 0.5)
        {
            delta -= period;
        }

        return delta;
    }

    private static double WrapRepeatingLatitude(double latitudeHalfTurns)
    {
        var mod = PositiveModulo(latitudeHalfTurns, 4.0);
        // Triangle wave: 0→0, 1→1, 2→0, 3→-1, then repeats every 4.
        return mod switch
        {
            < 1.0 => mod,
            < 3.0 => 2.0 - mod,
            _ => mod - 4.0
        };
    }

    private static double WrapDegrees(double degrees)
    {
        var wrapped = degrees % 360.0;
        // Maps the result into (-180, 180].
        if (wrapped <= -180.0)
        {
            return wrapped + 360.0;
        }

        if (wrapped > 180.0)
        {
            return wrapped - 360.0;
        }

        return wrapped;
    }
}
