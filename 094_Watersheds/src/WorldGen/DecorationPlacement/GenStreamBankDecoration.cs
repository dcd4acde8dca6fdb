/*
 * Decorates stream banks and valleys during world generation: for each new chunk column near a
 * stream, it picks the columns whose stream-map alphas mark them as bank or valley and then places
 * plant patches and debris patches that suit the local climate. InitWorldGen must run first,
 * because it seeds the shared random generator and fills the plant and debris tables from the
 * block registry and config. OnChunkColumnGen then gathers bed, bank and valley alphas from the
 * small and large stream maps, reads temperature and rain from the region climate map, and hands
 * each chosen column to the patch generators. The patch generators share the random generator, the
 * world-gen block accessor and a set of occupied positions that is cleared once per chunk column,
 * so a chunk's output depends on the order of these calls.
 */
using System;
using System.Collections.Generic;
using Watersheds.Config;
using Watersheds.Patches;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.WatershedChunks;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.ServerMods;

namespace Watersheds.WorldGen.DecorationPlacement
{
    // This c# class takes the watershed generation and climate zone generator from the watersheds mod.
    // It spawns plants and debris near streams and tributaries using watershed data and climate data.
    public class GenStreamBankDecoration : ModStdWorldGen
    {
        /// <summary>
        /// Kept from StartServerSide and used later for the world seed, region size and block
        /// lookups.
        /// </summary>
        private ICoreServerAPI api;
        /// <summary>
        /// Seeded once in InitWorldGen and re-seeded from the chunk coordinates at the start of
        /// each chunk column, so every draw in the patch code depends on how many draws came before
        /// it in that chunk.
        /// </summary>
        private LCGRandom rand;
        /// <summary>
        /// Keyed by plant name; a plant whose block is missing from the registry never gets an
        /// entry, so it can never spawn.
        /// </summary>
        private Dictionary<string, PlantType> plantTypes = new Dictionary<string, PlantType>();
        /// <summary>
        /// Keyed by debris name; an entry exists only when at least one of its block variants was
        /// found.
        /// </summary>
        private Dictionary<string, DebrisType> debrisTypes = new Dictionary<string, DebrisType>();
        /// <summary>
        /// Set by the world-gen block accessor event; OnChunkColumnGen stops early while it is
        /// still null.
        /// </summary>
        private IWorldGenBlockAccessor blockAccessor;
        /// <summary>
        /// Positions already decorated in the current chunk column, shared by plant and debris
        /// patches so a later patch skips a spot an earlier one took; cleared at the start of each
        /// chunk column.
        /// </summary>
        private HashSet<BlockPos> placedVegetation = new HashSet<BlockPos>();

        /// <summary>
        /// Settings for one plant type, copied from config when the block is cached; temperature
        /// and rain limits are inclusive, and rain is on the 0 to 1 scale used by OnChunkColumnGen.
        /// </summary>
        private class PlantType
        {
            public string Name { get; set; }
            public int BlockId { get; set; }
            public float MinTemp { get; set; }
            public float MaxTemp { get; set; }
            public float MinRain { get; set; }
            public float MaxRain { get; set; }
            public float Weight { get; set; }
            public bool Enabled { get; set; }
            public int MinPatchSize { get; set; }
            public int MaxPatchSize { get; set; }
            public int PatchSpreadRadius { get; set; }
            /// <summary>
            /// Largest number of stacked liquid blocks TryPlacePlant accepts, counted from the
            /// placement cell upward.
            /// </summary>
            public int MaxUnderwaterDepth { get; set; }
            /// <summary>
            /// Realm bits taken from the block code, compared with the chunk's realm mask in
            /// GetValidPlantTypes.
            /// </summary>
            public int RealmMask { get; set; }
        }

        /// <summary>
        /// Settings for one debris type; several block variants can be held, and
        /// GenerateSingleDebrisPatch chooses among them.
        /// </summary>
        private class DebrisType
        {
            public string Name { get; set; }
            public int[] BlockIds { get; set; }
            public float Weight { get; set; }
            public bool Enabled { get; set; }
            public int MinPatchSize { get; set; }
            public int MaxPatchSize { get; set; }
            public int PatchSpreadRadius { get; set; }
            public float MinTemp { get; set; }
            public float MaxTemp { get; set; }
            public float MinRain { get; set; }
            public float MaxRain { get; set; }
        }

        /// <summary>
        /// The game starts world-gen systems in order of this value, so systems with lower values
        /// are started before this one.
        /// </summary>
        public override double ExecuteOrder() { return 0.65; }

        /// <summary>
        /// World generation runs only on the server, so the client never loads this system.
        /// </summary>
        public override bool ShouldLoad(EnumAppSide side) { return side == EnumAppSide.Server; }

        /// <summary>
        /// Stores the API and, unless the watershed model is switched off or the decoration pass is
        /// disabled, hooks world-gen init, the terrain-features pass for the standard world type
        /// and the block accessor event.
        /// </summary>
        public override void StartServerSide(ICoreServerAPI api)
        {
            // The API is stored before the early returns, so it is set even when no handlers are
            // registered.
            this.api = api;

            if (WatershedsMod.DISABLE_WATERSHED_MODEL) { return; }

            if (TerraGenConfig.DoDecorationPass)
            {
                api.Event.InitWorldGenerator(InitWorldGen, "standard");
                api.Event.ChunkColumnGeneration(OnChunkColumnGen, EnumWorldGenPass.TerrainFeatures, "standard");
                api.Event.GetWorldgenBlockAccessor(OnWorldGenBlockAccessor);
            }
        }

        /// <summary>
        /// Keeps the accessor the chunk provider hands out; every read and write made during
        /// placement goes through it.
        /// </summary>
        private void OnWorldGenBlockAccessor(IChunkProviderThread chunkProvider)
        {
            blockAccessor = chunkProvider.GetBlockAccessor(true);
        }

