using System.Collections.Concurrent;
using Vintagestory.API.MathTools;
using Vintagestory.ServerMods;
using Vintagestory.ServerMods.NoObf;
using Watersheds.WorldGen.Coordinates;
using Vintagestory.API.Common;
using Watersheds.WorldGen.GenMapsReplacement;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.WorldGen.Terrain;

/// <summary>
/// The column math of the terrain pass, free of per-instance state so that many threads can
/// generate columns at once: the per-chunk context (landform lerp map and region map corners),
/// distortion, upheaval and ocean terms, the displaced landform thresholds, the stream influence
/// and the final column height.
/// </summary>
public static class TerrainGenerationLib
{
    public readonly struct VectorXZ
    {
        public readonly double X;
        public readonly double Z;

        public VectorXZ(double x, double z) { X = x; Z = z; }

        public double Length => Math.Sqrt(X * X + Z * Z);

        public static VectorXZ operator *(VectorXZ v, double f) => new(v.X * f, v.Z * f);
    }

    public readonly struct TerrainOctavesSample
    {
        public readonly double[] lerpedAmplitudes;
        public readonly double[] lerpedThresholds;

        public TerrainOctavesSample(double[] lerpedAmplitudes, double[] lerpedThresholds)
        {
            this.lerpedAmplitudes = lerpedAmplitudes;
            this.lerpedThresholds = lerpedThresholds;
        }
    }

    /// <summary>What every column of one chunk shares.</summary>
    public class TerrainGenerationContext
    {
        public SmallChunkMapCoordinate CurrentChunkCoordinate;
        public MapCoordinate RegionCoordinate;
        public MapCoordinate ChunkInRegionCoordinate;
        /// <summary>Landform map cells per block column.</summary>
        public float ChunkPixelSize;
        /// <summary>Fraction of a chunk per block column (1/32).</summary>
        public float ChunkBlockDelta;
        /// <summary>Where the chunk starts in the region's landform lerp map, in map cells over ChunkBlockDelta.</summary>
        public Mapping.MapCoordinateFloat RegionMapChunkStartCoordinate;
        public LerpedWeightedIndex2DMap LandLerpMap = null!;
        public TerrainOctaves TerrainOctaves;
        public Mapping.RegionMapCorners ClimateMapCorners;
        public Mapping.RegionMapCorners UpheavalMapCorners;
        public Mapping.RegionMapCorners OceanMapCorners;
        public Mapping.RegionMapCorners CoastalMapCorners;
    }

    private static readonly ConcurrentDictionary<(int, int), TerrainGenerationContext> contextCache = new();

    public static void DisposeContextCache() => contextCache.Clear();

    public static double[] ScaleAdjustedFreqs(double[] freqs, float noiseScale)
    {
        double[] result = new double[freqs.Length];
        for (int i = 0; i < freqs.Length; i++) result[i] = freqs[i] / noiseScale;
        return result;
    }

    public static (int worldX, int worldZ) CalculateWorldCoordinates(SmallChunkMapCoordinate chunk, MapCoordinate blockInChunk)
        => (chunk.X * 32 + blockInChunk.X, chunk.Z * 32 + blockInChunk.Z);

