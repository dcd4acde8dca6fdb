using System.Collections.Concurrent;
using Vintagestory.API.MathTools;
using Vintagestory.ServerMods;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages;

namespace Watersheds.WorldGen;

/// <summary>
/// Conversions between world, chunk and region positions, and between slope vectors and angles.
/// Angles are in degrees counter-clockwise from west: west 0, north 90, east 180, south 270
/// (north is -Z, east is +X). A cardinal vector holds X in X and Z in Y.
/// </summary>
public static class Mapping
{
    public const int ChunkSize = 32;

    /// <summary>The small chunk that holds a block column.</summary>
    public static SmallChunkMapCoordinate WorldToMapChunkCoordinate(this int blockX, int blockZ) => new(blockX >> 5, blockZ >> 5);

    public static int ChunkIndex2d(int x, int z) => z * ChunkSize + x;

    public static int ChunkIndex3d(int x, int y, int z) => (y * ChunkSize + z) * ChunkSize + x;

    public static double NormalizeDegrees(double angle)
    {
        angle %= 360;
        return angle < 0 ? angle + 360 : angle;
    }

    /// <summary>The downhill direction of a slope as a vector whose length is the slope's magnitude.</summary>
    public static Vec2d SlopeToCardinalVector(Slope slope)
    {
        double radians = slope.DegreesAngle * Math.PI / 180.0;
        return new Vec2d(-Math.Cos(radians) * slope.Magnitude, -Math.Sin(radians) * slope.Magnitude);
    }

    public static PolarVector CardinalVectorToDegreesPolarVector(Vec2d vector)
    {
        double length = Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y);
        double angle = length == 0 ? 0 : NormalizeDegrees(Math.Atan2(-vector.Y, -vector.X) * 180.0 / Math.PI);
        return new PolarVector(length, angle);
    }

    private static readonly string[] OrdinalNames = { "W", "NW", "N", "NE", "E", "SE", "S", "SW" };

    public static string DegreeAngleToOrdinalDirection(double degreesAngle)
        => OrdinalNames[(int)Math.Round(NormalizeDegrees(degreesAngle) / 45.0) % 8];

    /// <summary>The shorter way round the circle between two angles, 0 to 180.</summary>
    public static double GetDifferenceBetweenDegreeAngles(double a, double b)
    {
        double diff = Math.Abs(NormalizeDegrees(a) - NormalizeDegrees(b));
        return diff > 180 ? 360 - diff : diff;
    }

    /// <summary>Turns an angle towards a target angle by at most weight times maxAdjustment degrees, never past it.</summary>
    public static double AdjustAngle(double angle, double targetAngle, double weight, double maxAdjustment)
    {
        double signed = NormalizeDegrees(targetAngle - angle);
        if (signed > 180) signed -= 360;
        double limit = Math.Abs(weight * maxAdjustment);
        return NormalizeDegrees(angle + Math.Clamp(signed, -limit, limit));
    }

    /// <summary>A position on a map in fractional cells.</summary>
    public readonly struct MapCoordinateFloat
    {
        public float X { get; }
        public float Z { get; }

        public MapCoordinateFloat(float x, float z) { X = x; Z = z; }
    }

    /// <summary>Per-thread scratch arrays of the terrain generator.</summary>
    public class ThreadLocalTempData
    {
        public double[] LerpedAmplitudes = null!;
        public double[] LerpedThresholds = null!;
    }

    /// <summary>The four values of a region map at the corners of one chunk, for bilinear lerp across it.</summary>
    public readonly struct RegionMapCorners
    {
        public int UpLeft { get; }
        public int UpRight { get; }
        public int BotLeft { get; }
        public int BotRight { get; }

        public RegionMapCorners(IntDataMap2D map, int chunksInRegion, MapCoordinate chunkWithinRegion)
        {
            if (map == null || map.Data.Length == 0)
            {
                UpLeft = UpRight = BotLeft = BotRight = 0;
                return;
            }
            float fac = (float)map.InnerSize / chunksInRegion;
            int x0 = (int)(chunkWithinRegion.X * fac), z0 = (int)(chunkWithinRegion.Z * fac);
            int x1 = (int)(chunkWithinRegion.X * fac + fac), z1 = (int)(chunkWithinRegion.Z * fac + fac);
            UpLeft = map.GetUnpaddedInt(x0, z0);
            UpRight = map.GetUnpaddedInt(x1, z0);
            BotLeft = map.GetUnpaddedInt(x0, z1);
            BotRight = map.GetUnpaddedInt(x1, z1);
        }
    }

    /// <summary>
    /// Region maps (climate, ocean, coastal, landform ...) generated once per region and kept for all
    /// threads. Each byte channel of a map is box-blurred by the blur radius.
    /// </summary>
    public static class ThreadSafeRegionCache
    {
        private static readonly ConcurrentDictionary<(string, int, int, int, int, int), Lazy<IntDataMap2D>> cache = new();

        public static IntDataMap2D GetRegionMap(MapCoordinate regionCoord, int regionSize, int blurRadius, int scale, MapLayerBase generator, string name)
        {
            if (generator == null) return new IntDataMap2D();
            var key = (name, regionCoord.X, regionCoord.Z, regionSize, blurRadius, scale);
            return cache.GetOrAdd(key, _ => new Lazy<IntDataMap2D>(() => Generate(regionCoord, regionSize, blurRadius, scale, generator))).Value;
        }

        private static IntDataMap2D Generate(MapCoordinate regionCoord, int regionSize, int blurRadius, int scale, MapLayerBase generator)
        {
            int noiseSize = Math.Max(1, regionSize / scale);
            int pad = 1 + Math.Max(0, blurRadius);
            int size = noiseSize + 2 * pad;
            int[] data;
            lock (generator)
            {
                data = generator.GenLayer(regionCoord.X * noiseSize - pad, regionCoord.Z * noiseSize - pad, size, size);
            }
            if (blurRadius > 0) data = BoxBlurChannels(data, size, blurRadius);
            return new IntDataMap2D { Data = data, Size = size, TopLeftPadding = pad, BottomRightPadding = pad };
        }

        private static int[] BoxBlurChannels(int[] data, int size, int radius)
        {
            int[] result = new int[data.Length];
            for (int z = 0; z < size; z++)
            {
                for (int x = 0; x < size; x++)
                {
                    int r = 0, g = 0, b = 0, n = 0;
                    for (int dz = -radius; dz <= radius; dz++)
                    {
                        int zz = Math.Clamp(z + dz, 0, size - 1);
                        for (int dx = -radius; dx <= radius; dx++)
                        {
                            int v = data[zz * size + Math.Clamp(x + dx, 0, size - 1)];
                            r += (v >> 16) & 0xff; g += (v >> 8) & 0xff; b += v & 0xff; n++;
                        }
                    }
                    result[z * size + x] = (data[z * size + x] & unchecked((int)0xff000000)) | (r / n << 16) | (g / n << 8) | (b / n);
                }
            }
            return result;
        }

        public static void ClearMasterCache() => cache.Clear();

        public static void Dispose() => cache.Clear();
    }
}

public readonly struct PolarVector
{
    public double Length { get; }
    public double Angle { get; }

    public PolarVector(double length, double angle) { Length = length; Angle = angle; }
}