        /// <summary>
        /// Runs once when the standard world generator starts, before any chunk column is
        /// generated.
        /// </summary>
        public void InitWorldGen()
        {
            base.LoadGlobalConfig(api);
            // Adds a fixed offset to the world seed so this generator's random sequence differs
            // from others seeded with the bare world seed.
            rand = new LCGRandom(api.WorldManager.Seed + 42);

            // Cache block IDs for plants
            CacheWaterPlantBlockIds();
            CacheDebrisBlockIds();
        }

        /// <summary>
        /// Looks up each of the four tall plants by block code and, for each one that exists,
        /// builds a PlantType from its config values and realm mask; this method checks no value
        /// ranges.
        /// </summary>
        private void CacheWaterPlantBlockIds()
        {
            // Cache cattail block
            var cattailBlock = api.World.GetBlock(new AssetLocation("tallplant-coopersreed-land-normal-free"));
            // A missing block leaves cattails out of the table, and the plant is skipped without
            // an error.
            if (cattailBlock != null)
            {
                plantTypes["cattail"] = new PlantType
                {
                    Name = "cattail",
                    BlockId = cattailBlock.BlockId,
                    MinTemp = WatershedsConfigAccess.STREAMBANK_CATTAILS_MIN_TEMP,
                    MaxTemp = WatershedsConfigAccess.STREAMBANK_CATTAILS_MAX_TEMP,
                    MinRain = WatershedsConfigAccess.STREAMBANK_CATTAILS_MIN_RAIN,
                    MaxRain = WatershedsConfigAccess.STREAMBANK_CATTAILS_MAX_RAIN,
                    Weight = WatershedsConfigAccess.STREAMBANK_CATTAILS_WEIGHT,
                    Enabled = WatershedsConfigAccess.STREAMBANK_CATTAILS_ENABLED,
                    MinPatchSize = WatershedsConfigAccess.STREAMBANK_CATTAILS_MIN_PATCH_SIZE,
                    MaxPatchSize = WatershedsConfigAccess.STREAMBANK_CATTAILS_MAX_PATCH_SIZE,
                    PatchSpreadRadius = WatershedsConfigAccess.STREAMBANK_CATTAILS_PATCH_SPREAD_RADIUS,
                    MaxUnderwaterDepth = WatershedsConfigAccess.STREAMBANK_CATTAILS_MAX_UNDERWATER_DEPTH,
                    RealmMask = BiomesCompatibility.GetBlockRealmMask(cattailBlock.Code.Path)
                };
            }

            // Cache papyrus block
            var papyrusBlock = api.World.GetBlock(new AssetLocation("tallplant-papyrus-land-normal-free"));
            // A missing papyrus block leaves papyrus out of the table.
            if (papyrusBlock != null)
            {
                plantTypes["papyrus"] = new PlantType
                {
                    Name = "papyrus",
                    BlockId = papyrusBlock.BlockId,
                    MinTemp = WatershedsConfigAccess.STREAMBANK_PAPYRUS_MIN_TEMP,
                    MaxTemp = WatershedsConfigAccess.STREAMBANK_PAPYRUS_MAX_TEMP,
                    MinRain = WatershedsConfigAccess.STREAMBANK_PAPYRUS_MIN_RAIN,
                    MaxRain = WatershedsConfigAccess.STREAMBANK_PAPYRUS_MAX_RAIN,
                    Weight = WatershedsConfigAccess.STREAMBANK_PAPYRUS_WEIGHT,
                    Enabled = WatershedsConfigAccess.STREAMBANK_PAPYRUS_ENABLED,
                    MinPatchSize = WatershedsConfigAccess.STREAMBANK_PAPYRUS_MIN_PATCH_SIZE,
                    MaxPatchSize = WatershedsConfigAccess.STREAMBANK_PAPYRUS_MAX_PATCH_SIZE,
                    PatchSpreadRadius = WatershedsConfigAccess.STREAMBANK_PAPYRUS_PATCH_SPREAD_RADIUS,
                    MaxUnderwaterDepth = WatershedsConfigAccess.STREAMBANK_PAPYRUS_MAX_UNDERWATER_DEPTH,
                    RealmMask = BiomesCompatibility.GetBlockRealmMask(papyrusBlock.Code.Path)
                };
            }

            // Cache tule block
            var tuleBlock = api.World.GetBlock(new AssetLocation("tallplant-tule-land-normal-free"));
            // A missing tule block leaves tule out of the table.
            if (tuleBlock != null)
            {
                plantTypes["tule"] = new PlantType
                {
                    Name = "tule",
                    BlockId = tuleBlock.BlockId,
                    MinTemp = WatershedsConfigAccess.STREAMBANK_TULE_MIN_TEMP,
                    MaxTemp = WatershedsConfigAccess.STREAMBANK_TULE_MAX_TEMP,
                    MinRain = WatershedsConfigAccess.STREAMBANK_TULE_MIN_RAIN,
                    MaxRain = WatershedsConfigAccess.STREAMBANK_TULE_MAX_RAIN,
                    Weight = WatershedsConfigAccess.STREAMBANK_TULE_WEIGHT,
                    Enabled = WatershedsConfigAccess.STREAMBANK_TULE_ENABLED,
                    MinPatchSize = WatershedsConfigAccess.STREAMBANK_TULE_MIN_PATCH_SIZE,
                    MaxPatchSize = WatershedsConfigAccess.STREAMBANK_TULE_MAX_PATCH_SIZE,
                    PatchSpreadRadius = WatershedsConfigAccess.STREAMBANK_TULE_PATCH_SPREAD_RADIUS,
                    MaxUnderwaterDepth = WatershedsConfigAccess.STREAMBANK_TULE_MAX_UNDERWATER_DEPTH,
                    RealmMask = BiomesCompatibility.GetBlockRealmMask(tuleBlock.Code.Path)
                };
            }

            // Cache brownsedge block
            var brownsedgeBlock = api.World.GetBlock(new AssetLocation("tallplant-brownsedge-land-normal-free"));
            // A missing brown sedge block leaves brown sedge out of the table.
            if (brownsedgeBlock != null)
            {
                plantTypes["brownsedge"] = new PlantType
                {
                    Name = "brownsedge",
                    BlockId = brownsedgeBlock.BlockId,
                    MinTemp = WatershedsConfigAccess.STREAMBANK_BROWNSEDGE_MIN_TEMP,
                    MaxTemp = WatershedsConfigAccess.STREAMBANK_BROWNSEDGE_MAX_TEMP,
                    MinRain = WatershedsConfigAccess.STREAMBANK_BROWNSEDGE_MIN_RAIN,
                    MaxRain = WatershedsConfigAccess.STREAMBANK_BROWNSEDGE_MAX_RAIN,
                    Weight = WatershedsConfigAccess.STREAMBANK_BROWNSEDGE_WEIGHT,
                    Enabled = WatershedsConfigAccess.STREAMBANK_BROWNSEDGE_ENABLED,
                    MinPatchSize = WatershedsConfigAccess.STREAMBANK_BROWNSEDGE_MIN_PATCH_SIZE,
                    MaxPatchSize = WatershedsConfigAccess.STREAMBANK_BROWNSEDGE_MAX_PATCH_SIZE,
                    PatchSpreadRadius = WatershedsConfigAccess.STREAMBANK_BROWNSEDGE_PATCH_SPREAD_RADIUS,
                    MaxUnderwaterDepth = WatershedsConfigAccess.STREAMBANK_BROWNSEDGE_MAX_UNDERWATER_DEPTH,
                    RealmMask = BiomesCompatibility.GetBlockRealmMask(brownsedgeBlock.Code.Path)
                };
            }
        }