    /// <summary>
    /// Builds (or takes from the cache) the context of one chunk: its region's landform lerp map
    /// and the climate, upheaval, ocean and coastal values at the chunk's corners.
    /// </summary>
    public static TerrainGenerationContext CreateTerrainGenerationContext(
        SmallChunkMapCoordinate chunkCoordinate,
        int regionChunkSize,
        int regionSize,
        ConcurrentDictionary<int, LerpedWeightedIndex2DMap> landformMapByRegion,
        int regionMapSize,
        LandformsWorldProperty landforms,
        int numberOfOctaves,
        int chunkSize,
        bool worldMapCoordinatesOverride)
    {
        if (contextCache.TryGetValue((chunkCoordinate.X, chunkCoordinate.Z), out var cached)) return cached;

        var mod = WatershedsMod.Instance;
        int regionX = chunkCoordinate.X / regionChunkSize;
        int regionZ = chunkCoordinate.Z / regionChunkSize;
        var regionCoord = new MapCoordinate(regionX, regionZ);
        var chunkInRegion = new MapCoordinate(chunkCoordinate.X % regionChunkSize, chunkCoordinate.Z % regionChunkSize);

        IntDataMap2D landformMap = Mapping.ThreadSafeRegionCache.GetRegionMap(regionCoord, regionSize, 0, TerraGenConfig.landformMapScale, mod?.LandformsGenerator, "landforms");
        if (landformMap.Data.Length == 0) landformMap = new IntDataMap2D { Data = new int[4], Size = 2 };
        var lerpMap = landformMapByRegion.GetOrAdd(regionZ * regionMapSize + regionX,
            _ => new LerpedWeightedIndex2DMap(landformMap.Data, landformMap.Size, landformMap.TopLeftPadding, landformMap.BottomRightPadding));

        float chunkPixelSize = (float)Math.Max(1, landformMap.InnerSize) / regionChunkSize;
        var context = new TerrainGenerationContext
        {
            CurrentChunkCoordinate = chunkCoordinate,
            RegionCoordinate = regionCoord,
            ChunkInRegionCoordinate = chunkInRegion,
            ChunkPixelSize = chunkPixelSize,
            ChunkBlockDelta = 1f / chunkSize,
            RegionMapChunkStartCoordinate = new Mapping.MapCoordinateFloat(chunkInRegion.X * chunkPixelSize, chunkInRegion.Z * chunkPixelSize),
            LandLerpMap = lerpMap,
            ClimateMapCorners = Corners(regionCoord, regionSize, 2, TerraGenConfig.climateMapScale, mod?.ClimateZoneGenerator, "climate", regionChunkSize, chunkInRegion),
            UpheavalMapCorners = Corners(regionCoord, regionSize, 0, TerraGenConfig.geoUpheavelMapScale, mod?.TerrainUpheavalGenerator, "upheaval", regionChunkSize, chunkInRegion),
            OceanMapCorners = Corners(regionCoord, regionSize, 0, TerraGenConfig.oceanMapScale, mod?.OceanDepthGenerator, "ocean", regionChunkSize, chunkInRegion),
            CoastalMapCorners = Corners(regionCoord, regionSize, 0, TerraGenConfig.oceanMapScale, mod?.CoastalGenerator, "coastal", regionChunkSize, chunkInRegion),
        };
        context.TerrainOctaves = new TerrainOctaves(lerpMap, chunkPixelSize, context.RegionMapChunkStartCoordinate, numberOfOctaves, landforms);
        contextCache[(chunkCoordinate.X, chunkCoordinate.Z)] = context;
        return context;
    }

    private static Mapping.RegionMapCorners Corners(MapCoordinate regionCoord, int regionSize, int blur, int scale, MapLayerBase generator, string name, int chunksInRegion, MapCoordinate chunkInRegion)
        => new(Mapping.ThreadSafeRegionCache.GetRegionMap(regionCoord, regionSize, blur, scale, generator, name), chunksInRegion, chunkInRegion);

    private static float LerpCorners(Mapping.RegionMapCorners corners, MapCoordinate blockInChunk, int chunkSize)
        => GameMath.BiLerp(corners.UpLeft, corners.UpRight, corners.BotLeft, corners.BotRight, (float)blockInChunk.X / chunkSize, (float)blockInChunk.Z / chunkSize);

    public static VectorXZ NewDistortionNoise(WorldMapCoordinate worldCoordinate, SimplexNoise distort2dx, SimplexNoise distort2dz)
        => new(distort2dx.Noise(worldCoordinate.X, worldCoordinate.Z), distort2dz.Noise(worldCoordinate.X, worldCoordinate.Z));

    /// <summary>Keeps the part of a distortion vector beyond the threshold length, in the same direction, scaled down by maxLength.</summary>
    public static VectorXZ ApplyIsotropicDistortionThreshold(VectorXZ distortion, double threshold, double maxLength)
    {
        double length = distortion.Length;
        if (length <= threshold || length == 0) return new VectorXZ(0, 0);
        double kept = Math.Min(length - threshold, maxLength);
        return distortion * (kept / length);
    }

    /// <summary>Upheaval map value (0-255) at the column, wobbled by the noise and the distortion, as blocks of lift.</summary>
    public static float CalcUpheavalDistortion(Mapping.RegionMapCorners upheavalMapCorners, MapCoordinate blockInChunk, WorldMapCoordinate worldCoordinate, VectorXZ distortion, NormalizedSimplexNoise geoUpheavalNoise, int chunkSize)
    {
        float upheaval = LerpCorners(upheavalMapCorners, blockInChunk, chunkSize) / 255f;
        double noise = geoUpheavalNoise.Noise(worldCoordinate.X + distortion.X, worldCoordinate.Z + distortion.Z);
        return (float)(upheaval * noise * 40);
    }

