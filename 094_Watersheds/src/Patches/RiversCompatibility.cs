/*
 * Bridges Watersheds world generation to an external river generator whose types, methods and
 * fields are looked up by name through reflection instead of being referenced at compile time.
 * Initialize resolves those members, returns false as soon as a required one is missing, and on
 * success patches NewGenTerra.StartServerSide to be skipped, mirrors ocean maps into the vanilla
 * GenMaps, sets TurnOffGeneration where that property exists and copies river config values. After
 * that, landform setup is forwarded and the river landform is re-anchored to sea level. Per-chunk
 * river samples are turned into 32×32 RiverColumnInfluence arrays and kept in a per-column cache
 * that chunk unloads prune. Presence, width, centerline and terrain queries read that cache first,
 * or otherwise measure distances to river segments in region-relative coordinates; Reset clears
 * the runtime state.
 */
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.ServerMods;
using Vintagestory.ServerMods.NoObf;
using Vec2d = OpenTK.Mathematics.Vector2d;

namespace Watersheds.Patches;

public static class RiversCompatibility
{
    /// <summary>
    /// Resolved by full name in Initialize and null until then; the first five are required for
    /// Initialize to succeed, while the segment, node, river and region types below are optional.
    /// </summary>
    private static Type? _riversApiType;
    private static Type? _riverConfigType;
    private static Type? _riverSampleType;
    private static Type? _newGenTerraType;
    private static Type? _noiseType;

    private static Type? _riverSegmentType;
    private static Type? _riverNodeType;
    private static Type? _riverType;
    private static Type? _riverRegionType;

    /// <summary>
    /// _instanceProperty, _setupRiverLandformsMethod and _getSamplesMethod are required by
    /// Initialize; CreateRiverVariant is optional and is checked before use in
    /// ReanchorRiverLandformToSeaLevel.
    /// </summary>
    private static PropertyInfo? _instanceProperty;
    private static MethodInfo? _setupRiverLandformsMethod;
    private static MethodInfo? _createRiverVariantMethod;
    private static MethodInfo? _getSamplesMethod;
    private static MethodInfo? _getNoiseMethod;

    /// <summary>
    /// Optional lookups. The methods that depend on them test them for null first and return an
    /// empty result (false, 0, null or None) when one is absent.
    /// </summary>
    private static MethodInfo? _getSegmentsInRangeMethod;
    private static MethodInfo? _getRiverRegionMethod;
    private static MethodInfo? _sampleRiverMethod;

    /// <summary>
    /// Fields of each river sample. Initialize fails if any of these four is missing, so
    /// GetRiverInfluenceForChunk can dereference them freely.
    /// </summary>
    private static FieldInfo? _riverDistanceField;
    private static FieldInfo? _bankFactorField;
    private static FieldInfo? _flowVectorXField;
    private static FieldInfo? _flowVectorZField;

    /// <summary>
    /// Resolved only when their declaring type was found, so each can stay null on its own.
    /// </summary>
    private static FieldInfo? _segmentRiverNodeField;
    private static FieldInfo? _segmentStartPosField;
    private static FieldInfo? _segmentEndPosField;
    private static FieldInfo? _nodeRiverField;
    private static FieldInfo? _nodeParentField;
    private static FieldInfo? _nodeStartSizeField;
    private static FieldInfo? _nodeEndSizeField;
    private static FieldInfo? _nodeStartPosField;
    private static FieldInfo? _nodeEndPosField;
    private static FieldInfo? _riverNodesField;

    /// <summary>
    /// Copied from the river config by CacheRiverModConfig; they stay zero when no loaded config is
    /// available.
    /// </summary>
    private static double _maxValleyWidth;
    public static int HeightBoost { get; private set; }
    private static float _topFactor;
    private static float _valleyStrengthMin;
    private static float _valleyStrengthMax;
    private static float _noiseExpansion;
    /// <summary>
    /// Region size in chunks, derived as _regionSize / 32 with integer division; for example 4096
    /// blocks gives 128 chunks.
    /// </summary>
    private static int _chunksInRegion;
    private static int _regionSize;

    /// <summary>
    /// A static field on RiversApi, so it is read with GetValue(null); the object it holds is the
    /// target for _getNoiseMethod.
    /// </summary>
    private static FieldInfo? _valleyNoiseField;

    /// <summary>
    /// Keyed by chunk column (X, Z). Arrays produced by GetRiverInfluenceForChunk hold 1024
    /// entries, one per column of a 32×32 chunk, indexed localX + localZ * 32. ConcurrentDictionary
    /// permits reads and writes from several threads without extra locking.
    /// </summary>
    private static readonly ConcurrentDictionary<(int chunkX, int chunkZ), RiverColumnInfluence[]>
        _riverChunkCache = new();

    /// <summary>
    /// The last row of the thresholds array after SetupRiverLandforms and re-anchoring, meaning the
    /// row overwritten with the river variant's thresholds.
    /// </summary>
    public static float[]? RiverTerrainYThresholds { get; private set; }

    /// <summary>
    /// Becomes true only at the end of a fully successful Initialize and is cleared by Reset; every
    /// public query checks it first.
    /// </summary>
    private static bool _initialized;

    /// <summary>
    /// Counts filled by GetRiverDiagnostics. Fields that are never reached keep their defaults of
    /// false and 0.
    /// </summary>
    public struct RiverChunkDiagnostics
    {
        public bool HasRiver;
        public bool HasSegments;
        public int TotalNodes;
        public int DownstreamNodes;
        public int UpstreamNodes;
        public int UpstreamChunks;
        public int DownstreamChunks;
        public int SegmentCount;
    }