        /// <summary>
        /// Collects whichever variants of each debris kind exist in the block registry and
        /// registers the kind only when at least one was found.
        /// </summary>
        private void CacheDebrisBlockIds()
        {
            // Cache driftwood blocks
            var driftwoodBlockIds = new List<int>();
            // Variants are kept in the order found, so a missing name moves the later ones down by
            // one index.
            var driftwoodNames = new[] { "flotsam-driftwood-1", "flotsam-driftwood-2", "flotsam-driftwood-3", "flotsam-driftwood-4" };

            foreach (var name in driftwoodNames)
            {
                var block = api.World.GetBlock(new AssetLocation(name));
                if (block != null)
                {
                    driftwoodBlockIds.Add(block.BlockId);
                }
            }

            // With no variant found, driftwood gets no entry and is never placed.
            if (driftwoodBlockIds.Count > 0)
            {
                debrisTypes["driftwood"] = new DebrisType
                {
                    Name = "driftwood",
                    BlockIds = driftwoodBlockIds.ToArray(),
                    Weight = WatershedsConfigAccess.STREAMBANK_DRIFTWOOD_WEIGHT,
                    Enabled = WatershedsConfigAccess.STREAMBANK_DRIFTWOOD_ENABLED,
                    MinPatchSize = WatershedsConfigAccess.STREAMBANK_DRIFTWOOD_MIN_PATCH_SIZE,
                    MaxPatchSize = WatershedsConfigAccess.STREAMBANK_DRIFTWOOD_MAX_PATCH_SIZE,
                    PatchSpreadRadius = WatershedsConfigAccess.STREAMBANK_DRIFTWOOD_PATCH_SPREAD_RADIUS,
                    MinTemp = WatershedsConfigAccess.STREAMBANK_DRIFTWOOD_MIN_TEMP,
                    MaxTemp = WatershedsConfigAccess.STREAMBANK_DRIFTWOOD_MAX_TEMP,
                    MinRain = WatershedsConfigAccess.STREAMBANK_DRIFTWOOD_MIN_RAIN,
                    MaxRain = WatershedsConfigAccess.STREAMBANK_DRIFTWOOD_MAX_RAIN
                };
            }

            // Cache rotten log blocks
            var rottenlogBlockIds = new List<int>();
            // The order matters: GenerateSingleDebrisPatch picks line ends by index, index 0 for
            // the last log and index 2 for the first when all three exist.
            var rottenlogNames = new[] { "rottenlog-east", "rottenlog-mid", "rottenlog-west" };

            foreach (var name in rottenlogNames)
            {
                var block = api.World.GetBlock(new AssetLocation(name));
                if (block != null)
                {
                    rottenlogBlockIds.Add(block.BlockId);
                }
            }

            // With no variant found, rotten logs get no entry and are never placed.
            if (rottenlogBlockIds.Count > 0)
            {
                debrisTypes["rottenlog"] = new DebrisType
                {
                    Name = "rottenlog",
                    BlockIds = rottenlogBlockIds.ToArray(),
                    Weight = WatershedsConfigAccess.STREAMBANK_ROTTENLOG_WEIGHT,
                    Enabled = WatershedsConfigAccess.STREAMBANK_ROTTENLOG_ENABLED,
                    MinPatchSize = WatershedsConfigAccess.STREAMBANK_ROTTENLOG_MIN_PATCH_SIZE,
                    MaxPatchSize = WatershedsConfigAccess.STREAMBANK_ROTTENLOG_MAX_PATCH_SIZE,
                    PatchSpreadRadius = WatershedsConfigAccess.STREAMBANK_ROTTENLOG_PATCH_SPREAD_RADIUS,
                    MinTemp = WatershedsConfigAccess.STREAMBANK_ROTTENLOG_MIN_TEMP,
                    MaxTemp = WatershedsConfigAccess.STREAMBANK_ROTTENLOG_MAX_TEMP,
                    MinRain = WatershedsConfigAccess.STREAMBANK_ROTTENLOG_MIN_RAIN,
                    MaxRain = WatershedsConfigAccess.STREAMBANK_ROTTENLOG_MAX_RAIN
                };
            }
        }

