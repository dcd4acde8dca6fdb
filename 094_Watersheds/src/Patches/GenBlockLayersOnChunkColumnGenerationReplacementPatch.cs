/*
 * Replaces GenBlockLayers.OnChunkColumnGeneration with a reimplementation that raises
 * below-sea-level terrain along stream banks before layering. The static constructor compiles
 * field getters and binds open-instance delegates to PutLayers, GenBeach and PlaceTallGrass, so
 * columns avoid per-call reflection. OnChunkColumnGenerationCopy reads the region's climate,
 * forest, beach, biome and optional coastal and river-distance maps, gathers cached stream maps
 * touching the chunk, then walks all 32×32 columns. Each stone- or liquid-topped column takes its
 * strongest stream sample and may gain filled blocks and a raised height-map entry. It then
 * publishes the coastal value read by GenBlockLayersLoadBlockLayersPatch and calls the bound
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.ServerMods;
using Watersheds.Config;
using Watersheds.WorldGen;
using Watersheds.WorldGen.Coordinates;
using static Watersheds.WorldGen.Mapping;
using Watersheds.WorldGen.StreamSystems.StreamMapping;

#pragma warning disable CS0618 // Suppress obsolete warnings for copied deprecated method

namespace Watersheds.Patches
{
    /// <summary>
    /// Patch to replace GenBlockLayers.OnChunkColumnGeneration() to adjust the height map for streams along with other custom features.
    /// </summary>
    [HarmonyPatch(typeof(GenBlockLayers), "OnChunkColumnGeneration")]
    public class GenBlockLayersOnChunkColumnGenerationReplacementPatch
    {
        #region asm cache

        /// <summary>
        /// These getters and delegates are filled once by the static constructor and are read-only
        /// afterwards, so every generation thread shares them.
        /// </summary>
        private static readonly Func<GenBlockLayers, LCGRandom> s_getRnd; // LCGRandom
        private static readonly Func<GenBlockLayers, ICoreServerAPI> s_getApi; // GenBlockLayers api field
        private static readonly Func<GenBlockLayers, int> s_getMapheight; // GenBlockLayers mapheight field
        private static readonly Func<GenBlockLayers, object> s_getBlockLayerConfig; // BlockLayerConfig instance (typed object)
        private static readonly Func<GenBlockLayers, SimplexNoise> s_getDistort2dx; // SimplexNoise distort2dx
        private static readonly Func<GenBlockLayers, SimplexNoise> s_getDistort2dz; // SimplexNoise distort2dz
        private static readonly Func<object, float> s_getTransitionSize; // float <field> on BlockLayerConfig instance
        private static readonly PutLayersDelegate s_putLayers; // private int PutLayers(...)
        private static readonly GenBeachDelegate s_genBeach;   // private void GenBeach(...)
        private static readonly PlaceTallGrassDelegate s_placeTallGrass; // public void PlaceTallGrass(...)

        /// <summary>
        /// Open-instance signature: the GenBlockLayers instance is passed as the first argument,
        /// and the remaining parameters must match PutLayers one for one, or
        /// Delegate.CreateDelegate throws in the static constructor.
        /// </summary>
        private delegate int PutLayersDelegate(
            GenBlockLayers instance,
            double posRand, int lx, int lz, int posyoffs,
            BlockPos pos, IServerChunk[] chunks,
            float rainRel, float temp, int unscaledTemp,
            ushort[] heightMap, int biome
        );

        /// <summary>
        /// Same open-instance pattern for GenBeach; posY receives the column's surface Y.
        /// </summary>
        private delegate void GenBeachDelegate(
            GenBlockLayers instance,
            int x, int posY, int z,
            IServerChunk[] chunks,
            float rainRel, float temp, float beachRel, int topRockId
        );

        /// <summary>
        /// Same pattern for PlaceTallGrass, which is public and is therefore looked up with
        /// BindingFlags.Public.
        /// </summary>
        private delegate void PlaceTallGrassDelegate(
            GenBlockLayers instance,
            int x, int posY, int z,
            IServerChunk[] chunks,
            float rainRel, float tempRel, float temp, float forestRel,
            int biome
        );

        /// <summary>
        /// Runs once, before the type is first used. Any field or method that cannot be found, or a
        /// signature that does not match, makes this initializer throw; that surfaces as a
        /// TypeInitializationException on every later access to the patch.
        /// </summary>
        static GenBlockLayersOnChunkColumnGenerationReplacementPatch()
        {
            // Instance field accessors (efficient, no per-call lookup)
            s_getRnd = CreateInstanceFieldGetter<GenBlockLayers, LCGRandom>("rnd");
            s_getApi = CreateInstanceFieldGetter<GenBlockLayers, ICoreServerAPI>("api");
            s_getMapheight = CreateInstanceFieldGetter<GenBlockLayers, int>("mapheight");
            // These three fields are public on GenBlockLayers, hence nonPublic is false; the other
            // fields read here are private.
            s_getBlockLayerConfig = CreateInstanceFieldGetter<GenBlockLayers, object>("blockLayerConfig", false);
            s_getDistort2dx = CreateInstanceFieldGetter<GenBlockLayers, SimplexNoise>("distort2dx", false);
            s_getDistort2dz = CreateInstanceFieldGetter<GenBlockLayers, SimplexNoise>("distort2dz", false);

            // The config's declared field type is needed to build a typed read of
            // blockLayerTransitionSize. If the field is not found, this is null and the transition
            // size getter falls back to 0.
            Type cfgType = typeof(GenBlockLayers).GetField("blockLayerConfig", BindingFlags.Instance | BindingFlags.Public)?.FieldType;

            // Field float blockLayerTransitionSize accessor for the actual runtime cfg type
            s_getTransitionSize = CreateUntypedFloatFieldGetter(cfgType, "blockLayerTransitionSize");

            // Private method delegates
            var putLayersMi = typeof(GenBlockLayers).GetMethod("PutLayers", BindingFlags.Instance | BindingFlags.NonPublic)!;
            s_putLayers = (PutLayersDelegate)Delegate.CreateDelegate(typeof(PutLayersDelegate), putLayersMi);

            var genBeachMi = typeof(GenBlockLayers).GetMethod("GenBeach", BindingFlags.Instance | BindingFlags.NonPublic)!;
            s_genBeach = (GenBeachDelegate)Delegate.CreateDelegate(typeof(GenBeachDelegate), genBeachMi);

            var tallGrassMi = typeof(GenBlockLayers).GetMethod("PlaceTallGrass", BindingFlags.Instance | BindingFlags.Public)!;
            s_placeTallGrass = (PlaceTallGrassDelegate)Delegate.CreateDelegate(typeof(PlaceTallGrassDelegate), tallGrassMi);

        }

        /// <summary>
        /// Builds and compiles the expression instance =&gt; instance.field, so per-column reads
        /// cost a delegate call rather than FieldInfo.GetValue. Because of the null-forgiving
        /// lookup, a missing field reaches Expression.Field as null and throws.
        /// </summary>
        private static Func<TInstance, TField> CreateInstanceFieldGetter<TInstance, TField>(string fieldName, bool nonPublic = true)
        {
            var bind = BindingFlags.Instance | (nonPublic ? BindingFlags.NonPublic : BindingFlags.Public);
            var field = typeof(TInstance).GetField(fieldName, bind)!;
            var param = Expression.Parameter(typeof(TInstance), "instance");
            Expression body = Expression.Field(param, field);
            // For example, blockLayerConfig is requested as object, so its value is wrapped in a
            // Convert node; without it, Expression.Lambda would reject the mismatched body type.
            if (field.FieldType != typeof(TField))
            {
                // convert when the declared field type differs from the requested type
                body = Expression.Convert(body, typeof(TField));
            }
            return Expression.Lambda<Func<TInstance, TField>>(body, param).Compile();
        }

        /// <summary>
        /// Builds a getter that takes the config as object, casts it to declaringType and reads the
        /// field; the field itself must be a float for the lambda to compile.
        /// </summary>
        private static Func<object, float> CreateUntypedFloatFieldGetter(Type declaringType, string fieldName)
        {
            var field = declaringType?.GetField(fieldName, BindingFlags.Public | BindingFlags.Instance);
            if (field == null)
            {
                // A missing type or field yields a constant 0, which then makes posRand 0 for
                // every column.
                return _ => 0f; // no-op if missing
            }
            var param = Expression.Parameter(typeof(object), "instance");
            var cast = Expression.Convert(param, declaringType);
            var fieldExpr = Expression.Field(cast, field);
            return Expression.Lambda<Func<object, float>>(fieldExpr, param).Compile();
        }

        #endregion

        #region Thread-static stream caches

        /// <summary>
        /// Thread-static list of small stream maps to reuse across chunk columns on the same thread.
        /// Avoids repeated allocations.
        /// </summary>
        [ThreadStatic] 
        private static List<SmallStreamMap> ts_smallStreamMaps;

        /// <summary>
        /// Thread-static list of large stream maps to reuse across chunk columns on the same thread.
        /// Avoids repeated allocations.
        /// </summary>
        [ThreadStatic] 
        private static List<LargeStreamMap> ts_largeStreamMaps;

        #endregion

        /// <summary>
        /// Returning true lets Harmony run GenBlockLayers' own method; returning false skips it.
        /// Once past the two checks, this reimplementation is therefore the only column generation
        /// that happens.
        /// </summary>
        [Obsolete]
        public static bool Prefix(GenBlockLayers __instance, IChunkColumnGenerateRequest request)
        {
            // Fast paths: explicit bypass or config not yet initialized -> vanilla
            if (WatershedsMod.DISABLE_WATERSHED_MODEL) return true;
            if (WatershedsConfigAccess.InstanceOrNull == null) return true;

#pragma warning disable CS0618 // Suppress obsolete warnings for copied deprecated method
            OnChunkColumnGenerationCopy(__instance, request);
#pragma warning restore CS0618
            return false; // Skip original as we emulate all relevant logic
        }

        /// <summary>
        /// Copy of the original OnChunkColumnGeneration with modifications to adjust the height map for streams.
        /// </summary>
        [Obsolete]
        public static void OnChunkColumnGenerationCopy(GenBlockLayers instance, IChunkColumnGenerateRequest request)
        {
            // Early extraction of core request data
            IServerChunk[] chunks = request.Chunks;
            int chunkX = request.ChunkX;
            int chunkZ = request.ChunkZ;

            // Coordinate wrappers
            var chunkCoord = new SmallChunkMapCoordinate(chunkX, chunkZ);

            // Watershed / stream maps (only if mod initialized)
            WatershedsMod? mod = WatershedsMod.Instance;
            // Every stream-related lookup is null-propagated. Without a mod instance, generation
            // object or chunk storage, both intersection results are null and the column loop runs
            // with no stream maps.
            WatershedGeneration? watershedGeneration = mod?.watershedGeneration;
            var threadLocalChunkIntersections = watershedGeneration?.chunkStorage?.GetSmall(chunkCoord);
                
            // Streams are indexed at two granularities, so the same chunk is also looked up in the
            // large-chunk storage.
            var largeChunkCoord = chunkCoord.ToLargeChunkCoordinate();
            var threadLocalLargeChunkIntersections = watershedGeneration?.chunkStorage?.GetLarge(largeChunkCoord);

            // Cached FEs
            LCGRandom rnd = s_getRnd(instance);
            ICoreServerAPI api = s_getApi(instance);
            int mapHeight = s_getMapheight(instance);
            // Kept as object and only passed to the transition size getter, which casts it to the
            // field's declared type.
            object blockLayerConfig = s_getBlockLayerConfig(instance);

            SimplexNoise distort2dx = s_getDistort2dx(instance);
            SimplexNoise distort2dz = s_getDistort2dz(instance);

            float transitionSize = s_getTransitionSize(blockLayerConfig);

            // Seed RNG for this chunk
            rnd.InitPositionSeed(chunkX, chunkZ);

            // Map data sources
            IMapChunk sm = chunks[0].MapChunk;
            // All chunks of the column share one map chunk; chunks[0] is used only to reach it and
            // its region.
            IMapRegion mapRegion = sm.MapRegion;

            IntDataMap2D forestMapData = mapRegion.ForestMap;
            IntDataMap2D climateMapData = mapRegion.ClimateMap;
            IntDataMap2D beachMapData = mapRegion.BeachMap;
            IntDataMap2D biomeMapData = mapRegion.BiomeMap;

            ushort[] rainHeightMap = sm.RainHeightMap;
            ushort[] terrainHeightMap = sm.WorldGenTerrainHeightMap;

            // Scaling factors
            int regionSize = api.WorldManager.RegionSize;
            // Chunks per region side; for example, a region size of 512 gives 16. The 32 is the
            // chunk width used throughout this method.
            int subPerRegion = regionSize / 32; // from constant in original code (32)

            // This chunk's position inside its region in chunk units; for example, chunkX 37 with
            // 16 chunks per region gives 5.
            int xOffset = chunkX % subPerRegion;
            int zOffset = chunkZ % subPerRegion;

            // Map cells per chunk for each region map, used to turn xOffset and zOffset into map
            // coordinates.
            float forestSizeDiv = climateMapData.InnerSize / (float)subPerRegion;
            float climateSizeDiv = forestMapData.InnerSize / (float)subPerRegion;
            float beachSizeDiv = beachMapData.InnerSize / (float)subPerRegion;

            // Precompute per-chunk-bilinear corner values for climate & fertility
            int fert00 = forestMapData.GetUnpaddedInt((int)(xOffset * climateSizeDiv), (int)(zOffset * climateSizeDiv));
            // Together with fert00, these read the forest map at the four corners of this chunk's
            // footprint. With 2 cells per chunk and xOffset 5, the x coordinates are 10 and 12.
            // Each column later blends bilinearly between these corners.
            int fert10 = forestMapData.GetUnpaddedInt((int)(xOffset * climateSizeDiv + climateSizeDiv), (int)(zOffset * climateSizeDiv));
            int fert01 = forestMapData.GetUnpaddedInt((int)(xOffset * climateSizeDiv), (int)(zOffset * climateSizeDiv + climateSizeDiv));
            int fert11 = forestMapData.GetUnpaddedInt((int)(xOffset * climateSizeDiv + climateSizeDiv), (int)(zOffset * climateSizeDiv + climateSizeDiv));

            // Beach strength at the same four chunk corners; it is blended per column only when a
            // beach is generated.
            int beach00 = beachMapData.GetUnpaddedInt((int)(xOffset * beachSizeDiv), (int)(zOffset * beachSizeDiv));
            int beach10 = beachMapData.GetUnpaddedInt((int)(xOffset * beachSizeDiv + beachSizeDiv), (int)(zOffset * beachSizeDiv));
            int beach01 = beachMapData.GetUnpaddedInt((int)(xOffset * beachSizeDiv), (int)(zOffset * beachSizeDiv + beachSizeDiv));
            int beach11 = beachMapData.GetUnpaddedInt((int)(xOffset * beachSizeDiv + beachSizeDiv), (int)(zOffset * beachSizeDiv + beachSizeDiv));

            // River distance (only if rivers mod loaded)
            ushort[] riverDistanceMapData = null;
            // The riverDistance moddata is read only when the rivers mod is present; otherwise
            // uplift is never scaled by river distance.
            if (WatershedsMod.IsRiversLoaded)
            {
                riverDistanceMapData = sm.GetModdata<ushort[]>("riverDistance");
            }

            // Optional coastal blend corners
            int coastalMapData_00 = 0, coastalMapData_10 = 0, coastalMapData_01 = 0, coastalMapData_11 = 0;
            // The corners stay 0 when the coastal effect is off or no coastal generator exists, so
            // the coastal value published for each column is then 0.
            if (WatershedsConfigAccess.ENABLE_COASTAL_MAP_EFFECT 
                && WatershedsMod.Instance?.CoastalGenerator != null)
            {
                int blurRadius = WatershedsConfigAccess.COASTAL_MAP_BLUR_RADIUS;
                // Region index, derived from the chunk coordinates by integer division by the
                // chunks per region.
                MapCoordinate regionCoord = new(chunkX / subPerRegion, chunkZ / subPerRegion);

                // The coastal map comes from a cache keyed by region and is built from the coastal
                // generator with the configured blur radius at the ocean map scale.
                IntDataMap2D dataMap2D = ThreadSafeRegionCache.GetRegionMap(
                    regionCoord,
                    api.WorldManager.RegionSize,
                    blurRadius,
                    TerraGenConfig.oceanMapScale,
                    WatershedsMod.Instance.CoastalGenerator,
                    "coastal");

                // Coastal map cells per chunk, used for the same four-corner sampling as the
                // forest and beach maps.
                float coastalDiv = dataMap2D.InnerSize / (float)subPerRegion;

                coastalMapData_00 = dataMap2D.GetUnpaddedInt((int)(xOffset * coastalDiv), (int)(zOffset * coastalDiv));
                coastalMapData_10 = dataMap2D.GetUnpaddedInt((int)(xOffset * coastalDiv + coastalDiv), (int)(zOffset * coastalDiv));
                coastalMapData_01 = dataMap2D.GetUnpaddedInt((int)(xOffset * coastalDiv), (int)(zOffset * coastalDiv + coastalDiv));
                coastalMapData_11 = dataMap2D.GetUnpaddedInt((int)(xOffset * coastalDiv + coastalDiv), (int)(zOffset * coastalDiv + coastalDiv));
            }

            // Resolve stream intersections once (thread-static reuse lists)
            var smallMaps = ts_smallStreamMaps ?? (ts_smallStreamMaps = new List<SmallStreamMap>(8));
            // The lists belong to the current thread and are cleared at the start of every call,
            // so maps from a previous chunk never leak in; they are filled and read only within
            // this call.
            var largeMaps = ts_largeStreamMaps ?? (ts_largeStreamMaps = new List<LargeStreamMap>(8));
            smallMaps.Clear();
            largeMaps.Clear();

            // The lifted comparison is false when any link in the chain is null, so a missing
            // intersection record counts as no streams.
            bool hasSmallStreams = threadLocalChunkIntersections?.StreamsInfluencingThisChunk?.Value?.Count > 0;
            bool hasLargeStreams = threadLocalLargeChunkIntersections?.LargeStreamsInfluencingThisChunk?.Value?.Count > 0;

            // Only stream maps already in the cache are used; coordinates whose map is not cached
            // are skipped without any message.
            if (hasSmallStreams && watershedGeneration != null)
            {
                foreach (var coord in threadLocalChunkIntersections!.StreamsInfluencingThisChunk.Value)
                {
                    var map = watershedGeneration.chunkStorage.TryGetCachedStreamMap(coord);
                    if (map != null) smallMaps.Add(map);
                }
            }
            if (hasLargeStreams && watershedGeneration != null)
            {
                foreach (var coord in threadLocalLargeChunkIntersections!.LargeStreamsInfluencingThisChunk.Value)
                {
                    var largeMap = watershedGeneration.chunkStorage.TryGetCachedLargeStreamMap(coord);
                    if (largeMap != null) largeMaps.Add(largeMap);
                }
            }

            // A single BlockPos is reused for every column: X and Z are reset per column, and Y is
            // set just before PutLayers.
            var pos = new BlockPos(0);

            // Main loops
            for (int lx = 0; lx < 32; lx++)
            {
                for (int lz = 0; lz < 32; lz++)
                {
                    // World block coordinates of the column; Y starts at 1 and is replaced by the
                    // rain height before layering.
                    pos.Set(chunkX * 32 + lx, 1, chunkZ * 32 + lz);

                    int biome = 0;
                    if (biomeMapData != null)
                    {
                        // Biome is read per column from a single map cell, not blended like
                        // climate and forest.
                        float subPerRegionToClimateMapScale = biomeMapData.InnerSize / (float)subPerRegion;
                        biome = biomeMapData.GetUnpaddedInt(
                            (int)(xOffset * subPerRegionToClimateMapScale + lx / 32f * subPerRegionToClimateMapScale),
                            (int)(zOffset * subPerRegionToClimateMapScale + lz / 32f * subPerRegionToClimateMapScale));
                    }

                    // Distortion
                    double distx = distort2dx.Noise(pos.X, pos.Z);
                    double distz = distort2dz.Noise(pos.X, pos.Z);

                    // Vertical jitter for the climate lookups, taken from the x distortion noise
                    // and scaled down by 5.
                    int posyOffs = (int)(distx / 5);

                    // MurmurHash3 divided by int.MaxValue lies roughly in -1..1. Adding 1 gives
                    // 0..2, so the result spans about 0 to twice the transition size and varies
                    // per block position.
                    double posRand = (GameMath.MurmurHash3(pos.X, 1, pos.Z) / (double)int.MaxValue + 1) * transitionSize;

                    // Height lookup guarded by array length
                    int arrayIndex = lz * 32 + lx;
                    // The index is lz * 32 + lx, at most 1023; if the map is shorter, an error is
                    // logged and only this column is skipped.
                    if ((uint)arrayIndex >= (uint)rainHeightMap.Length)
                    {
                        // Fallback safety: skip this column
                        api.Logger.Error($"[Watersheds] Array bounds violation: index {arrayIndex} out of range [0, {rainHeightMap.Length})");
                        continue;
                    }
                    int rainy = rainHeightMap[arrayIndex];

                    // Columns whose rain height already reaches the map height get no layers,
                    // beach, grass or stream uplift.
                    if (rainy < mapHeight)
                    {
                        // Climate sample (bilerp)
                        int climateUpLeft = climateMapData.GetUnpaddedColorLerped(
                            xOffset * forestSizeDiv + forestSizeDiv * (lx + (float)distx) / 32f,
                            zOffset * forestSizeDiv + forestSizeDiv * (lz + (float)distz) / 32f);

                        // The climate value packs temperature in bits 16–23 and rainfall in bits
                        // 8–15.
                        int unscaledTemp = (climateUpLeft >> 16) & 0xff;
                        // Temperature is adjusted by the column's height relative to sea level
                        // plus the jitter.
                        float temp = Climate.GetScaledAdjustedTemperatureFloat(unscaledTemp, rainy - WatershedsMod.SeaLevel + posyOffs);
                        float tempRel = Climate.GetAdjustedTemperature(unscaledTemp, rainy - WatershedsMod.SeaLevel + posyOffs) / 255f;

                        float rainRel = Climate.GetRainFall((climateUpLeft >> 8) & 0xff, rainy + posyOffs) / 255f;
                        // Forest density is blended bilinearly from the four chunk-corner values
                        // by the column's position inside the chunk, then scaled to 0..1.
                        float forestRel = GameMath.BiLerp(fert00, fert10, fert01, fert11, lx / 32f, lz / 32f) / 255f;

                        // Stream processing
                        int terrainY = rainy;
                        // terrainY keeps the rain height from before any uplift; beach and grass
                        // placement use it rather than the raised height.
                        int arrayIdx = lz * 32 + lx;
                        if ((uint)arrayIdx >= (uint)terrainHeightMap.Length)
                        {
                            api.Logger.Error($"[Watersheds] WorldGenTerrainHeightMap bounds violation: index {arrayIdx}");
                            continue;
                        }
                        // This is the Y of the top terrain block. Division and remainder by 32
                        // pick the chunk within the column and the layer inside it; for example,
                        // 70 gives chunk 2, layer 6.
                        int initialTerrainHeight = terrainHeightMap[arrayIdx];

                        int currentChunkIndex = initialTerrainHeight / 32;
                        int currentLocalIndex = initialTerrainHeight % 32;

                        // The block index inside a 32³ chunk is (y * 32 + z) * 32 + x.
                        int topBlockPosition = (32 * currentLocalIndex + lz) * 32 + lx;
                        // The top block id is reused later, both to fill uplifted blocks and as
                        // the rock passed to GenBeach.
                        int topBlockRockId = chunks[currentChunkIndex].Data.GetBlockIdUnsafe(topBlockPosition);
                        Block topBlock = api.World.Blocks[topBlockRockId];

                        // Only columns topped by stone or liquid go further; any other top
                        // material skips stream handling, layering, beach and grass for this
                        // column.
                        if (topBlock.BlockMaterial == EnumBlockMaterial.Stone || topBlock.BlockMaterial == EnumBlockMaterial.Liquid)
                        {
                            // These stay zero when no stream map covers the column, which makes
                            // the uplift target sea level and allows grass.
                            float bankAlpha = 0.0f, bedAlpha = 0.0f, totalHeightDisplacement = 0.0f;
                            WorldMapCoordinate worldPosCoord = new WorldMapCoordinate(pos.X, pos.Z);

                            // Across all small maps and then all large maps, the sample with the
                            // highest bank alpha wins, and its bed alpha and displacement come
                            // with it. When two samples have equal bank alpha, the earlier one is
                            // kept.
                            foreach (SmallStreamMap smallStreamMap in smallMaps)
                            {
                                // A null result means the column lies outside this map's area.
                                PixelMapCoordinate? pixelPos = smallStreamMap.coordinateTransformer.WorldToPixelCoordinate(worldPosCoord);
                                if (pixelPos.HasValue)
                                {
                                    StreamMapSample sample = smallStreamMap.SampleAtPoint(pixelPos.Value);
                                    if (sample.bankAlpha > bankAlpha)
                                    {
                                        bankAlpha = sample.bankAlpha;
                                        bedAlpha = sample.bedAlpha;
                                        totalHeightDisplacement = sample.totalHeightDisplacement;
                                    }
                                }
                            }
                            foreach (LargeStreamMap largeStreamMap in largeMaps)
                            {
                                PixelMapCoordinate? pixelPos = largeStreamMap.coordinateTransformer.WorldToPixelCoordinate(worldPosCoord);
                                if (pixelPos.HasValue)
                                {
                                    StreamMapSample sample = largeStreamMap.SampleAtPoint(pixelPos.Value);
                                    if (sample.bankAlpha > bankAlpha)
                                    {
                                        bankAlpha = sample.bankAlpha;
                                        bedAlpha = sample.bedAlpha;
                                        totalHeightDisplacement = sample.totalHeightDisplacement;
                                    }
                                }
                            }
                            
                            // Uplift applies only to terrain whose top is below sea level.
                            if (initialTerrainHeight < WatershedsMod.SeaLevel)
                            {
                                // Example: a displacement of 8 with bank alpha 0.5 gives 4 blocks,
                                // so the target is 4 below sea level; outside any stream, the
                                // target is sea level itself.
                                int displacementInBlocks = (int)(totalHeightDisplacement * bankAlpha);
                                int targetHeightDisplacement = WatershedsMod.SeaLevel - displacementInBlocks;
                                // Drier columns allow more uplift: rainRel 0.2 gives 12 blocks,
                                // and rainRel 0.5 or more gives 0.
                                float dynamicMaxUplift = Math.Max(0, (0.5f - rainRel) * 40);
                                
                                if (riverDistanceMapData != null)
                                {
                                    // A distance of 0 cancels uplift, values 1 to 10 scale it
                                    // linearly (5 gives half), and anything above 10 leaves it
                                    // unchanged.
                                    var distNum = riverDistanceMapData[arrayIdx];
                                    float distanceMultipler = distNum == 0 ? 0.0f
                                        : distNum > 10 ? 1.0f
                                        : distNum / 10.0f;
                                    dynamicMaxUplift *= distanceMultipler;
                                }
                                
                                // Uplift is the smaller of the climate limit and the gap to the
                                // target. When the terrain is already at or above the target, this
                                // is zero or negative and nothing is added. Trace: terrain 10
                                // below sea level, target 4 below, limit 12 gives 6 blocks.
                                int maxUpliftAboveNominal = (int)Math.Min(
                                    dynamicMaxUplift,
                                    targetHeightDisplacement - initialTerrainHeight);

                                if (arrayIdx >= 0 && arrayIdx < terrainHeightMap.Length)
                                {
                                    int tempTerrainHeight = terrainHeightMap[arrayIdx];
                                    // The new height is the old top plus the uplift minus one,
                                    // which is the Y of the highest filled block. Math.Max never
                                    // lowers the map, so a zero or negative uplift leaves it
                                    // unchanged. In the trace, the height rises from 10 below sea
                                    // level to 5 below.
                                    terrainHeightMap[arrayIdx] = (ushort)Math.Max(initialTerrainHeight + maxUpliftAboveNominal - 1, tempTerrainHeight);
                                }
                                else
                                {
                                    api.Logger.Error($"[Watersheds] Cannot update height map: index {arrayIdx} out of bounds");
                                }
                                
                                // Writes start at the old top Y itself. With an uplift of 6, the
                                // blocks from the old top through old top + 5 become top rock,
                                // matching the new height-map value.
                                while (maxUpliftAboveNominal-- > 0)
                                {
                                    currentChunkIndex = initialTerrainHeight / 32;
                                    currentLocalIndex = initialTerrainHeight % 32;

                                    topBlockPosition = (32 * currentLocalIndex + lz) * 32 + lx;
                                    IChunkBlocks chunkData = chunks[currentChunkIndex].Data;
                                    chunkData.SetBlockUnsafe(topBlockPosition, topBlockRockId);
                                    // Sets the fluid at each filled position to id 0, so the
                                    // raised blocks hold only rock.
                                    chunkData.SetFluid(topBlockPosition, 0);
                                    initialTerrainHeight++;
                                }
                            }
                            
                            // PutLayers starts from the rain height, which this method never
                            // changes, even after an uplift.
                            pos.Y = rainy;

                            // A second offset, sampled from the same x noise at mirrored
                            // coordinates and scaled by 4, replaces the climate jitter for
                            // PutLayers.
                            posyOffs = (int)(distort2dx.Noise(-pos.X, -pos.Z) / 4);
                            
                            // Coastal climate moderation
                            GenBlockLayersLoadBlockLayersPatch.CurrentCoastalLowlandValue = GameMath.BiLerp(
                                coastalMapData_00, coastalMapData_10, coastalMapData_01, coastalMapData_11,
                                lx / 32f, lz / 32f);

                            // CurrentCoastalLowlandValue is written just before this call on the
                            // same thread. If LoadBlockLayers runs during the call,
                            // GenBlockLayersLoadBlockLayersPatch therefore sees this column's
                            // blended coastal value.
                            int currentTerrainY = s_putLayers(
                                instance,
                                posRand, lx, lz, posyOffs, pos,
                                chunks, rainRel, temp, unscaledTemp,
                                rainHeightMap, biome);

                            // Beaches form only where the pre-uplift rain height is exactly one
                            // below sea level.
                            if (terrainY == WatershedsMod.SeaLevel - 1)
                            {
                                float beachRel = GameMath.BiLerp(beach00, beach10, beach01, beach11, lx / 32f, lz / 32f) / 255f;
                                s_genBeach(instance, lx, terrainY, lz, chunks, rainRel, temp, beachRel, topBlockRockId);
                            }

                            // Columns with any stream-bed weight get no tall grass.
                            if (bedAlpha == 0.0f)
                            {
                                s_placeTallGrass(instance, lx, terrainY, lz, chunks, rainRel, tempRel, temp, forestRel, biome);
                            }

                            int airBlockCountInChain = 0;
                            for (; currentTerrainY >= WatershedsMod.SeaLevel - 1; currentTerrainY--)
                            {
                                currentChunkIndex = currentTerrainY / 32;
                                currentLocalIndex = currentTerrainY % 32;

                                topBlockPosition = (32 * currentLocalIndex + lz) * 32 + lx;
                                int bid = chunks[currentChunkIndex].Data.GetBlockIdUnsafe(topBlockPosition);

                                if (bid == 0)
                                {
                                    airBlockCountInChain++;
                                }
                                else
                                {
                                    if (airBlockCountInChain >= 8)
                                    {
                                        break;
                                    }
                                    airBlockCountInChain = 0;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