    /// <summary>
    /// Lookups run in a fixed order and the method returns false at the first missing required
    /// member. In that case no Harmony patch is applied, _initialized stays false, and the static
    /// fields resolved so far keep their values.
    /// </summary>
    public static bool Initialize(Harmony harmony)
    {
        _riversApiType = AccessTools.TypeByName("Rivers.RiversApi");
        _riverConfigType = AccessTools.TypeByName("Rivers.RiverConfig");
        _riverSampleType = AccessTools.TypeByName("Rivers.RiverSample");
        _newGenTerraType = AccessTools.TypeByName("Rivers.NewGenTerra");
        _noiseType = AccessTools.TypeByName("Rivers.Noise");

        _riverSegmentType = AccessTools.TypeByName("Rivers.RiverSegment");
        _riverNodeType = AccessTools.TypeByName("Rivers.RiverNode");
        _riverType = AccessTools.TypeByName("Rivers.River");
        _riverRegionType = AccessTools.TypeByName("Rivers.RiverRegion");

        if (_riversApiType == null || _newGenTerraType == null || _riverSampleType == null || _riverConfigType == null || _noiseType == null)
        {
            return false;
        }

        _instanceProperty = AccessTools.Property(_riversApiType, "Instance");
        _setupRiverLandformsMethod = AccessTools.Method(_riversApiType, "SetupRiverLandforms");
        _createRiverVariantMethod = AccessTools.Method(_riversApiType, "CreateRiverVariant");
        _getSamplesMethod = AccessTools.Method(_riversApiType, "GetRiverSamplesForChunkAndSetChunkRiverData");

        if (_instanceProperty == null || _setupRiverLandformsMethod == null || _getSamplesMethod == null)
        {
            return false;
        }

        _riverDistanceField = AccessTools.Field(_riverSampleType, "riverDistance");
        _bankFactorField = AccessTools.Field(_riverSampleType, "bankFactor");
        _flowVectorXField = AccessTools.Field(_riverSampleType, "flowVectorX");
        _flowVectorZField = AccessTools.Field(_riverSampleType, "flowVectorZ");

        if (_riverDistanceField == null || _bankFactorField == null || _flowVectorXField == null || _flowVectorZField == null)
        {
            return false;
        }

        _valleyNoiseField = AccessTools.Field(_riversApiType, "valleyNoise");
        _getNoiseMethod = AccessTools.Method(_noiseType, "GetNoise", new Type[] { typeof(int), typeof(int) });

        if (_valleyNoiseField == null || _getNoiseMethod == null)
        {
            return false;
        }

        // SampleRiver is matched by exact signature (int, int, RiverSegment[], RiverRegion), so it
        // can only be looked up when both of those types exist.
        _getSegmentsInRangeMethod = AccessTools.Method(_riversApiType, "GetSegmentsInRangeOfChunk");
        _getRiverRegionMethod = AccessTools.Method(_riversApiType, "GetRiverRegion");
        if (_riverSegmentType != null && _riverRegionType != null)
        {
            _sampleRiverMethod = AccessTools.Method(
                _riversApiType,
                "SampleRiver",
                new Type[] { typeof(int), typeof(int), _riverSegmentType.MakeArrayType(), _riverRegionType });
        }

        if (_riverSegmentType != null)
        {
            _segmentRiverNodeField = AccessTools.Field(_riverSegmentType, "riverNode");
            _segmentStartPosField = AccessTools.Field(_riverSegmentType, "startPos");
            _segmentEndPosField = AccessTools.Field(_riverSegmentType, "endPos");
        }
        if (_riverNodeType != null)
        {
            _nodeRiverField = AccessTools.Field(_riverNodeType, "river");
            _nodeParentField = AccessTools.Field(_riverNodeType, "parentNode");
            _nodeStartSizeField = AccessTools.Field(_riverNodeType, "startSize");
            _nodeEndSizeField = AccessTools.Field(_riverNodeType, "endSize");
            _nodeStartPosField = AccessTools.Field(_riverNodeType, "startPos");
            _nodeEndPosField = AccessTools.Field(_riverNodeType, "endPos");
        }
        if (_riverType != null)
        {
            _riverNodesField = AccessTools.Field(_riverType, "nodes");
        }

        // A Harmony prefix that returns false makes Harmony skip the original method, so
        // NewGenTerra.StartServerSide never runs its body.
        MethodInfo? startServerSideMethod = AccessTools.Method(_newGenTerraType, "StartServerSide");
        if (startServerSideMethod != null)
        {
            harmony.Patch(
                startServerSideMethod,
                prefix: new HarmonyMethod(typeof(RiversCompatibility), nameof(FalseLambdaToSkipOriginalMethod))
            );
        }

        // A postfix runs after WatershedsGenMaps.InitWorldGen has built its ocean generator, so
        // the values it copies are already set.
        MethodInfo? initGenMapsMethod = AccessTools.Method(typeof(Watersheds.WorldGen.GenMapsReplacement.WatershedsGenMaps), nameof(Watersheds.WorldGen.GenMapsReplacement.WatershedsGenMaps.InitWorldGen));
        if (initGenMapsMethod != null)
        {
            harmony.Patch(
                initGenMapsMethod,
                postfix: new HarmonyMethod(typeof(RiversCompatibility), nameof(MirrorOceanGenToVanillaGenMaps))
            );
        }

        // Sets the static TurnOffGeneration property to true when it exists; when it does not
        // exist this does nothing.
        PropertyInfo? turnOffGenerationProperty = AccessTools.Property(_riversApiType, "TurnOffGeneration");
        turnOffGenerationProperty?.SetValue(null, true);

        // Config values are read before _initialized is set, so queries never see the flag set
        // while the values are still unloaded.
        CacheRiverModConfig();

        _initialized = true;
        return true;
    }