    /// <summary>Ocean map value (0-255) at the column as blocks the land is lowered by (a positive displacement, as the salt-water test reads it).</summary>
    public static float CalcOceanDistortion(Mapping.RegionMapCorners oceanMapCorners, MapCoordinate blockInChunk, int chunkSize, int mapSizeY)
    {
        float ocean = LerpCorners(oceanMapCorners, blockInChunk, chunkSize) / 255f;
        return ocean * mapSizeY * 0.1f;
    }

    public static float GetCoastalOpacity(Mapping.RegionMapCorners coastalMapCorners, MapCoordinate blockInChunk, int chunkSize)
        => LerpCorners(coastalMapCorners, blockInChunk, chunkSize) / 255f;

    /// <summary>Coastal land is lowered towards the sea: opacity 1 lowers it by 10 blocks.</summary>
    public static float CalcCoastalTerrainDistortion(float coastalOpacity) => -10f * Math.Clamp(coastalOpacity, 0f, 1f);

    /// <summary>Above the taper threshold the geological upheaval fades out linearly up to the map top.</summary>
    public static double CalcGeoUpheavalTaper(int y, float systemUpheaval, int taperThreshold, double geoUpheavalAmplitude, int mapSizeY)
    {
        if (y <= taperThreshold || systemUpheaval <= 0) return 0;
        double over = (double)(y - taperThreshold) / Math.Max(1, mapSizeY - taperThreshold);
        return over * systemUpheaval / geoUpheavalAmplitude;
    }

    /// <summary>Splits a displaced height into the index below it and the fraction towards the next, clamped to [0, maxY].</summary>
    public static void StartSampleDisplacedYThreshold(float displacedY, int maxY, out int lowerY, out float lowerYFraction)
    {
        float clamped = Math.Clamp(displacedY, 0, maxY);
        lowerY = (int)clamped;
        lowerYFraction = clamped - lowerY;
    }

    public static float ContinueSampleDisplacedYThreshold(int lowerY, float lowerYFraction, float[] thresholds)
    {
        if (thresholds.Length == 0) return 0;
        int y0 = Math.Min(lowerY, thresholds.Length - 1);
        int y1 = Math.Min(lowerY + 1, thresholds.Length - 1);
        return thresholds[y0] + (thresholds[y1] - thresholds[y0]) * lowerYFraction;
    }

    /// <summary>A stream lowers the threshold's solidity: full influence halves it towards open air.</summary>
    public static double ApplyStreamThresholdReduction(double threshold, float streamInfluence)
        => threshold + (1 - threshold) * 0.5 * Math.Clamp(streamInfluence, 0f, 1f);

    /// <summary>Positive when the column is solid at the height: the noise lies above the curved threshold.</summary>
    public static double FindNoiseSignAtHeight(WatershedsNormalizedSimplexFractalNoise.ColumnNoise columnNoise, int y, double threshold, float streamInfluence, float canyonNoiseReduction)
    {
        double curvedThreshold = -WatershedsNormalizedSimplexFractalNoise.NoiseValueCurveInverse(Math.Clamp(threshold, -0.999, 0.999));
        return columnNoise.NoiseSign(y, curvedThreshold, streamInfluence, canyonNoiseReduction);
    }

    /// <summary>
    /// The noise terms of one column: the octave sample, the distortion vector, the total lift
    /// (upheaval, ocean, stream and erosion displacements), the ocean part of it, the column noise
    /// and the upheaval part.
    /// </summary>
    public static (TerrainOctavesSample octaves, VectorXZ distortion, float systemUpheaval, float oceanDistortionStrength, WatershedsNormalizedSimplexFractalNoise.ColumnNoise columnNoise, float upheavalStrength)
        GenerateTerrainNoiseDataForColumn(MapCoordinate blockInChunk, WorldMapCoordinate worldCoordinate, TerrainGenerationContext context, WatershedsGenTerra genTerra, float streamInfluence, float heightDisplacementFromStream, float heightDisplacementFromErosion)
    {
        var octaves = genTerra.SampleTerrainOctavesForColumn(blockInChunk, context.TerrainOctaves);
        var (distortion, distortionStrength, oceanStrength) = genTerra.CreateDistortionEffectsForColumn(worldCoordinate, blockInChunk, context.UpheavalMapCorners, context.OceanMapCorners, streamInfluence);
        float upheavalStrength = distortionStrength - oceanStrength;
        float systemUpheaval = distortionStrength + heightDisplacementFromStream + heightDisplacementFromErosion;
        var columnNoise = genTerra.CreateColumnNoise(octaves, worldCoordinate, distortion);
        return (octaves, distortion, systemUpheaval, oceanStrength, columnNoise, upheavalStrength);
    }