        /// <summary>
        /// Handles one chunk column in the terrain-features pass: it leaves the column alone unless
        /// the mod, config, stream data and accessor are all ready and a stream touches the chunk,
        /// and otherwise tests all 32 by 32 columns and places patches where the alphas allow.
        /// </summary>
        private void OnChunkColumnGen(IChunkColumnGenerateRequest request)
        {
            var instance = WatershedsMod.Instance;
            // The mod instance or its config can still be missing at this point; the column is
            // then left undecorated and not retried here.
            if (instance == null || WatershedsConfigAccess.InstanceOrNull == null)
            {
                return;
            }

            if (!WatershedsConfigAccess.STREAMBANK_VEGETATION_ENABLED)
            {
                return;
            }

            var watershedGeneration = instance.watershedGeneration;
            var blockAccessor = this.blockAccessor;
            var climateZoneGenerator = instance.ClimateZoneGenerator;

            if (watershedGeneration == null || blockAccessor == null || climateZoneGenerator == null)
            {
                return;
            }

            int chunkX = request.ChunkX;
            int chunkZ = request.ChunkZ;
            var chunkCoord = new SmallChunkMapCoordinate(chunkX, chunkZ);
            // Integer division maps the chunk to its region, which selects the climate map tile.
            var regionCoord = new MapCoordinate(chunkCoord.X / Vintagestory.Server.MagicNum.ChunkRegionSizeInChunks, chunkCoord.Z / Vintagestory.Server.MagicNum.ChunkRegionSizeInChunks);

            // Check for streams influencing this chunk (both small and large)
            var smallWatershedChunk = watershedGeneration.EnsureSmallChunkToCeiling(chunkCoord.X, chunkCoord.Z);
            var largeChunkCoord = chunkCoord.ToLargeChunkCoordinate();
            var largeWatershedChunk = watershedGeneration.EnsureLargeChunkToCeiling(largeChunkCoord.X, largeChunkCoord.Z);

            // Null-conditional access makes a missing chunk, list or value count as "no streams"
            // rather than fail.
            bool hasSmallStreams = smallWatershedChunk?.StreamsInfluencingThisChunk?.Value?.Count > 0;
            bool hasLargeStreams = largeWatershedChunk?.LargeStreamsInfluencingThisChunk?.Value?.Count > 0;

            if (!hasSmallStreams && !hasLargeStreams)
            {
                return; // No streams nearby
            }

            // Opens a new column on the accessor before any block in it is read or written.
            blockAccessor.BeginColumn();

            // Get climate data
            var climateMap = Mapping.ThreadSafeRegionCache.GetRegionMap(
                regionCoord,
                api.WorldManager.RegionSize,
                2,
                TerraGenConfig.climateMapScale,
                climateZoneGenerator,
                "climate"
            );

            // Clearing here means only positions decorated in this chunk column block later
            // patches, not those from neighbouring columns.
            placedVegetation.Clear();
            // Re-seeding from the chunk coordinates makes placement in a chunk the same whenever
            // the chunk is generated with the same world seed.
            rand.InitPositionSeed(chunkX, chunkZ);

            // Get heightmap for the chunk
            var terrainHeightMap = request.Chunks[0]?.MapChunk?.WorldGenTerrainHeightMap;
            // Without a terrain heightmap there is no surface height to work from, so nothing is
            // placed.
            if (terrainHeightMap == null) return;

            // Get realm mask for this chunk
            int chunkRealmMask = BiomesCompatibility.GetChunkRealmMask(request.Chunks[0]?.MapChunk);

            // Iterate through chunk columns to generate plants near streams/tributaries
            for (int chunkColX = 0; chunkColX < GlobalConstants.ChunkSize; chunkColX++)
            {
                for (int chunkColZ = 0; chunkColZ < GlobalConstants.ChunkSize; chunkColZ++)
                {
                    // Turns the local column index into world coordinates; for example chunk 3,
                    // column 5 gives 3 * 32 + 5 = 101.
                    int worldX = chunkX * GlobalConstants.ChunkSize + chunkColX;
                    int worldZ = chunkZ * GlobalConstants.ChunkSize + chunkColZ;

                    // Get alpha values for streams, bank, and valley from both small and large chunks
                    var (bedAlpha, bankAlpha, valleyAlpha, nearestStreamPoint) = GetStreamAlphas(worldX, worldZ, smallWatershedChunk, largeWatershedChunk, watershedGeneration);

                    // Condition: (bankAlpha > 0.1 or valleyAlpha > 0.75) and bedAlpha < 0.4
                    bool shouldPlacePlants = (bankAlpha > 0.1f || valleyAlpha > 0.75f) && bedAlpha < 0.4f;

                    if (shouldPlacePlants)
                    {
                        // Get position and climate data
                        int posY = terrainHeightMap[chunkColZ * GlobalConstants.ChunkSize + chunkColX];

                        // Check if terrain is too high above the nearest stream point's water level
                        if (nearestStreamPoint != null)
                        {
                            int nearestFlowPointWaterHeight = GetWaterHeightAtNearestStreamPoint(nearestStreamPoint.Value);
                            if (nearestFlowPointWaterHeight != int.MaxValue)
                            {
                                // For example a water height of 110 with an allowance of 3 rejects
                                // any column whose surface is above 113.
                                int maxAllowedHeight = nearestFlowPointWaterHeight + WatershedsConfigAccess.STREAMBANK_VEGETATION_MAX_HEIGHT_ABOVE_WATER;
                                if (posY > maxAllowedHeight)
                                {
                                    continue; // Terrain too high above water
                                }
                            }
                        }

                        // Region size in chunks; the climate map is scaled over this span.
                        int regionSize = api.WorldManager.RegionSize / GlobalConstants.ChunkSize;
                        // Climate map pixels per chunk, so a chunk's offset inside its region can
                        // be turned into map coordinates.
                        float lerpScale = (float)climateMap.InnerSize / (float)regionSize;
                        int lx = chunkX % regionSize;
                        int lz = chunkZ % regionSize;
                        // The lookup point is the chunk's offset in pixels plus the column's share
                        // of one chunk; if lerpScale were 2, chunk 3 and column 16 would sample x
                        // = 3 * 2 + 2 * 16 / 32 = 7.
                        int climateValue = climateMap.GetUnpaddedColorLerped(lx * lerpScale + lerpScale * chunkColX / 32f, lz * lerpScale + lerpScale * chunkColZ / 32f);
                        // The temperature byte sits in bits 16 to 23 and is adjusted for height
                        // above sea level, so higher banks read colder.
                        float temp = Climate.GetScaledAdjustedTemperatureFloat((climateValue >> 16) & 255, posY - WatershedsMod.SeaLevel);
                        // The rain byte sits in bits 8 to 15; dividing by 255 puts it on the 0 to
                        // 1 scale the plant and debris limits use.
                        float rainRel = Climate.GetRainFall((climateValue >> 8) & 255, posY) / 255f;

                        // The two flags split the earlier condition into its bank part and its
                        // valley part; either one or both can be true here.
                        bool canSpawnDryPlants = bankAlpha > 0.1f && bedAlpha < 0.4f;
                        bool canSpawnWaterPlants = valleyAlpha > 0.75f && bedAlpha < 0.4f;

                        // Looked up again so it can be passed on; int.MaxValue means the patch
                        // code applies no height cap.
                        int waterHeight = nearestStreamPoint != null ? GetWaterHeightAtNearestStreamPoint(nearestStreamPoint.Value) : int.MaxValue;

                        // Generate plant patches with varying density based on bank influence
                        GenerateVegetationPatches(worldX, posY, worldZ, temp, rainRel, canSpawnDryPlants, canSpawnWaterPlants, valleyAlpha, waterHeight, chunkRealmMask);

                        // Generate debris patches near streams/tributaries
                        if (canSpawnDryPlants)
                        {
                            // Debris is tried only on columns that meet the bank condition, not on
                            // those that qualified through the valley alone.
                            GenerateDebrisPatches(worldX, posY, worldZ, temp, rainRel, waterHeight);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Samples every stream map that influences this column, small ones first and then large
        /// ones, and keeps the largest bed, bank and valley alpha from each; the nearest stream
        /// point comes from whichever sample last raised the bank maximum, and all values stay zero
        /// and the point null when no map covers the column.
        /// </summary>
        private static (float bedAlpha, float bankAlpha, float valleyAlpha, WorldMapCoordinate? nearestStreamPoint) GetStreamAlphas(int worldX, int worldZ, SmallWatershedChunk watershedChunk, LargeWatershedChunk largeWatershedChunk, WatershedGeneration watershedGeneration)
        {
            float maxBedAlpha = 0f;
            float maxBankAlpha = 0f;
            float maxValleyAlpha = 0f;
            WorldMapCoordinate? nearestStreamPoint = null;
            var worldCoord = new WorldMapCoordinate(worldX, worldZ);

            // Check small chunks
            if (watershedChunk?.StreamsInfluencingThisChunk?.Value != null)
            {
                foreach (var chunkCoord in watershedChunk.StreamsInfluencingThisChunk.Value)
                {
                    // A stream map that is not cached is skipped, so it adds nothing to the
                    // maxima.
                    var streamMap = watershedGeneration.chunkStorage.TryGetCachedStreamMap(chunkCoord);
                    if (streamMap != null)
                    {
                        // Returns no value when the world position lies outside the map's pixel
                        // area, and that map is then skipped.
                        var pixelCoordNullable = streamMap.coordinateTransformer.WorldToPixelCoordinate(worldCoord);
                        if (pixelCoordNullable.HasValue)
                        {
                            var sample = streamMap.SampleAtPoint(pixelCoordNullable.Value);
                            if (sample.bedAlpha > maxBedAlpha)
                            {
                                maxBedAlpha = sample.bedAlpha;
                            }
                            if (sample.bankAlpha > maxBankAlpha)
                            {
                                maxBankAlpha = sample.bankAlpha;
                                // When a sample raises the bank maximum but has no curve point,
                                // the point from an earlier sample is kept.
                                if (sample.nearestPointOnCurveLine.HasValue)
                                {
                                    nearestStreamPoint = sample.nearestPointOnCurveLine.Value;
                                }
                            }
                            if (sample.valleyAlpha > maxValleyAlpha)
                            {
                                maxValleyAlpha = sample.valleyAlpha;
                            }
                        }
                    }
                }
            }

            // Check large chunks
            if (largeWatershedChunk?.LargeStreamsInfluencingThisChunk?.Value != null)
            {
                foreach (var largeChunkCoord in largeWatershedChunk.LargeStreamsInfluencingThisChunk.Value)
                {
                    // Try to get cached stream system for this large chunk to check validation
                    var cachedStreamSystem = watershedGeneration.chunkStorage.GetLargeStreamSystem(largeChunkCoord);
                    // If stream system exists, only use it if its validation is valid
                    if (cachedStreamSystem == null || cachedStreamSystem.Validation.Status == StreamSystem<LargeChunkMapCoordinate>.ValidToGenerate.OverrideType.Valid)
                    {
                        // Blocks on the asynchronous lookup until the map is available, since
                        // chunk generation here is synchronous.
                        var largeStreamMap = watershedGeneration.chunkStorage.GetCachedLargeStreamMapAsync((largeChunkCoord.X, largeChunkCoord.Z)).Result;
                        if (largeStreamMap != null)
                        {
                            var pixelCoordNullable = largeStreamMap.coordinateTransformer.WorldToPixelCoordinate(worldCoord);
                            if (pixelCoordNullable.HasValue)
                            {
                                var sample = largeStreamMap.SampleAtPoint(pixelCoordNullable.Value);
                                if (sample.bedAlpha > maxBedAlpha)
                                {
                                    maxBedAlpha = sample.bedAlpha;
                                }
                                if (sample.bankAlpha > maxBankAlpha)
                                {
                                    maxBankAlpha = sample.bankAlpha;
                                    if (sample.nearestPointOnCurveLine.HasValue)
                                    {
                                        nearestStreamPoint = sample.nearestPointOnCurveLine.Value;
                                    }
                                }
                                if (sample.valleyAlpha > maxValleyAlpha)
                                {
                                    maxValleyAlpha = sample.valleyAlpha;
                                }
                            }
                        }
                    }
                }
            }

            // Alphas are compared separately, so the three maxima can come from different streams.
            return (maxBedAlpha, maxBankAlpha, maxValleyAlpha, nearestStreamPoint);
        }

        /// <summary>
        /// Reads the rain heightmap value at the column of the given world point and returns it as
        /// the water height, or int.MaxValue when that chunk or its heightmap is not available to
        /// the accessor.
        /// </summary>
        private int GetWaterHeightAtNearestStreamPoint(WorldMapCoordinate nearestStreamPoint)
        {
            // Convert world coordinates to chunk coordinates
            int chunkX = nearestStreamPoint.X >> 5; // Divide by 32
            int chunkZ = nearestStreamPoint.Z >> 5; // Divide by 32
            // The mask keeps the position inside the chunk, 0 to 31, also for negative
            // coordinates; -1 gives 31.
            int localX = nearestStreamPoint.X & 31; // Modulo 32
            int localZ = nearestStreamPoint.Z & 31; // Modulo 32

            // Get the chunk and its rain water height map
            var chunk = blockAccessor.GetChunk(chunkX, 0, chunkZ);
            var rainHeightMap = chunk?.MapChunk?.RainHeightMap;

            if (rainHeightMap == null)
            {
                return int.MaxValue; // No height map available
            }

            // Get water height at the nearest stream point
            int heightMapIndex = localZ * GlobalConstants.ChunkSize + localX;
            return rainHeightMap[heightMapIndex];
        }

        /// <summary>
        /// For each plant type whose climate and realm fit, it draws once against the type's weight
        /// and on success grows one patch centred on this column; the two spawn flags gate the
        /// reed-like plants and brown sedge.
        /// </summary>
        private void GenerateVegetationPatches(int centerX, int centerY, int centerZ, float temp, float rainRel, bool canSpawnWaterPlants, bool canSpawnDryPlants, float valleyAlpha, int waterHeight, int chunkRealmMask)
        {
            // Determine valid plant types for this location
            var validPlantTypes = GetValidPlantTypes(temp, rainRel, chunkRealmMask);

            foreach (var plantType in validPlantTypes)
            {
                // Filter plants based on whether we can spawn water or dry plants
                if (plantType.Name is "cattail" or "papyrus" or "tule" && !canSpawnWaterPlants)
                    continue;
                // Brown sedge is allowed only while the canSpawnDryPlants parameter is true.
                if (plantType.Name == "brownsedge" && !canSpawnDryPlants)
                    continue;

                // Calculate if this plant should spawn based on weight and valley influence/chance
                float spawnChance = plantType.Weight;

                // Reduce brownsedge spawn chance based on valley influence
                if (plantType.Name == "brownsedge")
                {
                    // Brownsedge spawn chance is reduced by valley influence
                    // Higher valley alpha = higher brownsedge spawn chance
                    spawnChance *= Math.Clamp(valleyAlpha * valleyAlpha, 0f, 1f); // This ensures the influence is strongest when valley alpha is high
                }

                // A weight of 1 or more always passes this draw, and a weight of 0 or less never
                // does.
                float rand = (float)this.rand.NextFloat();
                if (rand < spawnChance)
                {
                    GenerateSinglePlantPatch(centerX, centerY, centerZ, plantType, waterHeight);
                }
            }
        }

        /// <summary>
        /// Picks a patch size between the type's bounds, tries the centre column first, then tries
        /// random columns within the spread radius until the size is reached or the attempt limit
        /// runs out; each success is recorded in placedVegetation.
        /// </summary>
        private void GenerateSinglePlantPatch(int centerX, int centerY, int centerZ, PlantType plantType, int waterHeight)
        {
            // Determine patch size (random within min-max)
            int patchSizeRange = plantType.MaxPatchSize - plantType.MinPatchSize + 1;
            // The bounds are inclusive; for minimum 2 and maximum 5 the range is 4, so the size is
            // 2 to 5.
            int patchSize = plantType.MinPatchSize + rand.NextInt(patchSizeRange);

            // Place plants around the center point
            int placedCount = 0;
            int attempts = 0;
            // The centre try is not counted, so a size of 3 gives the surrounding loop at most 12
            // tries, and every skipped or failed try still uses one of them.
            int maxAttempts = patchSize * 4; // Try up to 4x patch size for valid placements

            // Try to place first plant at center
            if (TryPlacePlant(centerX, centerY, centerZ, plantType.BlockId, plantType.MaxUnderwaterDepth))
            {
                placedCount++;
                placedVegetation.Add(new BlockPos(centerX, centerY, centerZ));
            }

            // Place remaining plants around center based on spread radius
            while (placedCount < patchSize && attempts < maxAttempts)
            {
                attempts++;

                // Random position within radius
                int offsetX = rand.NextInt(plantType.PatchSpreadRadius * 2 + 1) - plantType.PatchSpreadRadius;
                int offsetZ = rand.NextInt(plantType.PatchSpreadRadius * 2 + 1) - plantType.PatchSpreadRadius;

                int plantX = centerX + offsetX;
                int plantZ = centerZ + offsetZ;
                var plantPos = new BlockPos(plantX, centerY, plantZ);

                // Skip if already has vegetation here
                if (placedVegetation.Contains(plantPos))
                    continue;

                // Check if terrain is too high above the nearest stream point's water level
                int chunkX = plantX >> 5;
                int chunkZ = plantZ >> 5;
                int localX = plantX & 31;
                int localZ = plantZ & 31;

                var mapChunk = blockAccessor.GetChunk(chunkX, 0, chunkZ) as IServerChunk;
                var terrainHeightMap = mapChunk?.MapChunk?.WorldGenTerrainHeightMap;

                // When the accessor cannot supply that chunk's heightmap, the try is used up
                // without placing anything.
                if (terrainHeightMap != null)
                {
                    int posY = terrainHeightMap[localZ * GlobalConstants.ChunkSize + localX];

                    // Check height restriction
                    if (waterHeight != int.MaxValue)
                    {
                        int maxAllowedHeight = waterHeight + WatershedsConfigAccess.STREAMBANK_VEGETATION_MAX_HEIGHT_ABOVE_WATER;
                        if (posY > maxAllowedHeight)
                        {
                            continue; // Terrain too high above water
                        }
                    }

                    // Try to place the plant
                    if (TryPlacePlant(plantX, posY, plantZ, plantType.BlockId, plantType.MaxUnderwaterDepth))
                    {
                        placedCount++;
                        placedVegetation.Add(new BlockPos(plantX, posY, plantZ));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the enabled plant types whose realm mask fits the chunk and whose inclusive
        /// temperature and rain limits contain the given values, in the dictionary's own order.
        /// </summary>
        private List<PlantType> GetValidPlantTypes(float temp, float rainRel, int chunkRealmMask)
        {
            var validPlants = new List<PlantType>();

            foreach (var plantType in plantTypes.Values)
            {
                if (plantType.Enabled &&
                    BiomesCompatibility.IsRealmAllowed(chunkRealmMask, plantType.RealmMask) &&
                    temp >= plantType.MinTemp && temp <= plantType.MaxTemp &&
                    rainRel >= plantType.MinRain && rainRel <= plantType.MaxRain)
                {
                    validPlants.Add(plantType);
                }
            }

            return validPlants;
        }

        /// <summary>
        /// Finds a cell for the plant at column (x, z) around surface height y: above y when y is
        /// soil-like and y + 1 can be replaced, otherwise at y when y can be replaced and y - 1 is
        /// soil-like; it then rejects the cell if too many liquid blocks stack from it upward, and
        /// sets the block when the checks pass.
        /// </summary>
        private bool TryPlacePlant(int x, int y, int z, int plantBlockId, int maxUnderwaterDepth)
        {
            var blockAtPlantPos = blockAccessor.GetBlock(new BlockPos(x, y, z));
            var blockAbove = blockAccessor.GetBlock(new BlockPos(x, y + 1, z));
            var blockBelow = blockAccessor.GetBlock(new BlockPos(x, y - 1, z));

            // Try to place on surface first
            int actualY = -1;
            // Null blocks leave actualY at -1, so the placement fails.
            if (blockAtPlantPos != null && blockAbove != null)
            {
                // Try to place at surface level (y+1)
                if (blockAbove.Replaceable >= 6000 &&
                    (blockAtPlantPos.Fertility > 0 || blockAtPlantPos.BlockMaterial == EnumBlockMaterial.Soil || blockAtPlantPos.BlockMaterial == EnumBlockMaterial.Sand))
                {
                    actualY = y + 1;
                }
                // Try to place one block below (submerged/shallow water)
                else if (blockAtPlantPos.Replaceable >= 6000 && blockBelow != null &&
                         (blockBelow.Fertility > 0 || blockBelow.BlockMaterial == EnumBlockMaterial.Soil || blockBelow.BlockMaterial == EnumBlockMaterial.Sand))
                {
                    actualY = y;
                }
            }

            if (actualY == -1)
            {
                return false; // No suitable placement location
            }

            // Check water depth restrictions
            int actualUnderwaterDepth = 0;
            // Counts liquid blocks going up from the placement cell and stops at the first other
            // or missing block, with at most 10; for example two water blocks with air above give
            // a depth of 2.
            for (int depth = actualY; depth < actualY + 10; depth++) // Check up to 10 blocks deep
            {
                Block waterBlock = blockAccessor.GetBlock(new BlockPos(x, depth, z));
                if (waterBlock == null || !waterBlock.IsLiquid())
                {
                    break;
                }

                actualUnderwaterDepth++;
            }

            // A limit of 0 rejects any cell that is itself liquid; a limit of 10 or more never
            // rejects, since the count stops at 10.
            if (actualUnderwaterDepth > maxUnderwaterDepth)
            {
                return false; // Too deep for this plant type
            }

            // Place the plant
            blockAccessor.SetBlock(plantBlockId, new BlockPos(x, actualY, z));
            return true;
        }

        /// <summary>
        /// For each enabled debris type with at least one block variant and with climate limits
        /// that contain temp and rainRel, it draws once against the weight and, on success, grows
        /// one patch centred on this column.
        /// </summary>
        private void GenerateDebrisPatches(int centerX, int centerY, int centerZ, float temp, float rainRel, int waterHeight)
        {
            // Determine valid debris types for this location
            foreach (var debrisType in debrisTypes.Values)
            {
                if (!debrisType.Enabled || debrisType.BlockIds.Length == 0)
                    continue;

                // Check climate conditions
                if (temp < debrisType.MinTemp || temp > debrisType.MaxTemp ||
                    rainRel < debrisType.MinRain || rainRel > debrisType.MaxRain)
                    continue;

                // Check spawn chance (using weight)
                float spawnChance = debrisType.Weight;
                float rand = (float)this.rand.NextFloat();
                // The draw passes when it is below the weight, matching the plant check; a weight
                // of 0 or less never spawns.
                if (rand >= spawnChance)
                    continue;

                // Generate debris patch
                GenerateSingleDebrisPatch(centerX, centerY, centerZ, debrisType, waterHeight);
            }
        }

        /// <summary>
        /// Picks a patch size between the type's bounds; rotten logs are laid in a row going toward
        /// positive X from the centre, while any other type is scattered at random within the
        /// spread radius, as plant patches are.
        /// </summary>
        private void GenerateSingleDebrisPatch(int centerX, int centerY, int centerZ, DebrisType debrisType, int waterHeight)
        {
            // Determine patch size (random within min-max)
            int patchSizeRange = debrisType.MaxPatchSize - debrisType.MinPatchSize + 1;
            int patchSize = debrisType.MinPatchSize + rand.NextInt(patchSizeRange);

            // Handle rotten logs differently - they should spawn in a line
            if (debrisType.Name == "rottenlog")
            {
                // Place logs in a straight line (east-west orientation)
                int logsPlaced = 0;
                // Exactly patchSize columns are tried, one after another; skipped or failed
                // columns leave gaps in the row and are not retried.
                for (int i = 0; i < patchSize; i++)
                {
                    // Line placement: vary X coordinate for east-west orientation
                    int plantX = centerX + i; // Spawn in a line going east-west
                    int plantZ = centerZ;

                    // As in the plant patch, this lookup uses the centre height, while successful
                    // placements are stored at the surface height of each column.
                    var plantPos = new BlockPos(plantX, centerY, plantZ);

                    // Skip if already has vegetation here
                    if (placedVegetation.Contains(plantPos))
                        continue;

                    // Check if terrain is too high above the nearest stream point's water level
                    int chunkX = plantX >> 5;
                    int chunkZ = plantZ >> 5;
                    int localX = plantX & 31;
                    int localZ = plantZ & 31;

                    // The row can cross into the next chunk, so each column's chunk and heightmap
                    // are looked up separately.
                    var mapChunk = blockAccessor.GetChunk(chunkX, 0, chunkZ) as IServerChunk;
                    var terrainHeightMap = mapChunk?.MapChunk?.WorldGenTerrainHeightMap;

                    if (terrainHeightMap != null)
                    {
                        int posY = terrainHeightMap[localZ * GlobalConstants.ChunkSize + localX];

                        // Check height restriction
                        if (waterHeight != int.MaxValue)
                        {
                            int maxAllowedHeight = waterHeight + WatershedsConfigAccess.STREAMBANK_VEGETATION_MAX_HEIGHT_ABOVE_WATER;
                            if (posY > maxAllowedHeight)
                            {
                                continue; // Terrain too high above water
                            }
                        }

                        // Try to place the rotten log with variant selection based on position
                        int blockIndex;
                        var blockIds = debrisType.BlockIds;
                        var count = blockIds.Length;
                        // Variant choice by position in the row: with size 3, i = 0 takes index 2,
                        // i = 1 index 1 and i = 2 index 0; with size 1 neither end case applies,
                        // so the single log takes index 1, or 0 when only one variant exists.
                        if (i == 0 && patchSize > 1)
                        {
                            // First log: use west variant
                            blockIndex = blockIds[Math.Min(2, count - 1)];
                        }
                        else if (i == patchSize - 1 && patchSize > 1)
                        {
                            // Last log: use east variant
                            blockIndex = blockIds[0];
                        }
                        else
                        {
                            // Middle logs: use mid variant
                            blockIndex = blockIds[Math.Min(1, count - 1)];
                        }
                        // The variant is placed one block above this column's surface height.
                        if (TryPlaceDebris(plantX, posY, plantZ, blockIndex))
                        {
                            logsPlaced++;
                            placedVegetation.Add(new BlockPos(plantX, posY, plantZ));
                        }
                    }
                }
            }
            else
            {
                // Random placement for driftwood and other debris types
                int placedCount = 0;
                int attempts = 0;
                // Scattered debris gets at most three tries per item, fewer than the four allowed
                // for plants.
                int maxAttempts = patchSize * 3; // Try up to 3x patch size for valid placements

                // Get random block ID for placements
                int debrisBlockId = debrisType.BlockIds[rand.NextInt(debrisType.BlockIds.Length)];

                // Try to place first debris at center
                if (TryPlaceDebris(centerX, centerY, centerZ, debrisBlockId))
                {
                    placedCount++;
                    placedVegetation.Add(new BlockPos(centerX, centerY, centerZ));
                }

                // Place remaining debris around center based on spread radius
                while (placedCount < patchSize && attempts < maxAttempts)
                {
                    attempts++;

                    // Random position within radius
                    int offsetX = rand.NextInt(debrisType.PatchSpreadRadius * 2 + 1) - debrisType.PatchSpreadRadius;
                    int offsetZ = rand.NextInt(debrisType.PatchSpreadRadius * 2 + 1) - debrisType.PatchSpreadRadius;

                    int plantX = centerX + offsetX;
                    int plantZ = centerZ + offsetZ;
                    var plantPos = new BlockPos(plantX, centerY, plantZ);

                    // Skip if already has vegetation here
                    if (placedVegetation.Contains(plantPos))
                        continue;

                    // Check if terrain is too high above the nearest stream point's water level
                    int chunkX = plantX >> 5;
                    int chunkZ = plantZ >> 5;
                    int localX = plantX & 31;
                    int localZ = plantZ & 31;

                    var mapChunk = blockAccessor.GetChunk(chunkX, 0, chunkZ) as IServerChunk;
                    var terrainHeightMap = mapChunk?.MapChunk?.WorldGenTerrainHeightMap;

                    // A chunk or heightmap the accessor cannot supply uses up the try with no
                    // placement.
                    if (terrainHeightMap != null)
                    {
                        int posY = terrainHeightMap[localZ * GlobalConstants.ChunkSize + localX];

                        // Check height restriction
                        if (waterHeight != int.MaxValue)
                        {
                            // The cap comes from the patch centre's water height, as for plants.
                            int maxAllowedHeight = waterHeight + WatershedsConfigAccess.STREAMBANK_VEGETATION_MAX_HEIGHT_ABOVE_WATER;
                            if (posY > maxAllowedHeight)
                            {
                                continue; // Terrain too high above water
                            }
                        }

                        // Try to place the debris
                        debrisBlockId = debrisType.BlockIds[rand.NextInt(debrisType.BlockIds.Length)];
                        if (TryPlaceDebris(plantX, posY, plantZ, debrisBlockId))
                        {
                            placedCount++;
                            placedVegetation.Add(new BlockPos(plantX, posY, plantZ));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places the debris block one above (x, y, z) only when the block at y has a solid top
        /// face and the block above is replaceable and not liquid, so debris never sits in water or
        /// floats above an open top.
        /// </summary>
        private bool TryPlaceDebris(int x, int y, int z, int debrisBlockId)
        {
            var blockAtPos = blockAccessor.GetBlock(new BlockPos(x, y, z));
            var blockAbove = blockAccessor.GetBlock(new BlockPos(x, y + 1, z));

            // Debris can only be placed on solid ground (not in water)
            if (blockAtPos != null && blockAbove != null &&
                blockAbove.Replaceable >= 6000 && blockAtPos.SideSolid[BlockFacing.UP.Index])
            {
                // Don't place debris in water
                if (blockAbove.IsLiquid())
                    return false;

                blockAccessor.SetBlock(debrisBlockId, new BlockPos(x, y + 1, z));
                return true;
            }

            return false; // No suitable placement location
        }
    }
}