    /// <summary>
    /// Harmony passes the patched WatershedsGenMaps object as __instance. Its oceanGen and
    /// noiseSizeOcean are assigned into the vanilla GenMaps mod system; nothing is done when the
    /// server API or that system is unavailable.
    /// </summary>
    private static void MirrorOceanGenToVanillaGenMaps(Watersheds.WorldGen.GenMapsReplacement.WatershedsGenMaps __instance)
    {
        var serverApi = WatershedsMod.Instance?.serverAPI;
        var genMaps = serverApi?.ModLoader.GetModSystem<GenMaps>();
        if (genMaps == null) return;

        genMaps.oceanGen = __instance.oceanGen;
        genMaps.noiseSizeOcean = __instance.noiseSizeOcean;
    }

    /// <summary>
    /// Used as a Harmony prefix; returning false tells Harmony not to run the original method.
    /// </summary>
    private static bool FalseLambdaToSkipOriginalMethod()
    {
        return false;
    }

    /// <summary>
    /// Reads the static Loaded config object and returns early, leaving every value at zero, when
    /// the property or the object is missing. Each field is fetched by name and unboxed to the
    /// exact type cast here.
    /// </summary>
    private static void CacheRiverModConfig()
    {
        PropertyInfo? loadedProperty = AccessTools.Property(_riverConfigType, "Loaded");
        if (loadedProperty == null) return;

        object? loadedConfig = loadedProperty.GetValue(null);
        if (loadedConfig == null) return;

        _maxValleyWidth = (double)AccessTools.Field(_riverConfigType, "maxValleyWidth").GetValue(loadedConfig);
        HeightBoost = (int)AccessTools.Field(_riverConfigType, "heightBoost").GetValue(loadedConfig);
        _topFactor = (float)AccessTools.Field(_riverConfigType, "topFactor").GetValue(loadedConfig);
        _valleyStrengthMin = (float)AccessTools.Field(_riverConfigType, "valleyStrengthMin").GetValue(loadedConfig);
        _valleyStrengthMax = (float)AccessTools.Field(_riverConfigType, "valleyStrengthMax").GetValue(loadedConfig);
        _noiseExpansion = (float)AccessTools.Field(_riverConfigType, "noiseExpansion").GetValue(loadedConfig);

        var zoneSize = (int)AccessTools.Field(_riverConfigType, "zoneSize").GetValue(loadedConfig);
        var zonesInRegion = (int)AccessTools.Field(_riverConfigType, "zonesInRegion").GetValue(loadedConfig);
        _regionSize = zoneSize * zonesInRegion;
        // Integer division truncates, so a region that is not a multiple of 32 blocks loses its
        // partial chunk (for example 1000 blocks gives 31).
        _chunksInRegion = _regionSize / 32;
    }

    /// <summary>
    /// Does nothing until Initialize succeeds. The thresholds array is forwarded to the river API's
    /// SetupRiverLandforms, then the river variant is rebuilt relative to sea level and the final
    /// row is published as RiverTerrainYThresholds.
    /// </summary>
    public static void SetupRiverLandforms(ICoreServerAPI? sapi, ref float[][] terrainYThresholds)
    {
        if (!_initialized)
        {
            return;
        }

        object? riversApiInstance = _instanceProperty!.GetValue(null);
        if (riversApiInstance == null)
        {
            return;
        }

        // Reflection passes a ref argument through the parameters array and writes any
        // reassignment back into it, which is why the array is read back afterwards instead of
        // using the original reference.
        object?[]? parameters = new object?[] { terrainYThresholds };
        _setupRiverLandformsMethod!.Invoke(riversApiInstance, parameters);

        terrainYThresholds = (float[][])parameters[0]!;
        ReanchorRiverLandformToSeaLevel(sapi, riversApiInstance, terrainYThresholds);

        // Guards the ^1 index, which would throw on an empty array.
        if (terrainYThresholds.Length > 0)
        {
            RiverTerrainYThresholds = terrainYThresholds[^1];
        }
    }

    /// <summary>
    /// Builds a fresh river landform variant, sets its first four key positions relative to sea
    /// level, re-initialises it and overwrites the last row of terrainYThresholds with the result.
    /// It does nothing when the server API, the variant factory or enough key positions are
    /// missing.
    /// </summary>
    private static void ReanchorRiverLandformToSeaLevel(
        ICoreServerAPI? sapi,
        object riversApiInstance,
        float[][] terrainYThresholds)
    {
        if (sapi == null || _createRiverVariantMethod == null || terrainYThresholds.Length == 0)
        {
            return;
        }

        LandformVariant? riverVariant =
            _createRiverVariantMethod.Invoke(riversApiInstance, null) as LandformVariant;
        if (riverVariant == null)
        {
            return;
        }

        //prevent exceptions due to anchor keypoints not given sufficient space
        if (riverVariant.TerrainYKeyPositions == null ||
            riverVariant.TerrainYKeyPositions.Length < 4)
        {
            return;
        }

        int mapSizeY = sapi.WorldManager.MapSizeY;
        //anchor land/water transition to sea level : )
        float seaFactor = (float)TerraGenConfig.seaLevel / mapSizeY;
        const int vanillaMapSizeY = 256;
        float vanillaAlignment = (float)vanillaMapSizeY / mapSizeY;
        // Example: with seaLevel 110 and mapSizeY 256, seaFactor is 110/256 and vanillaAlignment
        // is 1, so landformStep is 1/256, exactly one block. The key positions then sit at sea
        // level and 4, 9 and 15 blocks above it. In blocks, the step equals seaLevel * 256 / (110
        // * mapSizeY).
        float landformStep = seaFactor / 110f * vanillaAlignment;

        riverVariant.TerrainYKeyPositions[0] = seaFactor;
        riverVariant.TerrainYKeyPositions[1] = seaFactor + landformStep * 4f;
        riverVariant.TerrainYKeyPositions[2] = seaFactor + landformStep * 9f;
        riverVariant.TerrainYKeyPositions[3] = seaFactor + landformStep * 15f;

        // TerrainYThresholds is read only after Init so that it reflects the edited key positions;
        // Init is called with index 0.
        riverVariant.Init(sapi.WorldManager, 0);
        terrainYThresholds[^1] = riverVariant.TerrainYThresholds;
    }