    /// <summary>The height of the topmost solid block of a column (0 when none is solid).</summary>
    public static int CalculateColumnHeight(
        MapCoordinate blockInChunk,
        TerrainGenerationContext context,
        LandformsWorldProperty landforms,
        WatershedsNormalizedSimplexFractalNoise.ColumnNoise columnNoise,
        float distortY,
        int mapSizeY,
        float seaLevelAdj = 0f,
        float distortionConstantAdjAdditional = 0f,
        float riverLerp = 1f,
        float[] riverTerrainYThresholds = null,
        float upheavalStrength = 0f)
    {
        float mapX = context.RegionMapChunkStartCoordinate.X + blockInChunk.X * context.ChunkPixelSize * context.ChunkBlockDelta;
        float mapZ = context.RegionMapChunkStartCoordinate.Z + blockInChunk.Z * context.ChunkPixelSize * context.ChunkBlockDelta;
        WeightedIndex[] indices = context.LandLerpMap[mapX, mapZ];
        bool blendRiver = riverLerp < 1f && riverTerrainYThresholds != null;

        for (int y = mapSizeY - 2; y >= 1; y--)
        {
            StartSampleDisplacedYThreshold(y + distortY, mapSizeY - 2, out int lowerY, out float fraction);
            double threshold = 0;
            for (int i = 0; i < indices.Length; i++)
            {
                if (indices[i].Weight == 0f || indices[i].Index >= landforms.LandFormsByIndex.Length) continue;
                threshold += ContinueSampleDisplacedYThreshold(lowerY, fraction, landforms.LandFormsByIndex[indices[i].Index].TerrainYThresholds) * indices[i].Weight;
            }
            if (blendRiver)
            {
                StartSampleDisplacedYThreshold(y + distortY - upheavalStrength, mapSizeY - 2, out int vLower, out float vFraction);
                threshold = GameMath.Lerp(ContinueSampleDisplacedYThreshold(vLower, vFraction, riverTerrainYThresholds), threshold, riverLerp);
            }
            threshold = ApplyStreamThresholdReduction(threshold, seaLevelAdj);
            if (FindNoiseSignAtHeight(columnNoise, y, threshold, seaLevelAdj, distortionConstantAdjAdditional) > 0) return y;
        }
        return 0;
    }

    /// <summary>Rainfall (0-1) from the climate map's rain channel at the column, or -1 when the region has no climate.</summary>
    public static float CalculateRainfallFromClimate(MapCoordinate blockInChunk, TerrainGenerationContext context, int chunkSize, int height, WorldMapCoordinate worldCoordinate, SimplexNoise distort2dx, SimplexNoise distort2dz)
    {
        var c = context.ClimateMapCorners;
        if (c.UpLeft == 0 && c.UpRight == 0 && c.BotLeft == 0 && c.BotRight == 0) return -1f;
        int climate = GameMath.BiLerpRgbColor((float)blockInChunk.X / chunkSize, (float)blockInChunk.Z / chunkSize, c.UpLeft, c.UpRight, c.BotLeft, c.BotRight);
        return ((climate >> 8) & 0xff) / 255f;
    }

    /// <summary>Wet land near the sea is lifted less: below sea level, dry columns sink by up to 3 blocks.</summary>
    public static int ApplySeaLevelRiseAdjustment(int height, float rainfall, int seaLevel, float streamInfluence = 0f)
    {
        if (height >= seaLevel || height <= 0) return height;
        int sink = (int)Math.Round((1f - Math.Clamp(rainfall, 0f, 1f)) * 3f * (1f - streamInfluence));
        return Math.Max(1, height - sink);
    }

    /// <summary>A plain rainfall for a chunk without climate: a smooth function of its position within its region.</summary>
    public static float GenerateChunkRainfall(BlockPos chunkCenter, int regionSize)
    {
        double rx = (double)(chunkCenter.X % regionSize) / regionSize, rz = (double)(chunkCenter.Z % regionSize) / regionSize;
        return (float)(0.5 + 0.25 * Math.Sin(rx * Math.PI * 2) * Math.Cos(rz * Math.PI * 2));
    }

