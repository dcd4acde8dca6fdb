/*
 * Computes terrain column heights at any world X/Z position by running the terrain generator's
 * per-column height pipeline outside chunk generation, and can reshape sampled heights with an
 * erosion pass. Every height path runs the same steps in the same order: build a
 * TerrainGenerationContext for the containing small chunk, sample octaves and distortion, add
 * coastal distortion, pull the distortion toward its ocean-and-coast part where river influence
 * applies, compute the column height, then apply the sea-level rise adjustment when rainfall is
 * non-negative. Single-point sampling builds a fresh context per call. The batch, chunk-sample and
 * erosion methods group positions by small chunk so each context is built once per chunk. The
 * erosion methods pass this sampler and a per-call slope cache to MultiResolutionSlopeCalculator.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Watersheds.Config;
using Watersheds.Patches;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Terrain.Erosion;
using Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages.Small;

namespace Watersheds.WorldGen.Terrain;

/// <summary>
/// Sampler for calculating terrain height at any world coordinate.
/// </summary>
public class GenTerraSampler
{
    /// <summary>
    /// Server API handle; the chunk sampler reads the world seed through it to place sample points,
    /// and the erosion methods read it to seed slope calculation.
    /// </summary>
    private readonly ICoreServerAPI api;
    /// <summary>
    /// Generator whose landform maps, octave settings, region sizes and per-column helpers every
    /// height calculation here reads. None of them are kept or copied locally, so results follow
    /// the generator's current state.
    /// </summary>
    private readonly WatershedsGenTerra genTerra;

    /// <summary>
    /// Both dependencies are stored as given; nothing is computed until a sampling method is
    /// called.
    /// </summary>
    public GenTerraSampler(ICoreServerAPI api, WatershedsGenTerra genTerra)
    {
        this.api = api;
        this.genTerra = genTerra;
    }

    /// <summary>
    /// Calculates the terrain height at a specific world coordinate.
    /// </summary>
    public int SampleTerrainHeight(int worldX, int worldZ)
    {
        // Builds a new context for this single point on every call, which is the cost the batch
        // methods avoid by sharing one context across all points in a chunk.
        WorldMapCoordinate worldMapCoord = new WorldMapCoordinate(worldX, worldZ);
        SmallChunkMapCoordinate chunkCoord = worldMapCoord.ToSmallChunkCoordinate();

        // Turns the world position into an offset inside its small chunk. For instance, with a
        // chunk size of 32, world X 70 in chunk X 2 gives local X 70 - 64 = 6. The noise and
        // corner lookups below take this local coordinate, while the coastal override, river
        // lookup and column noise take world coordinates.
        int localX = worldX - (chunkCoord.X * WatershedsConstants.ChunkSize);
        int localZ = worldZ - (chunkCoord.Z * WatershedsConstants.ChunkSize);

        MapCoordinate mapCoord = new MapCoordinate(localX, localZ);

        TerrainGenerationLib.TerrainGenerationContext genctx = TerrainGenerationLib.CreateTerrainGenerationContext(
            chunkCoord,
            genTerra.RegionChunkSize,
            genTerra.RegionSize,
            genTerra.LandformMapByRegion,
            genTerra.RegionMapSize,
            genTerra.landforms,
            genTerra.NumberOfOctaves,
            WatershedsConstants.ChunkSize,
            worldMapCoordinatesOverride: true
        );

        // Octave sampling and distortion both read values the context has just prepared for this
        // chunk, so the context has to be built first.
        TerrainGenerationLib.TerrainOctavesSample terrainOctavesSample = genTerra.SampleTerrainOctavesForColumn(
            mapCoord,
            genctx.TerrainOctaves);

        (TerrainGenerationLib.VectorXZ distort, float distortY, float oceanicity) =
            genTerra.CreateDistortionEffectsForColumn(
                worldMapCoord,
                mapCoord,
                genctx.UpheavalMapCorners,
                genctx.OceanMapCorners);

        // Coastal distortion is added into distortY, and its value is also kept on its own. The
        // river blend below takes it back out of the part it scales down, and
        // CalculateColumnHeight receives it as a separate argument.
        float coastalOpacity = TerrainGenerationLib.GetCoastalOpacity(genctx.CoastalMapCorners, mapCoord, WatershedsConstants.ChunkSize);
        coastalOpacity = StoryStructureCoastalOverride.GetOverriddenCoastalOpacity(worldX, worldZ, coastalOpacity);
        float coastalTerrainDistortion = TerrainGenerationLib.CalcCoastalTerrainDistortion(coastalOpacity);
        distortY += coastalTerrainDistortion;

        // Without the Rivers integration loaded, a None influence is used instead of querying
        // river data.
        RiverTerrainInfluence influence = WatershedsMod.IsRiversLoaded
            ? RiversCompatibility.GetRiverTerrainInfluenceAtWorldPosition(worldX, worldZ)
            : RiverTerrainInfluence.None;

        // With RiverLerp below 1, distortY is blended toward oceanicity plus coastal distortion.
        // At RiverLerp 0 it becomes exactly that sum. Example: distortY 10, oceanicity 2, coastal
        // 3, RiverLerp 0.5 gives an excess of 5, halved to 2.5, so distortY ends at 7.5. At
        // RiverLerp 1 or above the value is left as is.
        if (influence.RiverLerp < 1f)
        {
            float oceanDistortY = distortY - oceanicity - coastalTerrainDistortion;
            distortY -= oceanDistortY * (1f - influence.RiverLerp);
        }

        // Column noise is built after the distortion has been worked out, because its horizontal
        // distort vector is one of the inputs.
        WatershedsNormalizedSimplexFractalNoise.ColumnNoise columnNoise =
            genTerra.CreateColumnNoise(terrainOctavesSample, worldMapCoord, distort);

        // The river lerp and thresholds are passed here again, so rivers affect the height both
        // through distortY and inside the height calculation itself.
        int mapY = TerrainGenerationLib.CalculateColumnHeight(
            mapCoord,
            genctx,
            genTerra.landforms,
            columnNoise,
            distortY,
            genTerra.MapSizeY,
            seaLevelAdj: 0f,
            distortionConstantAdjAdditional: 0f,
            riverLerp: influence.RiverLerp,
            RiversCompatibility.RiverTerrainYThresholds,
            coastalTerrainDistortion);

        int seaLevel = WatershedsMod.SeaLevel;
        // Rainfall is computed from the height just produced, so this step must follow
        // CalculateColumnHeight. The sea-level rise adjustment is applied only when rainfall is
        // zero or above; a negative rainfall leaves the height unchanged.
        float rainfall = TerrainGenerationLib.CalculateRainfallFromClimate(
            mapCoord,
            genctx,
            WatershedsConstants.ChunkSize,
            mapY,
            worldMapCoord,
            genTerra.Distort2dx,
            genTerra.Distort2dz);
        if (rainfall >= 0f)
        {
            mapY = TerrainGenerationLib.ApplySeaLevelRiseAdjustment(mapY, rainfall, seaLevel);
        }

        return mapY;
    }

    /// <summary>
    /// Samples terrain heights for all columns in a Small (32x32) chunk before erosion.
    /// </summary>
    public PreWatershedsHeightSamples SamplePreWatershedsChunkHeights(
        SmallChunkMapCoordinate currentChunkCoordinate)
    {
        // Keys in this dictionary are world coordinates stored in MapCoordinate, even though each
        // column is sampled from its local chunk offset.
        Dictionary<MapCoordinate, int> preWatershedsHeightSamples = new Dictionary<MapCoordinate, int>();

        // Starts the minimum at the map height and the maximum at 0, so the first sample replaces
        // both. If no point is sampled, both stay at these starting values, the height range comes
        // out as minus MapSizeY, and the lowest coordinate stays (0,0).
        int lowestSample = genTerra.MapSizeY;
        int highestSample = 0;
        int SamplesPerSQUARE_SMALL_CHUNK_SIZE_laneSlope = WatershedsConfigAccess.TERRAIN_SAMPLES_PER_CHUNK;
        var lowestCoordinate = new MapCoordinate(0, 0);

        var genctx = TerrainGenerationLib.CreateTerrainGenerationContext(
            currentChunkCoordinate,
            genTerra.RegionChunkSize,
            genTerra.RegionSize,
            genTerra.LandformMapByRegion,
            genTerra.RegionMapSize,
            genTerra.landforms,
            genTerra.NumberOfOctaves,
            WatershedsConstants.ChunkSize,
            worldMapCoordinatesOverride: true);

        // Sample points are taken from the seeded sequence below rather than from every column.
        // The same world seed and chunk always give the same points, and repeated cells are
        // already removed, so Add further down cannot meet a duplicate key.
        var coordinatesToSample = GetCoordinatesToSample(SamplesPerSQUARE_SMALL_CHUNK_SIZE_laneSlope, api.WorldManager.Seed, currentChunkCoordinate);
        while (coordinatesToSample.Count > 0)
        {
            (int currentSampleX, int currentSampleZ) = coordinatesToSample.Dequeue();
            var currentSampleMapCoordinate = new MapCoordinate(currentSampleX, currentSampleZ);
            // World position of this sample, found from the chunk origin plus the local offset. It
            // is used for the coastal override, the river lookup, the column noise and the
            // returned key.
            var currentMapSampleTile = new WorldMapCoordinate(
                currentChunkCoordinate.X * WatershedsConstants.ChunkSize + currentSampleX,
                currentChunkCoordinate.Z * WatershedsConstants.ChunkSize + currentSampleZ);
            TerrainGenerationLib.TerrainOctavesSample terrainOctavesSample = genTerra.SampleTerrainOctavesForColumn(
                currentSampleMapCoordinate,
                genctx.TerrainOctaves);

            (TerrainGenerationLib.VectorXZ distort, float distortY, float oceanicity) = genTerra.CreateDistortionEffectsForColumn(
                currentMapSampleTile,
                currentSampleMapCoordinate,
                genctx.UpheavalMapCorners,
                genctx.OceanMapCorners);

            // This loop body repeats the per-column steps of SampleTerrainHeight against the
            // shared chunk context, so the sampled heights match the single-point method for the
            // same columns.
            float localCoastalOpacity = TerrainGenerationLib.GetCoastalOpacity(genctx.CoastalMapCorners, currentSampleMapCoordinate, WatershedsConstants.ChunkSize);
            localCoastalOpacity = StoryStructureCoastalOverride.GetOverriddenCoastalOpacity(currentMapSampleTile.X, currentMapSampleTile.Z, localCoastalOpacity);
            float localCoastalDistortion = TerrainGenerationLib.CalcCoastalTerrainDistortion(localCoastalOpacity);
            distortY += localCoastalDistortion;

            RiverTerrainInfluence influence = WatershedsMod.IsRiversLoaded
                            ? RiversCompatibility.GetRiverTerrainInfluenceAtWorldPosition(currentMapSampleTile.X, currentMapSampleTile.Z)
                            : RiverTerrainInfluence.None;

            if (influence.RiverLerp < 1f)
            {
                float oceanDistortY = distortY - oceanicity - localCoastalDistortion;
                distortY -= oceanDistortY * (1f - influence.RiverLerp);
            }

            WatershedsNormalizedSimplexFractalNoise.ColumnNoise columnNoise = genTerra.CreateColumnNoise(
                terrainOctavesSample,
                currentMapSampleTile,
                distort);

            int mapY = TerrainGenerationLib.CalculateColumnHeight(
                currentSampleMapCoordinate,
                genctx,
                genTerra.landforms,
                columnNoise,
                distortY,
                genTerra.MapSizeY,
                seaLevelAdj: 0f,
                distortionConstantAdjAdditional: 0f,
                riverLerp: influence.RiverLerp,
                RiversCompatibility.RiverTerrainYThresholds,
                localCoastalDistortion);

            int rippleSea = WatershedsMod.SeaLevel;
            float rippleRainfall = TerrainGenerationLib.CalculateRainfallFromClimate(
                currentSampleMapCoordinate,
                genctx,
                WatershedsConstants.ChunkSize,
                mapY,
                currentMapSampleTile,
                genTerra.Distort2dx,
                genTerra.Distort2dz);
            if (rippleRainfall >= 0f)
            {
                mapY = TerrainGenerationLib.ApplySeaLevelRiseAdjustment(mapY, rippleRainfall, rippleSea);
            }

            // Turns the world position into the dictionary key, so later stages look samples up by
            // world position and not by offset inside the chunk.
            var sample = new MapCoordinate(currentMapSampleTile.X, currentMapSampleTile.Z);
            preWatershedsHeightSamples.Add(sample, mapY);
            // The comparison is strict, so when two samples tie for the minimum the first one
            // dequeued keeps the lowest coordinate.
            if (lowestSample > mapY)
            {
                lowestSample = mapY;
                lowestCoordinate = sample;
            }

            if (highestSample < mapY)
            {
                highestSample = mapY;
            }
        }

        // The summary statistics are taken over only the sampled points: median, the highest minus
        // the lowest sample, and a roughness score that is checked against the configured
        // small-chunk threshold.
        int medianHeight = SmallSlopeSampleStage.MedianHeight(preWatershedsHeightSamples.Values);
        int height = highestSample - lowestSample;
        
        float roughness = TerrainRoughnessCalculator.CalculateRoughnessRMSE(preWatershedsHeightSamples);
        bool isTooRough = TerrainRoughnessCalculator.IsTerrainTooRough(
            roughness,
            WatershedsConfigAccess.SMALL_CHUNK_ROUGHNESS_THRESHOLD);

        return new PreWatershedsHeightSamples(preWatershedsHeightSamples, medianHeight, height, roughness, isTooRough, lowestCoordinate);
    }

    /// <summary>
    /// Applies erosion to a dictionary of pre-erosion heights, returning post-erosion heights.
    /// </summary>
    public Dictionary<MapCoordinate, int> ApplyErosionToHeights(
        Dictionary<MapCoordinate, int> preErosionHeights)
    {
        // When erosion is disabled, the input dictionary itself is returned, not a copy, so
        // callers share one instance with the output.
        if (!WatershedsConfigAccess.EROSION_ENABLED)
            return preErosionHeights;

        int seaLevel = WatershedsMod.SeaLevel;
        float SEA_LEVEL = seaLevel;
        float maxHeight = genTerra.MapSizeY;
        int seed = api.World.Seed;

        // The cache lives only for this call. It is keyed by position and resolution, so slope
        // results can be reused across points within one batch but are never kept between calls.
        var erosionCache = new ConcurrentDictionary<(int x, int z, TerrainChunkSize resolution), MultiResolutionSlopeResult>();

        // Groups input points by the small chunk that contains them, so one generation context is
        // built per chunk instead of one per point.
        var heightsByChunk = new Dictionary<SmallChunkMapCoordinate, List<KeyValuePair<MapCoordinate, int>>>();
        foreach (var kvp in preErosionHeights)
        {
            var wmc = new WorldMapCoordinate(kvp.Key.X, kvp.Key.Z);
            var chunkCoord = wmc.ToSmallChunkCoordinate();
            if (!heightsByChunk.TryGetValue(chunkCoord, out var list))
            {
                list = new List<KeyValuePair<MapCoordinate, int>>();
                heightsByChunk[chunkCoord] = list;
            }
            list.Add(kvp);
        }

        var postErosionHeights = new Dictionary<MapCoordinate, int>(preErosionHeights.Count);
        foreach (var chunkGroup in heightsByChunk)
        {
            var chunkCoord = chunkGroup.Key;
            // This context is built with worldMapCoordinatesOverride set to false, unlike the
            // sampling methods. It is used here only for the landform-weight lookup.
            var genctx = TerrainGenerationLib.CreateTerrainGenerationContext(
                chunkCoord,
                genTerra.RegionChunkSize,
                genTerra.RegionSize,
                genTerra.LandformMapByRegion,
                genTerra.RegionMapSize,
                genTerra.landforms,
                genTerra.NumberOfOctaves,
                WatershedsConstants.ChunkSize,
                worldMapCoordinatesOverride: false
            );

            foreach (var kvp in chunkGroup.Value)
            {
                int worldX = kvp.Key.X;
                int worldZ = kvp.Key.Z;
                int preErosionHeight = kvp.Value;

                // Points whose erodable landform weight is zero or below are copied through
                // unchanged, and no slope is computed for them.
                float landformWeight = GetErodableLandformWeight(worldX, worldZ, chunkCoord, genctx);
                if (landformWeight <= 0f)
                {
                    postErosionHeights[kvp.Key] = preErosionHeight;
                    continue;
                }

                MultiResolutionSlopeResult multiResResult = MultiResolutionSlopeCalculator.CalculateInterpolatedSlope(
                    worldX, worldZ,
                    WatershedsConfigAccess.EROSION_SLOPE_RESOLUTION,
                    this,
                    seed,
                    erosionCache);

                // The erosion filter is evaluated at the interpolated slope's own height, not at
                // the input height. Its result is then turned into a change relative to the input
                // height below.
                Vec2d cardinalSlope = Mapping.SlopeToCardinalVector(multiResResult.Slope);
                TerrainErosionFilter.ErosionResult evaluateRes = TerrainErosionFilter.Evaluate(
                    worldX, worldZ,
                    multiResResult.Slope.Height,
                    SEA_LEVEL, maxHeight,
                    (float)cardinalSlope.X,
                    (float)cardinalSlope.Y);

                // Defaults to full erosion. With Rivers loaded it takes the river lerp, so erosion
                // fades out as the lerp falls toward 0.
                float riverWantsNoErosion = 1f;

                if (WatershedsMod.IsRiversLoaded)
                {
                    riverWantsNoErosion = RiversCompatibility.GetRiverTerrainInfluenceAtWorldPosition(worldX, worldZ).RiverLerp;
                }

                // The change is the gap to the eroded height, scaled by strength, landform weight
                // and river factor. Example: target 80, input 70, strength 0.5, weight 0.8, river
                // factor 1 gives 4, so the result is 74. MathF.Round rounds halves to even, so a
                // change of 2.5 becomes 2.
                float erosionDelta = (evaluateRes.AbsoluteHeight - preErosionHeight)
                    * WatershedsConfigAccess.EROSION_STRENGTH
                    * landformWeight
                    * riverWantsNoErosion;
                postErosionHeights[kvp.Key] = preErosionHeight + (int)MathF.Round(erosionDelta);
            }
        }

        return postErosionHeights;
    }

    /// <summary>
    /// Same erosion pass as the overload above, but keyed by SamplePosition. Its world coordinates
    /// are used for chunk grouping, landform weight, slope and river lookups, and the output keeps
    /// the caller's keys.
    /// </summary>
    public Dictionary<SamplePosition, int> ApplyErosionToHeights(
        Dictionary<SamplePosition, int> preErosionHeights)
    {
        if (!WatershedsConfigAccess.EROSION_ENABLED)
            return preErosionHeights;

        int seaLevel = WatershedsMod.SeaLevel;
        float SEA_LEVEL = seaLevel;
        float maxHeight = genTerra.MapSizeY;
        int seed = api.World.Seed;

        var erosionCache = new ConcurrentDictionary<(int x, int z, TerrainChunkSize resolution), MultiResolutionSlopeResult>();

        var heightsByChunk = new Dictionary<SmallChunkMapCoordinate, List<KeyValuePair<SamplePosition, int>>>();
        foreach (var kvp in preErosionHeights)
        {
            WorldMapCoordinate wmc = new(kvp.Key.WorldX, kvp.Key.WorldZ);
            var chunkCoord = wmc.ToSmallChunkCoordinate();
            if (!heightsByChunk.TryGetValue(chunkCoord, out var list))
            {
                list = new List<KeyValuePair<SamplePosition, int>>();
                heightsByChunk[chunkCoord] = list;
            }
            list.Add(kvp);
        }

        var postErosionHeights = new Dictionary<SamplePosition, int>(preErosionHeights.Count);
        foreach (var chunkGroup in heightsByChunk)
        {
            var chunkCoord = chunkGroup.Key;
            var genctx = TerrainGenerationLib.CreateTerrainGenerationContext(
                chunkCoord,
                genTerra.RegionChunkSize,
                genTerra.RegionSize,
                genTerra.LandformMapByRegion,
                genTerra.RegionMapSize,
                genTerra.landforms,
                genTerra.NumberOfOctaves,
                WatershedsConstants.ChunkSize,
                worldMapCoordinatesOverride: false
            );

            foreach (var kvp in chunkGroup.Value)
            {
                int worldX = kvp.Key.WorldX;
                int worldZ = kvp.Key.WorldZ;
                int preErosionHeight = kvp.Value;

                float landformWeight = GetErodableLandformWeight(worldX, worldZ, chunkCoord, genctx);
                if (landformWeight <= 0f)
                {
                    postErosionHeights[kvp.Key] = preErosionHeight;
                    continue;
                }

                MultiResolutionSlopeResult multiResResult = MultiResolutionSlopeCalculator.CalculateInterpolatedSlope(
                    worldX, worldZ,
                    WatershedsConfigAccess.EROSION_SLOPE_RESOLUTION,
                    this,
                    seed,
                    erosionCache);

                Vec2d cardinalSlope = Mapping.SlopeToCardinalVector(multiResResult.Slope);
                TerrainErosionFilter.ErosionResult evaluateRes = TerrainErosionFilter.Evaluate(
                    worldX, worldZ,
                    multiResResult.Slope.Height,
                    SEA_LEVEL, maxHeight,
                    (float)cardinalSlope.X,
                    (float)cardinalSlope.Y);

                float riverWantsNoErosion = 1f;

                if (WatershedsMod.IsRiversLoaded)
                {
                    riverWantsNoErosion = RiversCompatibility.GetRiverTerrainInfluenceAtWorldPosition(worldX, worldZ).RiverLerp;
                }

                float erosionDelta = (evaluateRes.AbsoluteHeight - preErosionHeight)
                    * WatershedsConfigAccess.EROSION_STRENGTH
                    * landformWeight
                    * riverWantsNoErosion;
                postErosionHeights[kvp.Key] = preErosionHeight + (int)MathF.Round(erosionDelta);
            }
        }

        return postErosionHeights;
    }

    /// <summary>
    /// Works out how strongly erodable landforms are present at a point. The local chunk offset is
    /// converted into a position on the context's region map, and the landform weights found there
    /// are summed. Erosion scales its change by this sum and skips points where it is zero or
    /// below.
    /// </summary>
    private static float GetErodableLandformWeight(
        int worldX,
        int worldZ,
        SmallChunkMapCoordinate chunkCoordinate,
        TerrainGenerationLib.TerrainGenerationContext context)
    {
        int localX = worldX - (chunkCoordinate.X * WatershedsConstants.ChunkSize);
        int localZ = worldZ - (chunkCoordinate.Z * WatershedsConstants.ChunkSize);
        // Region-map position = chunk start on the region map + local offset × ChunkPixelSize ×
        // ChunkBlockDelta. At local offset 0 this is just the chunk's start coordinate.
        float chunkStartX = context.RegionMapChunkStartCoordinate.X + (localX * context.ChunkPixelSize * context.ChunkBlockDelta);
        float chunkStartZ = context.RegionMapChunkStartCoordinate.Z + (localZ * context.ChunkPixelSize * context.ChunkBlockDelta);
        return TerrainGenerationLib.SumErodableLandformWeightsAt(context.LandLerpMap, chunkStartX, chunkStartZ);
    }

    private static Queue<(int x, int z)> GetCoordinatesToSample(int samplesPerChunkSlope, int seed, SmallChunkMapCoordinate chunkCoordinate)
    {
        // Dividing the chunk size by this constant and by its square gives two step sizes. Adding
        // them over and over, wrapped into the chunk, spreads points evenly without making a
        // regular grid.
        const double GOLDEN_RATIO_REPEATING = 1.32471795724474602596090885447809;
        double rStep1 = WatershedsConstants.ChunkSize / GOLDEN_RATIO_REPEATING;
        double rStep2 = WatershedsConstants.ChunkSize / (GOLDEN_RATIO_REPEATING * GOLDEN_RATIO_REPEATING);
        // The seed mixes the world seed with the chunk coordinates, so each chunk's point set can
        // be reproduced. The offset falls between 0 and ChunkSize-2, because the upper bound of
        // Random.Next is excluded.
        Random random = new Random(seed + chunkCoordinate.X + chunkCoordinate.Z);
        int offset = random.Next(0, WatershedsConstants.ChunkSize - 1);

        var queue = new Queue<(int x, int z)>();
        var queued = new HashSet<(int x, int z)>();
        // Produces at most samplesPerChunkSlope points, and fewer when cells repeat. Starting the
        // index at 1 + offset moves each chunk to a different stretch of the same sequence.
        for (int i = 1 + offset; i <= samplesPerChunkSlope + offset; ++i)
        {
            // With a chunk size of 32 the steps are about 24.16 and 18.24. For i = 1 this gives
            // (int)40.16 = 40 and (int)34.24 = 34, which wrap below to cell (8, 2).
            int sampleX = (int)(WatershedsConstants.ChunkSize / 2 + rStep1 * i);
            int sampleZ = (int)(WatershedsConstants.ChunkSize / 2 + rStep2 * i);

            // Two values of i can wrap to the same cell. The caller adds these into a dictionary
            // with Add, so a repeated cell is queued only once.
            sampleX %= WatershedsConstants.ChunkSize;
            // The raw values are never negative here, because i starts at 1 and the steps are
            // positive. So the remainder always falls between 0 and ChunkSize-1.
            sampleZ %= WatershedsConstants.ChunkSize;

            if (queued.Add((sampleX, sampleZ)))
            {
                queue.Enqueue((sampleX, sampleZ));
            }
        }

        return queue;
    }

    /// <summary>
    /// Batch samples terrain heights for multiple world coordinates.
    /// Optimizes by grouping samples by chunk and reusing terrain generation context.
    /// </summary>
    public Dictionary<SamplePosition, int> SampleTerrainHeightsBatch(IEnumerable<SamplePosition> samplePositions)
    {
        // Every input position ends up as a key. An empty input returns an empty dictionary, and a
        // repeated position is computed again and overwrites its earlier entry with the same
        // height.
        Dictionary<SamplePosition, int> heightMap = new();

        Dictionary<SmallChunkMapCoordinate, List<SamplePosition>> samplesByChunk = new();
        foreach (var samplePosition in samplePositions)
        {
            var worldMapCoord = new WorldMapCoordinate(samplePosition.WorldX, samplePosition.WorldZ);
            SmallChunkMapCoordinate chunkCoord = worldMapCoord.ToSmallChunkCoordinate();

            if (!samplesByChunk.TryGetValue(chunkCoord, out List<SamplePosition>? value))
            {
                value = new List<SamplePosition>();
                samplesByChunk[chunkCoord] = value;
            }

            value.Add(samplePosition);
        }

        int seaLevel = WatershedsMod.SeaLevel;
        foreach (var kvp in samplesByChunk)
        {
            SmallChunkMapCoordinate chunkCoord = kvp.Key;
            List<SamplePosition> worldIntCoordinates = kvp.Value;

            // One context per chunk group is reused for all of that chunk's points. It is built in
            // the same way as in SampleTerrainHeight, so batch results agree with single-point
            // results.
            TerrainGenerationLib.TerrainGenerationContext genctx = TerrainGenerationLib.CreateTerrainGenerationContext(
                chunkCoord,
                genTerra.RegionChunkSize,
                genTerra.RegionSize,
                genTerra.LandformMapByRegion,
                genTerra.RegionMapSize,
                genTerra.landforms,
                genTerra.NumberOfOctaves,
                WatershedsConstants.ChunkSize,
                worldMapCoordinatesOverride: true
            );

            foreach (var samplePosition in worldIntCoordinates)
            {
                var height = SampleHeightWithContext(samplePosition.WorldX, samplePosition.WorldZ, chunkCoord, genctx, seaLevel);
                heightMap[samplePosition] = height;
            }
        }

        return heightMap;
    }

    /// <summary>
    /// Batch samples terrain heights for multiple world coordinates defined as ints.
    /// Optimizes by grouping samples by chunk and reusing terrain generation context.
    /// </summary>
    public Dictionary<(int, int), int> SampleTerrainHeightsBatch(IEnumerable<(int, int)> worldCoordinates, bool ignoreRivers = false)
    {
        // Same grouping as the SamplePosition batch. The ignoreRivers flag is handed to every
        // point, so the whole batch is sampled either with or without river shaping.
        Dictionary<(int, int), int> heightMap = new();

        Dictionary<SmallChunkMapCoordinate, List<(int, int)>> samplesByChunk = new();
        foreach (var worldCoord in worldCoordinates)
        {
            var (worldX, worldZ) = worldCoord;
            var worldMapCoord = new WorldMapCoordinate(worldX, worldZ);
            SmallChunkMapCoordinate chunkCoord = worldMapCoord.ToSmallChunkCoordinate();

            if (!samplesByChunk.TryGetValue(chunkCoord, out List<(int, int)>? value))
            {
                value = new List<(int, int)>();
                samplesByChunk[chunkCoord] = value;
            }

            value.Add((worldX, worldZ));
        }

        int seaLevel = WatershedsMod.SeaLevel;
        foreach (var kvp in samplesByChunk)
        {
            SmallChunkMapCoordinate chunkCoord = kvp.Key;
            List<(int, int)> worldIntCoordinates = kvp.Value;

            TerrainGenerationLib.TerrainGenerationContext genctx = TerrainGenerationLib.CreateTerrainGenerationContext(
                chunkCoord,
                genTerra.RegionChunkSize,
                genTerra.RegionSize,
                genTerra.LandformMapByRegion,
                genTerra.RegionMapSize,
                genTerra.landforms,
                genTerra.NumberOfOctaves,
                WatershedsConstants.ChunkSize,
                worldMapCoordinatesOverride: true
            );

            foreach (var (worldX, worldZ) in worldIntCoordinates)
            {
                // Sea level is read once before the loop and shared by every chunk group.
                var height = SampleHeightWithContext(worldX, worldZ, chunkCoord, genctx, seaLevel, ignoreRivers);
                heightMap[(worldX, worldZ)] = height;
            }
        }

        return heightMap;
    }

    /// <summary>
    /// Samples terrain height for a specific world coordinate using a pre-created terrain generation context.
    /// </summary>
    private int SampleHeightWithContext(
        int worldX,
        int worldZ,
        SmallChunkMapCoordinate chunkCoordinate,
        TerrainGenerationLib.TerrainGenerationContext context,
        int seaLevel,
        bool ignoreRivers = false)
    {
        // The chunk coordinate must be the chunk that contains the point; the local offset is
        // measured from that chunk's origin. The context must have been built for that same chunk.
        int localX = worldX - (chunkCoordinate.X * WatershedsConstants.ChunkSize);
        int localZ = worldZ - (chunkCoordinate.Z * WatershedsConstants.ChunkSize);

        var mapCoord = new MapCoordinate(localX, localZ);
        WorldMapCoordinate worldMapCoord = new WorldMapCoordinate(worldX, worldZ);

        TerrainGenerationLib.TerrainOctavesSample terrainOctavesSample = genTerra.SampleTerrainOctavesForColumn(
            mapCoord,
            context.TerrainOctaves);

        (TerrainGenerationLib.VectorXZ distort, float distortY, float oceanicity) = genTerra.CreateDistortionEffectsForColumn(
            worldMapCoord,
            mapCoord,
            context.UpheavalMapCorners,
            context.OceanMapCorners);

        float coastalOpacity = TerrainGenerationLib.GetCoastalOpacity(context.CoastalMapCorners, mapCoord, WatershedsConstants.ChunkSize);
        coastalOpacity = StoryStructureCoastalOverride.GetOverriddenCoastalOpacity(worldMapCoord.X, worldMapCoord.Z, coastalOpacity);
        float coastalTerrainDistortion = TerrainGenerationLib.CalcCoastalTerrainDistortion(coastalOpacity);
        distortY += coastalTerrainDistortion;

        // With ignoreRivers set, the river lookup is skipped even when Rivers is loaded. A None
        // influence is used, the blend step depends only on its RiverLerp, and null thresholds are
        // passed to the height calculation.
        RiverTerrainInfluence influence = WatershedsMod.IsRiversLoaded && !ignoreRivers
                        ? RiversCompatibility.GetRiverTerrainInfluenceAtWorldPosition(worldX, worldZ)
                        : RiverTerrainInfluence.None;

        if (influence.RiverLerp < 1f)
        {
            float oceanDistortY = distortY - oceanicity - coastalTerrainDistortion;
            distortY -= oceanDistortY * (1f - influence.RiverLerp);
        }

        WatershedsNormalizedSimplexFractalNoise.ColumnNoise columnNoise = genTerra.CreateColumnNoise(
            terrainOctavesSample,
            worldMapCoord,
            distort);

        int mapY = TerrainGenerationLib.CalculateColumnHeight(
            mapCoord,
            context,
            genTerra.landforms,
            columnNoise,
            distortY,
            genTerra.MapSizeY,
            seaLevelAdj: 0f,
            distortionConstantAdjAdditional: 0f,
            riverLerp: influence.RiverLerp,
            ignoreRivers ? null : RiversCompatibility.RiverTerrainYThresholds,
            coastalTerrainDistortion);

        // As in the other paths, rainfall depends on the height just computed, so the sea-level
        // rise adjustment has to come last and runs only for rainfall of zero or above.
        float rainfall = TerrainGenerationLib.CalculateRainfallFromClimate(
            mapCoord,
            context,
            WatershedsConstants.ChunkSize,
            mapY,
            worldMapCoord,
            genTerra.Distort2dx,
            genTerra.Distort2dz);
        if (rainfall >= 0f)
        {
            mapY = TerrainGenerationLib.ApplySeaLevelRiseAdjustment(mapY, rainfall, seaLevel);
        }

        return mapY;
    }
}