    /// <summary>
    /// Returns null when the bridge is not initialised or no samples come back. The result is not
    /// cached here; callers pass it to CacheChunkRiverInfluence.
    /// </summary>
    public static RiverColumnInfluence[]? GetRiverInfluenceForChunk(
        ICoreServerAPI? sapi,
        int chunkX,
        int chunkZ,
        IServerChunk?[]? chunks)
    {
        if (!_initialized)
        {
            return null;
        }

        object? riversApiInstance = _instanceProperty!.GetValue(null);
        if (riversApiInstance == null)
        {
            return null;
        }

        object?[] parameters = new object?[] { chunkX, chunkZ, chunks };
        // The API instance is fetched only to confirm that it exists. The samples method is
        // invoked statically with a null target, and the chunks array is passed through unchanged.
        Array? samples = _getSamplesMethod!.Invoke(null, parameters) as Array;
        if (samples == null || samples.Length == 0)
        {
            return null;
        }

        RiverColumnInfluence[] influence = new RiverColumnInfluence[1024];
        // The valley noise object is read once per chunk and reused for every column.
        object valleyNoiseInstance = _valleyNoiseField!.GetValue(null)!;

        for (int i = 0; i < samples.Length; i++)
        {
            object sample = samples.GetValue(i)!;
            double riverDistance = (double)_riverDistanceField!.GetValue(sample)!;
            double bankFactor = (double)_bankFactorField!.GetValue(sample)!;

            // Samples are row-major with X varying fastest; for example i = 65 gives localX 1 and
            // localZ 2.
            int localX = i % 32;
            int localZ = i / 32;
            int worldX = chunkX * 32 + localX;
            int worldZ = chunkZ * 32 + localZ;

            float riverLerp = CalculateRiverLerp(riverDistance, worldX, worldZ, valleyNoiseInstance);

            influence[i] = new RiverColumnInfluence
            {
                RiverDistance = riverDistance,
                BankFactor = bankFactor,
                FlowVectorX = (float)_flowVectorXField!.GetValue(sample)!,
                FlowVectorZ = (float)_flowVectorZField!.GetValue(sample)!,
                RiverLerp = riverLerp,
            };
        }

        return influence;
    }

    /// <summary>
    /// Returns 1 at or beyond _maxValleyWidth, so when config values are zero every non-negative
    /// distance returns 1. Otherwise noise scaled by _noiseExpansion is clamped to [-1, 1], moved
    /// to [0, 1], mapped onto [1 - valleyStrengthMin, 1 - valleyStrengthMax] and floored at 0.02.
    /// That value is lerped toward 1 by distance over the valley width, and the result is squared.
    /// </summary>
    private static float CalculateRiverLerp(
        double riverDistance,
        int worldX,
        int worldZ,
        object valleyNoiseInstance)
    {
        if (riverDistance >= _maxValleyWidth)
        {
            return 1f;
        }

        float valleyNoise = (float)_getNoiseMethod!.Invoke(valleyNoiseInstance, new object[] { worldX, worldZ })!;

        double maxVariance = Math.Clamp(valleyNoise * _noiseExpansion, -1.0, 1.0);
        maxVariance = (maxVariance + 1.0) / 2.0;
        // Example: noise 0 gives 0.5; with strengths 0.3 and 0.7, Map gives 0.7 + 0.5 * (0.3 -
        // 0.7) = 0.5. At half the valley width the lerp is 0.75, so the function returns 0.5625.
        maxVariance = Map(maxVariance, 0.0, 1.0, 1f - _valleyStrengthMin, 1f - _valleyStrengthMax);
        if (maxVariance < 0.02)
        {
            maxVariance = 0.02;
        }

        float f = (float)GameMath.Lerp(maxVariance, 1.0, InverseLerp(riverDistance, 0.0, _maxValleyWidth));
        // quad is better than cubic at reducing bank definition on smaller valleys
        return MathF.Pow(f, 2f);
    }

    /// <summary>
    /// Places a band around seaLevel + HeightBoost whose depth is BankFactor times the height above
    /// sea level and whose upper part is scaled by _topFactor; the int casts truncate. Example:
    /// seaLevel 110, mapSizeY 256, BankFactor 0.05, HeightBoost 0, topFactor 0.5 gives a thickness
    /// of (int)7.3 = 7, a bottom of 103 and a top of 110 + (int)3.5 = 113.
    /// </summary>
    public static void GetCarveRange(
        in RiverColumnInfluence influence,
        int seaLevel,
        int mapSizeY,
        out int carveBottom,
        out int carveTop)
    {
        int heightOfRiver = mapSizeY - seaLevel;
        int bankThickness = (int)(influence.BankFactor * heightOfRiver);
        int center = seaLevel + HeightBoost;
        carveBottom = center - bankThickness;
        carveTop = center + (int)(bankThickness * _topFactor);
    }

    /// <summary>
    /// Only columns with RiverDistance at or below zero count as channel. The Y range is half-open,
    /// so carveTop itself is kept.
    /// </summary>
    public static bool ShouldBeCarved(
        in RiverColumnInfluence influence,
        int posY,
        int seaLevel,
        int mapSizeY)
    {
        if (influence.RiverDistance > 0.0)
        {
            return false;
        }

        GetCarveRange(in influence, seaLevel, mapSizeY, out int carveBottom, out int carveTop);
        return posY >= carveBottom && posY < carveTop;
    }