    /// <summary>The share of erodable landforms among the landform weights.</summary>
    public static float SumErodableLandformWeights(WeightedIndex[] indices)
    {
        float sum = 0;
        foreach (var wi in indices)
        {
            var lf = WatershedsNoiseLandforms.Landforms?.LandFormsByIndex;
            if (lf != null && wi.Index < lf.Length && WatershedsConfigAccessErodable(lf[wi.Index].Code?.Path)) sum += wi.Weight;
        }
        return Math.Clamp(sum, 0f, 1f);
    }

    private static bool WatershedsConfigAccessErodable(string code)
        => code != null && Config.WatershedsConfigAccess.InstanceOrNull?.ErodableLandforms?.ErodableLandforms?.Contains(code) == true;

    public static float SumErodableLandformWeightsAt(LerpedWeightedIndex2DMap map, float mapX, float mapZ)
        => SumErodableLandformWeights(map[mapX, mapZ]);

    /// <summary>Salt water over oceans, lake ice on the topmost water block where the climate is freezing, else the water given.</summary>
    public static int DetermineWaterBlockType(int waterId, int waterY, SmallChunkMapCoordinate chunkCoordinate, MapCoordinate blockInChunk, Mapping.RegionMapCorners climateMapCorners, SimplexNoise distort2dx, int chunkSize, int saltWaterBlockId, int lakeIceBlockId)
    {
        if (waterId == saltWaterBlockId) return waterId;
        int climate = GameMath.BiLerpRgbColor((float)blockInChunk.X / chunkSize, (float)blockInChunk.Z / chunkSize, climateMapCorners.UpLeft, climateMapCorners.UpRight, climateMapCorners.BotLeft, climateMapCorners.BotRight);
        int unscaledTemp = (climate >> 16) & 0xff;
        float temp = Climate.GetScaledAdjustedTemperatureFloat(unscaledTemp, waterY - WatershedsMod.SeaLevel);
        double wobble = distort2dx.Noise(chunkCoordinate.X * chunkSize + blockInChunk.X, chunkCoordinate.Z * chunkSize + blockInChunk.Z) / 20.0;
        return temp + wobble < -5 ? lakeIceBlockId : waterId;
    }

    /// <summary>
    /// How strongly streams carve the column: the strongest stream map sample of the streams that
    /// influence this chunk gives the influence, its height displacement, its bed, bank and valley
    /// alphas, the distance from its centre line, and the noise damping inside its valley.
    /// </summary>
    public static (float streamInfluence, float heightDisplacement, float bedAlpha, float bankAlpha, float valleyAlpha, float distanceFromCentre, float canyonNoiseReduction)
        CalculateStreamInfluenceForCoordinate(WorldMapCoordinate worldCoordinate, bool isChunkInfluencedByAStream, SmallWatershedChunk smallChunk, WatershedGeneration watershedGeneration, LargeWatershedChunk largeChunk, SimplexNoise[] streamRoughnessOctaves, int numberOfOctaves)
    {
        var best = (0f, 0f, 0f, 0f, 0f, 0f, 0f);
        if (!isChunkInfluencedByAStream || watershedGeneration == null) return best;

        void Consider(StreamSystems.StreamMapping.StreamMapSample sample)
        {
            if (sample == null || sample.streamInfluenceOnTerrain <= best.Item1) return;
            best = (sample.streamInfluenceOnTerrain, sample.totalHeightDisplacement, sample.bedAlpha, sample.bankAlpha, sample.valleyAlpha, sample.blockDistanceFromCentreStreamLine, sample.valleyAlpha);
        }

        if (smallChunk?.StreamsInfluencingThisChunk.Value != null)
        {
            foreach (var drain in smallChunk.StreamsInfluencingThisChunk.Value)
            {
                var map = watershedGeneration.chunkStorage.GetCachedStreamMapAsync(new(drain.X, drain.Z)).Result;
                var pixel = map?.coordinateTransformer.WorldToPixelCoordinate(worldCoordinate);
                if (pixel.HasValue) Consider(map.SampleAtPoint(pixel.Value));
            }
        }
        if (largeChunk?.LargeStreamsInfluencingThisChunk.Value != null)
        {
            foreach (var drain in largeChunk.LargeStreamsInfluencingThisChunk.Value)
            {
                var map = watershedGeneration.chunkStorage.GetCachedLargeStreamMapAsync(new(drain.X, drain.Z)).Result;
                var pixel = map?.coordinateTransformer.WorldToPixelCoordinate(worldCoordinate);
                if (pixel.HasValue) Consider(map.SampleAtPoint(pixel.Value));
            }
        }
        return best;
    }
}