    /// <summary>
    /// Subscribes only once. Later calls do nothing until Reset clears _eventApi, and a null API is
    /// ignored.
    /// </summary>
    public static void RegisterEvents(ICoreServerAPI? sapi)
    {
        if (_eventApi != null || sapi == null)
        {
            return;
        }

        _eventApi = sapi;
        _eventApi.Event.ChunkColumnUnloaded += OnChunkColumnUnloaded;
    }

    /// <summary>
    /// Holds the API used for the subscription so that Reset can unsubscribe from the same event
    /// source.
    /// </summary>
    private static ICoreServerAPI? _eventApi;

    /// <summary>
    /// The cache is keyed by column, so the Y component of the unloaded chunk is ignored.
    /// </summary>
    private static void OnChunkColumnUnloaded(Vec3i chunkCoordinate)
    {
        _riverChunkCache.TryRemove((chunkCoordinate.X, chunkCoordinate.Z), out _);
    }

    /// <summary>
    /// Null input is ignored; an existing entry for the same column is replaced.
    /// </summary>
    public static void CacheChunkRiverInfluence(int chunkX, int chunkZ, RiverColumnInfluence[]? influence)
    {
        if (influence == null)
        {
            return;
        }

        _riverChunkCache[(chunkX, chunkZ)] = influence;
    }

    /// <summary>
    /// Returns null when the column has no cache entry.
    /// </summary>
    public static RiverColumnInfluence[]? GetCachedRiverInfluence(int chunkX, int chunkZ)
    {
        _riverChunkCache.TryGetValue((chunkX, chunkZ), out RiverColumnInfluence[]? influence);
        return influence;
    }

    /// <summary>
    /// A cached array decides the answer alone: true if any column has RiverDistance at or below
    /// zero, otherwise false, without consulting segments. Only uncached chunks fall back to the
    /// segment geometry test.
    /// </summary>
    public static bool IsKnownRiverChunk(int chunkX, int chunkZ)
    {
        if (_riverChunkCache.TryGetValue((chunkX, chunkZ), out var influence))
        {
            for (int i = 0; i < influence.Length; i++)
            {
                if (influence[i].RiverDistance <= 0.0)
                {
                    return true;
                }
            }
            return false;
        }

        return HasRiverChannelInChunk(chunkX, chunkZ);
    }

    /// <summary>
    /// Tests only the chunk's center point against each segment in range and returns true at the
    /// first segment whose interpolated width reaches that point. It returns false when any
    /// required member is missing or no segments are in range.
    /// </summary>
    private static bool HasRiverChannelInChunk(int chunkX, int chunkZ)
    {
        if (!_initialized ||
            _getSegmentsInRangeMethod == null ||
            _segmentStartPosField == null || _segmentEndPosField == null ||
            _segmentRiverNodeField == null ||
            _nodeStartSizeField == null || _nodeEndSizeField == null ||
            _nodeStartPosField == null || _nodeEndPosField == null)
        {
            return false;
        }

        object? riversApi = _instanceProperty!.GetValue(null);
        if (riversApi == null)
        {
            return false;
        }

        Array? segments = _getSegmentsInRangeMethod.Invoke(riversApi, new object[] { chunkX, chunkZ }) as Array;

        if (segments == null || segments.Length == 0)
        {
            return false;
        }

        // chunk/16-block center, regionRelative
        int chunkRegionX = chunkX / _chunksInRegion;
        int chunkRegionZ = chunkZ / _chunksInRegion;
        // Example: with 128 chunks per region and a 4096-block region, chunkX 130 is in region 1
        // and localX = 4160 + 16 - 4096 = 80.
        double localX = chunkX * 32.0 + 16.0 - chunkRegionX * (double)_regionSize;
        double localZ = chunkZ * 32.0 + 16.0 - chunkRegionZ * (double)_regionSize;

        for (int s = 0; s < segments.Length; s++)
        {
            object seg = segments.GetValue(s)!;
            Vec2d c1 = (Vec2d)_segmentStartPosField.GetValue(seg)!;
            Vec2d c2 = (Vec2d)_segmentEndPosField.GetValue(seg)!;
            object node = _segmentRiverNodeField.GetValue(seg)!;

            float startSize = (float)_nodeStartSizeField.GetValue(node)!;
            float endSize = (float)_nodeEndSizeField.GetValue(node)!;
            Vec2d startPos = (Vec2d)_nodeStartPosField.GetValue(node)!;
            Vec2d endPos = (Vec2d)_nodeEndPosField.GetValue(node)!;

            // Width is interpolated along the node's full start-to-end line, while the distance it
            // is compared against is measured to this segment alone.
            float along = ProjectionOnLine(localX, localZ, startPos.X, startPos.Y, endPos.X, endPos.Y);
            float width = startSize + (endSize - startSize) * along;

            double distToSegment = DistanceToLineSegment(localX, localZ, c1.X, c1.Y, c2.X, c2.Y);
            if (distToSegment <= width)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// If P lies past B along the line, the result is the distance to B; if it lies before A, the
    /// distance to A; otherwise it is the perpendicular distance, computed as the 2D cross product
    /// divided by the segment length. When A equals B the first test is 0 &lt;= 0, so the distance
    /// to B is returned and the division is never reached. Example: A(0,0), B(10,0), P(5,3) gives
    /// 3, and P(12,1) gives sqrt(5).
    /// </summary>
    private static double DistanceToLineSegment(double px, double pz, double ax, double az, double bx, double bz)
    {
        double abX = bx - ax;
        double abZ = bz - az;
        double apX = px - ax;
        double apZ = pz - az;
        double bpX = px - bx;
        double bpZ = pz - bz;

        if ((ax - bx) * bpX + (az - bz) * bpZ <= 0.0)
        {
            return Math.Sqrt(bpX * bpX + bpZ * bpZ);
        }
        if (abX * apX + abZ * apZ <= 0.0)
        {
            return Math.Sqrt(apX * apX + apZ * apZ);
        }

        return Math.Abs(abZ * apX - abX * apZ) / Math.Sqrt(abX * abX + abZ * abZ);
    }

    /// <summary>
    /// HasRiver is filled before any member check, so it is set even when the remaining fields stay
    /// at zero. Only the node of the first segment in range is walked.
    /// </summary>
    public static RiverChunkDiagnostics GetRiverDiagnostics(int chunkX, int chunkZ)
    {
        var diag = new RiverChunkDiagnostics();
        diag.HasRiver = IsKnownRiverChunk(chunkX, chunkZ);

        if (!_initialized || _getSegmentsInRangeMethod == null ||
            _segmentRiverNodeField == null || _nodeRiverField == null ||
            _nodeParentField == null || _riverNodesField == null)
        {
            return diag;
        }

        object? riversApi = _instanceProperty!.GetValue(null);
        if (riversApi == null)
        {
            return diag;
        }

        Array? segments = _getSegmentsInRangeMethod.Invoke(riversApi, new object[] { chunkX, chunkZ }) as Array;

        if (segments == null || segments.Length == 0)
        {
            return diag;
        }

        diag.HasSegments = true;
        diag.SegmentCount = segments.Length;

        // walk from the first segment's node down through its parents to the river mouth
        object seg = segments.GetValue(0)!;
        object? node = _segmentRiverNodeField.GetValue(seg);
        if (node == null)
        {
            return diag;
        }

        object? river = _nodeRiverField.GetValue(node);
        if (river == null)
        {
            return diag;
        }

        object? nodes = _riverNodesField.GetValue(river);
        if (nodes is not ICollection nodesList)
        {
            return diag;
        }

        diag.TotalNodes = nodesList.Count;

        int downstreamNodes = 0;
        object? parent = node;
        const int maxTreeDepth = 200;
        // The count includes the final step that reaches null, so a node with no parent gives 1.
        // The walk stops after 200 steps regardless of the chain.
        while (parent != null && downstreamNodes < maxTreeDepth)
        {
            parent = _nodeParentField.GetValue(parent);
            downstreamNodes++;
        }

        diag.DownstreamNodes = downstreamNodes;
        diag.UpstreamNodes = Math.Max(0, nodesList.Count - downstreamNodes);
        // Node counts are multiplied by 8 to give chunk estimates; the upstream estimate is never
        // below 1.
        diag.DownstreamChunks = downstreamNodes * 8;
        diag.UpstreamChunks = Math.Max(1, diag.UpstreamNodes * 8);

        return diag;
    }

    /// <summary>
    /// A large chunk covers 2×2 chunks; for example (3, -1) maps to chunks (6,-2), (7,-2), (6,-1)
    /// and (7,-1). The || operator stops at the first river chunk.
    /// </summary>
    public static bool IsKnownRiverLargeChunk(int largeChunkX, int largeChunkZ)
    {
        int baseChunkX = largeChunkX * 2;
        int baseChunkZ = largeChunkZ * 2;

        return IsKnownRiverChunk(baseChunkX, baseChunkZ) ||
            IsKnownRiverChunk(baseChunkX + 1, baseChunkZ) ||
            IsKnownRiverChunk(baseChunkX, baseChunkZ + 1) ||
            IsKnownRiverChunk(baseChunkX + 1, baseChunkZ + 1);
    }

    /// <summary>
    /// Despite its name, maxWidth ends up holding the width at the segment nearest the chunk
    /// center, not the largest width. On equal distances the first segment wins, and 0 is returned
    /// when nothing is available.
    /// </summary>
    public static float GetRiverWidthAtChunk(int chunkX, int chunkZ)
    {
        if (!_initialized ||
            _getSegmentsInRangeMethod == null ||
            _segmentStartPosField == null || _segmentEndPosField == null ||
            _segmentRiverNodeField == null ||
            _nodeStartSizeField == null || _nodeEndSizeField == null ||
            _nodeStartPosField == null || _nodeEndPosField == null)
        {
            return 0f;
        }

        object? riversApi = _instanceProperty!.GetValue(null);
        if (riversApi == null)
        {
            return 0f;
        }

        Array? segments = _getSegmentsInRangeMethod.Invoke(riversApi, new object[] { chunkX, chunkZ }) as Array;

        if (segments == null || segments.Length == 0)
        {
            return 0f;
        }

        // chunk/16-block center, regionRelative
        int chunkRegionX = chunkX / _chunksInRegion;
        int chunkRegionZ = chunkZ / _chunksInRegion;
        double localX = chunkX * 32.0 + 16.0 - chunkRegionX * (double)_regionSize;
        double localZ = chunkZ * 32.0 + 16.0 - chunkRegionZ * (double)_regionSize;

        float maxWidth = 0f;
        double minDist = double.MaxValue;

        for (int s = 0; s < segments.Length; s++)
        {
            object seg = segments.GetValue(s)!;
            Vec2d c1 = (Vec2d)_segmentStartPosField.GetValue(seg)!;
            Vec2d c2 = (Vec2d)_segmentEndPosField.GetValue(seg)!;
            object node = _segmentRiverNodeField.GetValue(seg)!;

            float startSize = (float)_nodeStartSizeField.GetValue(node)!;
            float endSize = (float)_nodeEndSizeField.GetValue(node)!;
            Vec2d startPos = (Vec2d)_nodeStartPosField.GetValue(node)!;
            Vec2d endPos = (Vec2d)_nodeEndPosField.GetValue(node)!;

            float along = ProjectionOnLine(localX, localZ, startPos.X, startPos.Y, endPos.X, endPos.Y);
            float width = startSize + (endSize - startSize) * along;

            double distToSegment = DistanceToLineSegment(localX, localZ, c1.X, c1.Y, c2.X, c2.Y);
            if (distToSegment < minDist)
            {
                minDist = distToSegment;
                maxWidth = width;
            }
        }

        return maxWidth;
    }

    /// <summary>
    /// Returns the position of P along A→B as a fraction clamped to [0, 1]; for example A(0,0),
    /// B(10,0), P(4,7) gives 0.4, and points past either end give 0 or 1.
    /// </summary>
    private static float ProjectionOnLine(double px, double pz, double ax, double az, double bx, double bz)
    {
        double abX = bx - ax;
        double abZ = bz - az;
        double toProject = ((px - ax) * abX + (pz - az) * abZ) / (abX * abX + abZ * abZ);
        return (float)(toProject < 0 ? 0 : toProject > 1 ? 1 : toProject);
    }

    /// <summary>
    /// Same clamped projection as ProjectionOnLine, but returns the point itself; a segment shorter
    /// than double.Epsilon returns A.
    /// </summary>
    private static (double x, double z) ProjectPointOntoSegment(
        double px, double pz, double ax, double az, double bx, double bz)
    {
        double dx = bx - ax;
        double dz = bz - az;
        double lenSq = dx * dx + dz * dz;

        if (lenSq < double.Epsilon)
        {
            return (ax, az);
        }

        double t = ((px - ax) * dx + (pz - az) * dz) / lenSq;
        t = Math.Clamp(t, 0.0, 1.0);

        return (ax + t * dx, az + t * dz);
    }

    /// <summary>
    /// Finds the segment nearest the chunk center, projects the center onto it, moves
    /// downstreamOffsetBlocks along the unit vector from the segment's end toward its start, then
    /// adds back the region offset and truncates to world block coordinates. If no nearest segment
    /// has usable length, the direction stays zero and the offset has no effect.
    /// </summary>
    public static (int x, int z)? GetNearestRiverCenterlineWorldCoordinate(
        int chunkX,
        int chunkZ,
        float downstreamOffsetBlocks = 0f)
    {
        if (!_initialized ||
            _getSegmentsInRangeMethod == null ||
            _segmentStartPosField == null || _segmentEndPosField == null)
        {
            return null;
        }

        object? riversApi = _instanceProperty!.GetValue(null);
        if (riversApi == null)
        {
            return null;
        }

        Array? segments = _getSegmentsInRangeMethod.Invoke(riversApi, new object[] { chunkX, chunkZ }) as Array;

        if (segments == null || segments.Length == 0)
        {
            return null;
        }

        int chunkRegionX = chunkX / _chunksInRegion;
        int chunkRegionZ = chunkZ / _chunksInRegion;
        double regionOffsetX = chunkRegionX * (double)_regionSize;
        double regionOffsetZ = chunkRegionZ * (double)_regionSize;

        double spawnX = chunkX * 32.0 + 16.0 - regionOffsetX;
        double spawnZ = chunkZ * 32.0 + 16.0 - regionOffsetZ;

        double minDist = double.MaxValue;
        // Start at the chunk center; the first segment always has a finite distance and so
        // replaces these values.
        double bestCenterlineX = spawnX;
        double bestCenterlineZ = spawnZ;
        double bestDirX = 0;
        double bestDirZ = 0;

        for (int s = 0; s < segments.Length; s++)
        {
            object seg = segments.GetValue(s)!;
            Vec2d c1 = (Vec2d)_segmentStartPosField.GetValue(seg)!;
            Vec2d c2 = (Vec2d)_segmentEndPosField.GetValue(seg)!;

            double dist = DistanceToLineSegment(spawnX, spawnZ, c1.X, c1.Y, c2.X, c2.Y);
            if (dist < minDist)
            {
                minDist = dist;

                (double x, double z) = ProjectPointOntoSegment(
                    spawnX, spawnZ,
                    c1.X, c1.Y,
                    c2.X, c2.Y);

                bestCenterlineX = x;
                bestCenterlineZ = z;
                double dx = c1.X - c2.X;
                double dz = c1.Y - c2.Y;
                double lenDir = Math.Sqrt(dx * dx + dz * dz);
                if (lenDir > double.Epsilon)
                {
                    bestDirX = dx / lenDir;
                    bestDirZ = dz / lenDir;
                }
            }
        }

        double worldX = bestCenterlineX + bestDirX * downstreamOffsetBlocks;
        double worldZ = bestCenterlineZ + bestDirZ * downstreamOffsetBlocks;

        int finalX = (int)(worldX + regionOffsetX);
        int finalZ = (int)(worldZ + regionOffsetZ);

        return (finalX, finalZ);
    }

    /// <summary>
    /// Scales linearly so that the minimum bed width maps to 0 and the anchor width maps to
    /// anchorLen, then floors the result at 1. Example: min 2, anchor 6, anchorLen 40 and width 4
    /// give 20; widths below min give negative values and return 1. A non-positive denominator
    /// returns 1 directly.
    /// </summary>
    public static int MaxStreamLengthForRiverWidth(float riverWidth)
    {
        float min = Config.WatershedsConfigAccess.MAIN_STREAM_MINIMUM_BED_WIDTH;
        float anchor = Config.WatershedsConfigAccess.MAIN_STREAM_BED_WIDTH_AT_ANCHOR;
        int anchorLen = Config.WatershedsConfigAccess.STREAM_SCALING_ANCHOR_LENGTH;

        float denom = anchor - min;
        if (denom <= 0f) return 1;

        float res = (riverWidth - min) / denom * anchorLen;
        return Math.Max(1, (int)res);
    }

    /// <summary>
    /// A chunk with no width reading, or width 0, gets the minimum length of 1.
    /// </summary>
    public static int MaxStreamLengthForRiverDrainChunk(int chunkX, int chunkZ)
    {
        float width = GetRiverWidthAtChunk(chunkX, chunkZ);
        if (width <= 0f) return 1;

        return MaxStreamLengthForRiverWidth(width);
    }

    /// <summary>
    /// Takes the widest reading across the 2×2 chunks and halves the resulting length with integer
    /// division, keeping at least 1; for example 20 becomes 10 and 1 becomes 0, which is raised to
    /// 1.
    /// </summary>
    public static int MaxStreamLengthForRiverDrainLargeChunk(int largeChunkX, int largeChunkZ)
    {
        int baseChunkX = largeChunkX * 2;
        int baseChunkZ = largeChunkZ * 2;

        float maxWidth = 0f;
        for (int dx = 0; dx <= 1; dx++)
        {
            for (int dz = 0; dz <= 1; dz++)
            {
                float w = GetRiverWidthAtChunk(baseChunkX + dx, baseChunkZ + dz);
                if (w > maxWidth) maxWidth = w;
            }
        }

        if (maxWidth <= 0f) return 1;
        return Math.Max(1, MaxStreamLengthForRiverWidth(maxWidth) / 2);
    }

    public static RiverTerrainInfluence GetRiverTerrainInfluenceAtWorldPosition(int worldX, int worldZ)
    {
        if (!_initialized)
        {
            return RiverTerrainInfluence.None;
        }

        // Division truncates toward zero; the index bound check below sends any index outside the
        // array to the segment fallback.
        int chunkX = worldX / 32;
        int chunkZ = worldZ / 32;

        if (_riverChunkCache.TryGetValue((chunkX, chunkZ), out var influence))
        {
            int localX = worldX - chunkX * 32;
            int localZ = worldZ - chunkZ * 32;
            int index = localX + localZ * 32;

            if (index >= 0 && index < influence.Length)
            {
                // The cached path returns the stored lerp even beyond the valley width (where it
                // is 1), whereas the fallback returns None in that case.
                return new RiverTerrainInfluence(
                    influence[index].RiverLerp,
                    influence[index].RiverDistance <= 0.0,
                    influence[index].BankFactor
                );
            }
        }

        return ComputeRiverTerrainInfluenceFromSegments(worldX, worldZ, chunkX, chunkZ);
    }

    /// <summary>
    /// Samples a single position on demand through the static SampleRiver method, using the region
    /// and segments for the chunk. It returns None when any step yields nothing or the point lies
    /// at or beyond _maxValleyWidth.
    /// </summary>
    private static RiverTerrainInfluence ComputeRiverTerrainInfluenceFromSegments(
        int worldX, int worldZ, int chunkX, int chunkZ)
    {
        if (_getRiverRegionMethod == null || _sampleRiverMethod == null ||
            _riverDistanceField == null || _bankFactorField == null)
        {
            return RiverTerrainInfluence.None;
        }

        object? riversApi = _instanceProperty!.GetValue(null);
        if (riversApi == null)
        {
            return RiverTerrainInfluence.None;
        }

        object? region = _getRiverRegionMethod.Invoke(riversApi, new object[] { chunkX, chunkZ });
        if (region == null)
        {
            return RiverTerrainInfluence.None;
        }

        Array? segments = _getSegmentsInRangeMethod!.Invoke(riversApi, new object[] { chunkX, chunkZ }) as Array;
        if (segments == null || segments.Length == 0)
        {
            return RiverTerrainInfluence.None;
        }

        object? sample = _sampleRiverMethod.Invoke(null, new object[] { worldX, worldZ, segments, region });
        if (sample == null)
        {
            return RiverTerrainInfluence.None;
        }

        double riverDistance = (double)_riverDistanceField.GetValue(sample)!;
        double bankFactor = (double)_bankFactorField.GetValue(sample)!;

        if (riverDistance >= _maxValleyWidth)
        {
            return RiverTerrainInfluence.None;
        }

        object valleyNoiseInstance = _valleyNoiseField!.GetValue(null)!;
        float riverLerp = CalculateRiverLerp(riverDistance, worldX, worldZ, valleyNoiseInstance);
        bool inRiverChannel = riverDistance <= 0.0;

        return new RiverTerrainInfluence(riverLerp, inRiverChannel, bankFactor);
    }

    /// <summary>
    /// Clears the thresholds, the flag and the cache, and unsubscribes from chunk unloads.
    /// Reflected members, config values, Harmony patches and TurnOffGeneration are left as they
    /// are.
    /// </summary>
    public static void Reset()
    {
        RiverTerrainYThresholds = null;
        _initialized = false;
        _riverChunkCache.Clear();
        if (_eventApi != null)
        {
            _eventApi.Event.ChunkColumnUnloaded -= OnChunkColumnUnloaded;
        }
        _eventApi = null;
    }

    /// <summary>
    /// Linear remap from one range to another; reversed target ranges are allowed. Example:
    /// Map(0.5, 0, 1, 0.7, 0.3) = 0.5.
    /// </summary>
    private static double Map(double value, double fromMin, double fromMax, double toMin, double toMax)
    {
        return toMin + (value - fromMin) / (fromMax - fromMin) * (toMax - toMin);
    }

    /// <summary>
    /// Not clamped, so values outside [min, max] give results below 0 or above 1; a zero-width
    /// range returns 0. Example: 30 in 0..60 gives 0.5.
    /// </summary>
    private static double InverseLerp(double value, double min, double max)
    {
        if (Math.Abs(max - min) < double.Epsilon)
        {
            return 0.0;
        }

        return (value - min) / (max - min);
    }
}
