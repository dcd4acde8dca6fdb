/*
 * Builds the terrain pass of the "standard" world type and answers single-column height queries
 * from the same noise pipeline. For each chunk column request it makes sure landforms and
 * watershed chunks are ready. It then computes a per-block solidity bit array for all 1024 block
 * columns in parallel from landform Y thresholds, fractal noise, stream displacement, erosion and
 * optional river influence. After that it decides stream water on one thread, and writes mantle,
 * rock, sea water, stream water, rapids and river carving into the chunks before storing flow and
 * groundwater mod data. The columnResults array and the per-chunk height cache are shared by these
 * steps, so terrain columns must be finished before water placement and block writing read them.
 * InitWorldGen sets up the noise, thread limit and arrays that every later step reads, although
 * OnChunkColumnGen can load landforms lazily if it runs first.
 */
using Watersheds.Config;
using Watersheds.Groundwater;
using Watersheds.Patches;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.GenMapsReplacement;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.StreamSystems.StreamMapping;
using Watersheds.WorldGen.Terrain.Erosion;
using Watersheds.WorldGen.Water;
using Watersheds.WorldGen.WatershedChunks;
using static Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages.WaterFlowCommon;
using System.Collections;
using System.Collections.Concurrent;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.ServerMods;
using Vintagestory.ServerMods.NoObf;

namespace Watersheds.WorldGen.Terrain;

    /// <summary>
    /// Server-side world generation system that replaces the terrain pass. It stores itself on
    /// WatershedsMod.Instance so other parts of the mod can call its column sampling methods.
    /// </summary>
    public class WatershedsGenTerra : ModStdWorldGen
    {
        /// <summary>
        /// Assigned in StartServerSide and again in AssetsFinalize, so sea level setup has the
        /// server API in either call.
        /// </summary>
        private ICoreServerAPI api;
        #region Global Generation Configuration

        /// <summary>
        /// Set in InitWorldGen and used as MaxDegreeOfParallelism for the per-column Parallel.For
        /// in GenerateTerrainColumns.
        /// </summary>
        private int maxThreads; // computed based on CPU and configuration
        
        #endregion

        #region Landforms
        
        /// <summary>
        /// Null until InitWorldGen runs or until the first chunk request loads it lazily in
        /// OnChunkColumnGen.
        /// </summary>
        public LandformsWorldProperty? landforms;

        /// <summary>
        /// One threshold array per landform index. The Rivers compatibility setup may fill it
        /// during InitWorldGen; otherwise the first chunk request copies each landform's
        /// TerrainYThresholds into it.
        /// </summary>
        private float[][] terrainYThresholds;

        /// <summary>
        /// Landform lerp maps keyed by region, handed to every CreateTerrainGenerationContext call
        /// so chunks and single-column queries in the same region share one map. Cleared on each
        /// InitWorldGen.
        /// </summary>
        public ConcurrentDictionary<int, LerpedWeightedIndex2DMap> LandformMapByRegion = new ConcurrentDictionary<int, LerpedWeightedIndex2DMap>();
        /// <summary>
        /// Forest and shrub density maps keyed by regionZ * RegionMapSize + regionX. They are built
        /// on demand by GetOrCreateClimateDerivedMap and cleared on InitWorldGen.
        /// </summary>
        private readonly ConcurrentDictionary<int, IntDataMap2D> forestMapByRegion = new ConcurrentDictionary<int, IntDataMap2D>();
        private readonly ConcurrentDictionary<int, IntDataMap2D> shrubMapByRegion = new ConcurrentDictionary<int, IntDataMap2D>();

        /// <summary>
        /// Throws OperationCanceledException when the mod instance is gone. OnChunkColumnGen
        /// catches exactly this case so a chunk that is generating during disposal ends quietly.
        /// </summary>
        public static WatershedGeneration WatershedGeneration =>
            (WatershedsMod.Instance ?? throw new OperationCanceledException("WatershedsMod disposed during terrain sampling.")).watershedGeneration;
        
        #endregion
        
        #region Pre-Calculated Generation Values for Thread-Safety & Per Chunk Access
        
        /*
         * Pre-calculated values for reduced computation at quarter chunk level AND
         * must-be-thread-safe read-only access between the threads.
         */
        
        public int RegionMapSize { get; private set; } // region in size in chunks
        /// <summary>
        /// Read live from the world manager on each access rather than cached.
        /// </summary>
        public int MapSizeY => api.WorldManager.MapSizeY; // world max height
        public int RegionSize => api.WorldManager.RegionSize;
        /// <summary>
        /// Region size in chunks of 32 blocks; with a region size of 512 this is 16.
        /// </summary>
        public int RegionChunkSize { get; private set; }
        /// <summary>
        /// Vertical scale relative to a 256-high world, clamped to at least 1: height 384 gives
        /// 1.5, while 256 and 128 both give 1. Noise frequencies are divided by it so features
        /// stretch on taller maps.
        /// </summary>
        public float NoiseScale { get; private set; }

        #endregion

        #region Noise

        /// <summary>
        /// Octave count derived from the map height; it sizes the fractal noises, the roughness
        /// octaves and the thread-local lerp arrays.
        /// </summary>
        public int NumberOfOctaves { get; private set; }
        /// <summary>
        /// Built in InitWorldGen from the world seed, using the octave count and a base frequency
        /// divided by NoiseScale; CreateColumnNoise samples it per column.
        /// </summary>
        public WatershedsNormalizedSimplexFractalNoise TerrainNoise { get; private set; } // noise/scalar for the whole terrain.
        /// <summary>
        /// Built in InitWorldGen with the same octave count, frequency, persistence and seed as
        /// TerrainNoise.
        /// </summary>
        public WatershedsNormalizedSimplexFractalNoise TerrainDepthCappedNoise { get; private set; } // noise/scalar for the whole terrain.
        /// <summary>
        /// The x and z distortion noises share amplitudes and frequencies but use seeds two apart,
        /// so the two axes move independently.
        /// </summary>
        public SimplexNoise Distort2dx { get; private set; } = null!; // Control erosion edges on x axis
        public SimplexNoise Distort2dz { get; private set; } = null!; // Control erosion edges on z axis
        /// <summary>
        /// Normalized multi-octave noise seeded one apart from the x distortion seed;
        /// CreateDistortionEffectsForColumn uses it to compute upheaval strength.
        /// </summary>
        public NormalizedSimplexNoise GeoUpheavalNoise { get; private set; } = null!; // Land from ocean noise.

        /// <summary>
        /// Per-stream roughness noise, one octave per terrain octave, so each stream gets
        /// deterministic visual roughness.
        /// </summary>
        public SimplexNoise[] StreamRoughnessOctaves { get; private set; } = null!;

        #endregion
        
        #region Thread-Local Temporary Data Holders

        /// <summary>
        /// Thread-local temp data holder for reusing arrays between threads.
        /// </summary>
        public ThreadLocal<Mapping.ThreadLocalTempData> TempDataThreadLocal { get; private set; } = null!;

        #endregion
        
        /// <summary>
        /// Loads only on the server, since all terrain generation runs there.
        /// </summary>
        public override bool ShouldLoad(EnumAppSide side)
        {
            return side == EnumAppSide.Server;
        }
        
        /// <summary>
        /// Returns 0, so this system is ordered before mod systems with a higher execute order.
        /// </summary>
        public override double ExecuteOrder()
        {
            return 0;
        }
        
        /// <summary>
        /// Registers every hook this generator needs. WatershedsMod.Instance is dereferenced here
        /// without a null check, so the main mod must already exist.
        /// </summary>
        public override void StartServerSide(ICoreServerAPI api)
        {
            // Publishes this instance on the main mod before any hook can fire.
            WatershedsMod.Instance.watershedsGenTerra = this;
            this.api = api;
            
            // Sea level is fixed again at LoadGamePre, in addition to AssetsFinalize, so the
            // adjusted value is in place before world gen starts.
            api.Event.ServerRunPhase(EnumServerRunPhase.LoadGamePre, LoadGamePre);
            // World gen init and the Terrain pass are registered only for the "standard" world
            // type; other world types never reach Generate.
            api.Event.InitWorldGenerator(InitWorldGen, "standard");
            api.Event.ChunkColumnGeneration(OnChunkColumnGen, EnumWorldGenPass.Terrain, "standard");
            // The accessor obtained here is the one SetBlocksToChunks uses to schedule block
            // updates for placed stream water and rapids.
            api.Event.GetWorldgenBlockAccessor(OnWorldGenBlockAccessor);
        }

        private void OnWorldGenBlockAccessor(IChunkProviderThread chunkProvider)
        {
            // Called by the engine for each chunk provider thread; the last accessor handed over
            // replaces the field.
            blockAccessor = chunkProvider.GetBlockAccessor(true);
        }
        
        /// <summary>
        /// Assigned only through OnWorldGenBlockAccessor, so block update scheduling needs that
        /// callback to have run.
        /// </summary>
        private IWorldGenBlockAccessor blockAccessor = null!;

        /// <summary>
        /// Runs on both sides; only the server continues, taking its API from the argument before
        /// adjusting sea level.
        /// </summary>
        public override void AssetsFinalize(ICoreAPI coreApi)
        {
            // Client calls return here so the cast to ICoreServerAPI below cannot fail.
            if (coreApi.Side != EnumAppSide.Server) return;
            this.api = (ICoreServerAPI)coreApi;
            EnsureSeaLevelSet();
        }

        /// <summary>
        /// Second call site of EnsureSeaLevelSet. Calling it twice is harmless because of the 110
        /// check inside.
        /// </summary>
        private void LoadGamePre()
        {
            EnsureSeaLevelSet();
        }

        /// <summary>
        /// Ensure the world gen sea level has been adjusted from the vanilla default (110) to 110/255 of the map height,
        /// and keep TerraGenConfig.seaLevel / Climate.Sealevel in sync with it.
        /// </summary>
        private void EnsureSeaLevelSet()
        {
            // Only the standard world type gets the scaled sea level.
            if (api.WorldManager.SaveGame.WorldType != "standard") return;

            // Rescales only while the sea level still equals 110. With MapSizeY 512 the first call
            // sets (int)(0.43137 * 512) = 220, and later calls see 220 and leave it alone. With
            // MapSizeY 256 the result is 110 again, so repeated calls change nothing.
            if (api.World.SeaLevel == 110) // magic number hard-coded
            {
                var seaLevel = (int)(0.4313725490196078 * api.WorldManager.MapSizeY);
                api.WorldManager.SetSeaLevel(seaLevel);
            }

            // Both static sea level copies are synced on every call, even when the value was not
            // rescaled, so the game's generators use the same level as this mod.
            TerraGenConfig.seaLevel = api.World.SeaLevel;
            Climate.Sealevel = api.World.SeaLevel;
        }

        /// <summary>
        /// Resets the per-world caches and precomputes everything the worker threads only read
        /// afterwards: landforms, thread limit, sizes, noise objects, thread-local arrays and the
        /// shared column result buffer.
        /// </summary>
        public void InitWorldGen()
        {
            // Loads the shared config from the base world gen class first; gcfg block ids used
            // during block writing come from it.
            LoadGlobalConfig(api);
            // Caches from a previous world are dropped so region maps are rebuilt for the new
            // seed.
            LandformMapByRegion.Clear();
            forestMapByRegion.Clear();
            shrubMapByRegion.Clear();
            
            // Landforms are loaded here and stored both statically and in the field.
            // OnChunkColumnGen reuses the static copy if this method has not run.
            WatershedsNoiseLandforms.LoadLandforms(api);
            landforms = WatershedsNoiseLandforms.Landforms;
            // Only allocated here; the slots are filled by the Rivers setup below or on the first
            // chunk request.
            terrainYThresholds = new float[landforms.LandFormsByIndex.Length][];
            if (WatershedsMod.IsRiversLoaded)
            {
                RiversCompatibility.SetupRiverLandforms(api, ref terrainYThresholds);
            }
            // Caps worker threads at the CPU count and at 4 in hosted mode or 10 otherwise: 16
            // cores non-hosted gives 10, 16 cores hosted gives 4, and 2 cores gives 2.
            maxThreads = Math.Min(Environment.ProcessorCount, api.Server.Config.HostedMode ? 4 : 10);

            // With reduced server threads the limit drops to 2, but a limit of 1 is kept at 1.
            if (api.Server.ReducedServerThreads && maxThreads > 1)
            {
                maxThreads = 2;
            }
            
            // === Calculate Values Once. Cannot Be Re-used By Other Threads. ===
            
            RegionMapSize = (int)Math.Ceiling((double)api.WorldManager.MapSizeX / (double)api.WorldManager.RegionSize);
            // Region size in chunks, e.g. 512 / 32 = 16; also used to find a chunk's position
            // inside its region for density sampling.
            RegionChunkSize = RegionSize / 32;
            // Same scale as the NoiseScale property documents; every noise frequency below is
            // divided by it.
            NoiseScale = Math.Max(1, api.WorldManager.MapSizeY / 256f);

            // Terrain Noise
            NumberOfOctaves = TerraGenConfig.GetTerrainOctaveCount(api.WorldManager.MapSizeY);

            // The base frequency divided by NoiseScale keeps terrain features the same size
            // relative to map height.
            TerrainNoise = WatershedsNormalizedSimplexFractalNoise.FromDefaultOctaves(
                NumberOfOctaves,
                0.0003061862178478973 / NoiseScale,
                0.9, // Determines the roughness of the terrain. Less than 1 = smoother terrain.
                api.WorldManager.Seed // Seed
            );
            // Second fractal noise with parameters and seed identical to TerrainNoise.
            TerrainDepthCappedNoise = WatershedsNormalizedSimplexFractalNoise.FromDefaultOctaves(
                NumberOfOctaves,
                0.0003061862178478973 / NoiseScale,
                0.9, // Determines the roughness of the terrain. Less than 1 = smoother terrain.
                api.WorldManager.Seed // Seed
            );

            // Distortion noise on the x and z axis.
            Distort2dx = new SimplexNoise(new double[] { 55, 40, 30, 10 },
                TerrainGenerationLib.ScaleAdjustedFreqs(new double[] { 0.2, 0.4, 0.8, 1.5384615384615383 },
                    NoiseScale), api.World.Seed + 9876);
            // Seed differs from the x distortion by 2, so the z offsets do not repeat the x
            // offsets.
            Distort2dz = new SimplexNoise(new double[] { 55, 40, 30, 10 },
                TerrainGenerationLib.ScaleAdjustedFreqs(new double[] { 0.2, 0.4, 0.8, 1.5384615384615383 },
                    NoiseScale), api.World.Seed + 9876 + 2);

            // Distort where is the ocean and where is the land.
            GeoUpheavalNoise = new NormalizedSimplexNoise(new double[] { 55, 40, 30, 15, 7, 4 },
                TerrainGenerationLib.ScaleAdjustedFreqs(new double[] { 0.18181818181818182, 0.4, 0.8727272727272727, 1.6783216783216783, 2.6666666666666665, 4.8 }, NoiseScale),
                api.World.Seed + 9876 + 1);

            // === Per-Stream Roughness Noise Octaves ===
            StreamRoughnessOctaves = new SimplexNoise[NumberOfOctaves];
            // Base roughness frequency, also divided by NoiseScale so roughness stretches with map
            // height.
            double roughnessBaseFreq = 0.01 / NoiseScale;
            // Each octave gets its own single-amplitude simplex noise, so stream roughness can be
            // summed octave by octave in the stream influence calculation.
            for (int i = 0; i < NumberOfOctaves; i++)
            {
                // Frequency doubles per octave: with NoiseScale 1 the octaves run 0.01, 0.02, 0.04
                // and so on. The seed also gains i, so no two octaves share a pattern.
                double oct = roughnessBaseFreq * Math.Pow(2, i);
                StreamRoughnessOctaves[i] = new SimplexNoise(
                    new double[] { 1 },
                    new double[] { oct },
                    api.World.Seed + 54321 + i
                );
            }

            // === Allocate Thread-Local Arrays ===
            
            TempDataThreadLocal = new ThreadLocal<Mapping.ThreadLocalTempData>(() => new Mapping.ThreadLocalTempData
            {
                LerpedAmplitudes = new double[NumberOfOctaves],
                LerpedThresholds = new double[NumberOfOctaves]
            });

            // === Allocate Column Result 2D Array and its Data ===

            columnResults = new ColumnResult[1024];
            
            // One solidity BitArray of MapSizeY bits per block column, 32 * 32 = 1024 in all. They
            // are allocated once here and overwritten for every chunk instead of being
            // reallocated.
            for (var index = 0; index < 1024; index++)
            {
                columnResults[index].ColumnBlockSolidities = new BitArray(api.WorldManager.MapSizeY);
            }

            // === Border Analysis Cardinal Direction Index for Cache ===
            
            borderIndicesByCardinal = new int[8];
            // Corner column indices use index = z * 32 + x: 992 is x 0 / z 31, 0 is x 0 / z 0, 31
            // is x 31 / z 0, and 1023 is x 31 / z 31.
            borderIndicesByCardinal[(int)Cardinal.NorthEast] = 992;
            borderIndicesByCardinal[(int)Cardinal.SouthEast] = 0;
            borderIndicesByCardinal[(int)Cardinal.SouthWest] = 31;
            borderIndicesByCardinal[(int)Cardinal.NorthWest] = 1023;
        }

        /// <summary>
        /// Engine entry point for one chunk column in the Terrain pass. It prepares landforms,
        /// river data and the watershed event, then hands the whole column to Generate.
        /// </summary>
        private void OnChunkColumnGen(IChunkColumnGenerateRequest request)
        {
            // A disposed mod means no watershed data can be reached, so the request is skipped.
            if (WatershedsMod.Instance is null) return;

            try
            {
                // Both story structure helpers are prepared with the server API before any terrain
                // is built for the chunk.
                StoryStructureCoastalOverride.EnsureInitialized(api);
                StoryStructureStreamExclusion.EnsureInitialized(api);

                // Landforms may not be loaded yet when chunks are requested before world gen init.
                if (landforms is null)
                {
                    // Reuses landforms another caller already loaded, and loads them only when
                    // none exist yet.
                    if (WatershedsNoiseLandforms.Landforms is null)
                    {
                        WatershedsNoiseLandforms.LoadLandforms(api);
                    }
                    landforms = WatershedsNoiseLandforms.Landforms;
                    // Allocated with one slot per landform, matching what InitWorldGen does.
                    terrainYThresholds = new float[landforms.LandFormsByIndex.Length][];
                }

                // An empty first slot means neither InitWorldGen's Rivers setup nor an earlier
                // chunk filled the thresholds, so every landform's thresholds are copied in once.
                if (terrainYThresholds[0] == null)
                {
                    for (int i = 0; i < landforms.LandFormsByIndex.Length; i++)
                    {
                        terrainYThresholds[i] = landforms.LandFormsByIndex[i].TerrainYThresholds;
                    }
                }

                // Stays null without the Rivers mod. Every later step treats null as "no river
                // influence", e.g. a river lerp factor of 1.
                RiverColumnInfluence[]? riverInfluence = null;
                if (WatershedsMod.IsRiversLoaded)
                {
                    // River influence for the chunk's columns is computed from the request's
                    // chunks and cached by chunk coordinate.
                    riverInfluence = RiversCompatibility.GetRiverInfluenceForChunk(api, request.ChunkX, request.ChunkZ, request.Chunks);
                    RiversCompatibility.CacheChunkRiverInfluence(request.ChunkX, request.ChunkZ, riverInfluence);
                }

                // The watershed generation event for this chunk is queued only when the watershed
                // model is enabled.
                if (!WatershedsMod.DISABLE_WATERSHED_MODEL)
                {
                    WatershedGeneration.AddWatershedChunkEvent(request);
                }

                // All terrain, water and mod data writes happen inside Generate.
                Generate(request.Chunks, request.ChunkX, request.ChunkZ, riverInfluence);
            }
            catch (OperationCanceledException) when (WatershedsMod.Instance is null)
            {
                // Mod disposed while the chunk was generating.
            }
        }
        
        #region Final Data Columns for All Terrain Block Columns in Chunk
        
        /// <summary>
        /// Shared 1024-entry buffer indexed z * 32 + x. GenerateTerrainColumns fills it in
        /// parallel, each worker writing only its own index, and then ProcessStreamWaterPlacement
        /// and SetBlocksToChunks read it for the same chunk.
        /// </summary>
        private ColumnResult[] columnResults = null!;

        /// <summary>
        /// Holds the four corner column indices set at the end of InitWorldGen, stored by Cardinal
        /// value.
        /// </summary>
        private int[] borderIndicesByCardinal = null!;
        
        /// <summary>
        /// One entry per column and per stream whose bank alpha is positive at that column, so a
        /// column near two streams is queued twice. It carries everything water placement needs
        /// once the parallel terrain pass is over.
        /// </summary>
        public readonly record struct BlockColumnWaterInfo{
            public required MapCoordinate BlockColumnInChunkCoordinate { get; init; }
            public required WorldMapCoordinate WorldCoordinate { get; init; }
            public required StreamMapSample StreamSample { get; init; }
            /// <summary>
            /// Height of this column from GetCachedBlockColumnHeight, i.e. after stream and erosion
            /// displacement. Water bottom and top limits are measured from it.
            /// </summary>
            public required int BlockColumnCenterHeight { get; init; }
            /// <summary>
            /// Terrain heights at block columns upstream of the bank point along the flow direction.
            /// Used to constrain water level by bank height, preventing waterfalls where water
            /// would otherwise be placed on steep terrain. Null if upstream bank points unavailable.
            /// </summary>
            public required List<int>? UpstreamBankHeights { get; init; }
        }
        
        /// <summary>
        /// Per-column result of the terrain pass: bit y is true where the block at world y is
        /// solid. WaterBlockID is the fresh or salt water chosen for the column.
        /// </summary>
        private struct ColumnResult {
            public BitArray ColumnBlockSolidities;
            public int WaterBlockID;
        }

        #endregion
        #region Generation

        /// <summary>
        /// Generates base terrain for a single 32x32 chunk column
        /// and also sets all basic blocks of the respective chunks.
        /// </summary>
        /// <param name="chunks">The chunks of the column to place the new terrain into.</param>
        /// <param name="chunkX"></param>
        /// <param name="chunkZ"></param>
        /// <param name="riverInfluence">River column influence for this chunk column. Null if the River mod is not loaded.</param>
        private void Generate(
            IServerChunk[] chunks, 
            int chunkX,
            int chunkZ,
            RiverColumnInfluence[]? riverInfluence)
        {
            #region Setup Generation

                #region Allocate Generation Variables

                // Convert to our coordinate system

                var chunkCoordinate = new SmallChunkMapCoordinate(chunkX, chunkZ);

                // Context for this chunk with 32 columns per side. It supplies the landform lerp
                // map, region map start and climate corners that every column reads.
                var context = TerrainGenerationLib.CreateTerrainGenerationContext(
                    chunkCoordinate,
                    RegionChunkSize,
                    RegionSize,
                    LandformMapByRegion,
                    RegionMapSize,
                    landforms!,
                    NumberOfOctaves,
                    32,
                    true);

                // Both height maps belong to the bottom chunk's map chunk. SetBlocksToChunks
                // writes them and the groundwater step reads the rain height map afterwards.
                var rainHeightMap = chunks[0].MapChunk.RainHeightMap;
                var terrainHeightMap = chunks[0].MapChunk.WorldGenTerrainHeightMap;

                // Taper starts at 90% of map height: 256 gives (int)230.4 = 230.
                int mapsizeY = api.WorldManager.MapSizeY;
                int taperThreshold = (int)(mapsizeY * 0.9f);
                // Fixed upheaval amplitude passed through to the taper calculation for every
                // column.
                var geoUpheavalAmplitude = (255);

                (ConcurrentQueue<BlockColumnWaterInfo> blockColumnsNeedingWater, StreamBankBlockTracker? streamBankBlockTracker, bool isChunkInfluencedByAStream, SmallWatershedChunk? watershedChunk, LargeWatershedChunk? largeWatershedChunk) =
                    SetupStreamInfluence(chunkCoordinate);

                // Per-chunk cache of final column heights keyed by world coordinate, so bank
                // points outside this chunk are cached too. It lives only for this Generate call.
                var blockColumnHeightCache = new ConcurrentDictionary<WorldMapCoordinate, int>();

                // Erosion setup: snapshot config on the main thread so background worker threads
                // don't access config singletons concurrently.
                bool erosionEnabled = WatershedsConfigAccess.EROSION_ENABLED;
                // Erosion valley and peak altitudes are sea level and map height, captured once
                // here like the other erosion inputs.
                float erosionValleyAltitude = WatershedsMod.SeaLevel;
                float erosionPeakAltitude = api.WorldManager.MapSizeY;
                GenTerraSampler? erosionTerrainSampler = WatershedsMod.Instance?.terrainSampler;
                int erosionWorldSeed = api.World.Seed;
                // The slope cache exists only when erosion is on; workers dereference it only when
                // the depth fraction is positive, which needs erosion enabled.
                ConcurrentDictionary<(int, int, TerrainChunkSize), MultiResolutionSlopeResult>? erosionSlopeCache =
                    erosionEnabled ? new ConcurrentDictionary<(int, int, TerrainChunkSize), MultiResolutionSlopeResult>() : null;
                #endregion

            #endregion

            #region Terrain Block Column Generation

            // Must finish before the water step below, because that step reads columnResults
            // solidity bits and drains the queue this call fills.
            GenerateTerrainColumns(
                context,
                mapsizeY,
                taperThreshold,
                geoUpheavalAmplitude,
                blockColumnsNeedingWater,
                isChunkInfluencedByAStream,
                watershedChunk,
                largeWatershedChunk,
                blockColumnHeightCache,
                riverInfluence,
                erosionEnabled,
                erosionValleyAltitude,
                erosionPeakAltitude,
                erosionTerrainSampler,
                erosionWorldSeed,
                erosionSlopeCache);

            #endregion

            #region Decide Water Block Generation Type and Height and Set Generated Blocks to Chunks

            // Collect and split the lists which contain Water blocks
            var streamWaterInAChunkYPositionWithBlockId = ProcessStreamWaterPlacement(
                context,
                blockColumnsNeedingWater,
                streamBankBlockTracker,
                blockColumnHeightCache,
                riverInfluence);

            // Setting blocks to their respective chunks
            SetBlocksToChunks(
                chunks, 
                context,
                streamWaterInAChunkYPositionWithBlockId,
                terrainHeightMap,
                rainHeightMap,
                mapsizeY,
                watershedChunk!,
                riverInfluence
                );

            // Flow and groundwater mod data are written only when the watershed model runs.
            // watershedChunk is null when the model is disabled, and SetBlocksToChunks checks for
            // that itself.
            if (!WatershedsMod.DISABLE_WATERSHED_MODEL)
            {
                // Both stores write into the bottom chunk's mod data, which is where readers of
                // this chunk column look.
                StoreWatershedFlowInChunkModdata(chunks[0], watershedChunk);
                StoreGroundwaterDataInChunkModdata(chunks[0], watershedChunk, rainHeightMap, chunkCoordinate);
            }

            #endregion
        }

        /// <param name="chunkCoordinate">Chunk coordinate to set stream influence with.</param>
        private static (
            ConcurrentQueue<BlockColumnWaterInfo> 
            blockColumnsNeedingWater, 
            
            StreamBankBlockTracker? streamBankBlockTracker, 
            bool isChunkInfluencedByAStream, 
            
            SmallWatershedChunk? watershedChunk, 
            
            LargeWatershedChunk? largeWatershedChunk
            )
            SetupStreamInfluence(
                SmallChunkMapCoordinate chunkCoordinate)
        {
            // The queue is returned empty; GenerateTerrainColumns fills it from the worker
            // threads.
            var blockColumnsNeedingWater = new ConcurrentQueue<BlockColumnWaterInfo>();
            StreamBankBlockTracker? streamBankBlockTracker = null;
            var isChunkInfluencedByAStream = false;

            // Skip all per-column stream influence computation when the watershed model is disabled.
            if (WatershedsMod.DISABLE_WATERSHED_MODEL)
                return (blockColumnsNeedingWater, null, false, null, null);

            // First get the small chunk up to its ceiling stage.
            var watershedChunk = WatershedGeneration.EnsureSmallChunkToCeiling(chunkCoordinate.X, chunkCoordinate.Z);
            
            // Only the small chunk supplies the bank block tracker. A chunk with only large
            // streams still gets the flag but no tracker.
            if (watershedChunk?.StreamsInfluencingThisChunk.Value != null)
            {
                isChunkInfluencedByAStream = true;
                streamBankBlockTracker = watershedChunk.streamBankBlockTracker;
            }
            
            // Then the large chunk containing it.
            var largeChunkCoordinate = chunkCoordinate.ToLargeChunkCoordinate();
            // The large chunk is brought to its ceiling stage as well, so large streams affecting
            // this chunk are known before columns are sampled.
            var largeWatershedChunk = WatershedGeneration.EnsureLargeChunkToCeiling(largeChunkCoordinate.X, largeChunkCoordinate.Z);      

            // Large streams alone are enough to mark the chunk as influenced, which turns on
            // per-column stream sampling.
            if (largeWatershedChunk?.LargeStreamsInfluencingThisChunk.Value != null)
            {
                isChunkInfluencedByAStream = true;
            }

            // The tuple order must match the deconstruction in Generate.
            return (blockColumnsNeedingWater, streamBankBlockTracker, isChunkInfluencedByAStream, watershedChunk, largeWatershedChunk);
        }

        #region Block Columns: Terrain Height Generation

        /// <summary>
        /// Parallel block column generation for all 32x32 columns of the chunk.
        /// </summary>
        /// <param name="context">Terrain generation context shared by the columns of the chunk.</param>
        /// <param name="mapsizeY">World max height.</param>
        /// <param name="taperThreshold">Height where the geological upheaval taper starts.</param>
        /// <param name="geoUpheavalAmplitude">How big the geological upheaval will be.</param>
        /// <param name="blockColumnsNeedingWater">Queue of block columns influenced by stream water.</param>
        /// <param name="isChunkInfluencedByAStream">Is the chunk influenced by a watershed model stream area.</param>
        /// <param name="watershedChunk">Watershed chunk that contains a bank position tracker for the chunk.</param>
        /// <param name="largeWatershedChunk">Large chunk area of 16x16 small chunks.</param>
        /// <param name="blockColumnHeightCache">Cache for block column heights.</param>
        /// <param name="riverInfluence">River column influence array (1024 entries). Null if River mod is not loaded.</param>
        /// <param name="erosionEnabled">Snapshot of EROSION_ENABLED taken on the main thread.</param>
        /// <param name="erosionValleyAltitude">Snapshot of erosion valley altitude (sea level).</param>
        /// <param name="erosionPeakAltitude">Snapshot of erosion peak altitude (max map Y).</param>
        /// <param name="erosionTerrainSampler">Snapshot of the terrain sampler reference for multi-resolution slope calculation.</param>
        /// <param name="erosionWorldSeed">Snapshot of the world seed for deterministic erosion noise on background threads.</param>
        /// <param name="erosionSlopeCache">Per-chunk erosion slope cache, created on the main thread.</param>
        private void GenerateTerrainColumns(
            TerrainGenerationLib.TerrainGenerationContext context,
            int mapsizeY,
            int taperThreshold,
            double geoUpheavalAmplitude,
            ConcurrentQueue<BlockColumnWaterInfo> blockColumnsNeedingWater,
            bool isChunkInfluencedByAStream,
            SmallWatershedChunk? watershedChunk,
            LargeWatershedChunk? largeWatershedChunk,
            ConcurrentDictionary<WorldMapCoordinate, int> blockColumnHeightCache,
            RiverColumnInfluence[]? riverInfluence,
            bool erosionEnabled = false,
            float erosionValleyAltitude = 0f,
            float erosionPeakAltitude = 0f,
            GenTerraSampler? erosionTerrainSampler = null,
            int erosionWorldSeed = 0,
            ConcurrentDictionary<(int, int, TerrainChunkSize), MultiResolutionSlopeResult>? erosionSlopeCache = null)
        {
            // Runs one iteration per column index 0..1023, with x = index % 32 and z = index / 32,
            // so index 37 is x 5, z 1. Each iteration writes only its own columnResults entry. The
            // water queue and height cache are concurrent collections, so workers can add to them
            // together.
            Parallel.For(0, 1024,
                new ParallelOptions { MaxDegreeOfParallelism = maxThreads }, chunkIndex2d =>
                {
                    // In a 32x32 starting column block
                    var blockColumnInChunkCoordinate = new MapCoordinate(chunkIndex2d % 32, chunkIndex2d / 32);
                    // Converts the chunk coordinate plus in-chunk column offset to world block
                    // coordinates for noise and stream sampling.
                    var (worldX, worldZ) = TerrainGenerationLib.CalculateWorldCoordinates(context.CurrentChunkCoordinate, blockColumnInChunkCoordinate);
                    var worldCoordinate = new WorldMapCoordinate(worldX, worldZ);
                    // Stream influence is per-coordinate
                    var (streamInfluence, heightDisplacementFromStream, _, _, _, _, canyonNoiseReduction) =
                        TerrainGenerationLib.CalculateStreamInfluenceForCoordinate(worldCoordinate, isChunkInfluencedByAStream, 
                            watershedChunk, WatershedGeneration, largeWatershedChunk,
                            StreamRoughnessOctaves, NumberOfOctaves);
                    // Bank & streambed water placement
                    HandleWaterPlacementForColumn(
                        worldCoordinate,
                        blockColumnInChunkCoordinate,
                        isChunkInfluencedByAStream,
                        watershedChunk,
                        largeWatershedChunk,
                        blockColumnsNeedingWater,
                        blockColumnHeightCache);

                    // Position of the column in the region landform map.
                    float regionMapChunkX = context.RegionMapChunkStartCoordinate.X + blockColumnInChunkCoordinate.X * context.ChunkPixelSize * context.ChunkBlockDelta;
                    // Each column steps ChunkPixelSize * ChunkBlockDelta across the region
                    // landform map from the chunk's start position. CalculateErosionDisplacement
                    // repeats this same formula for single columns.
                    float regionMapChunkZ = context.RegionMapChunkStartCoordinate.Z + blockColumnInChunkCoordinate.Z * context.ChunkPixelSize * context.ChunkBlockDelta;

                    // Landform weights at this column's map position; both the erosion depth
                    // fraction and the per-height threshold blend use them.
                    WeightedIndex[] columnWeightedIndices = context.LandLerpMap[regionMapChunkX, regionMapChunkZ];

                    // Compute erosion displacement using the snapshot values passed in from the main thread.
                    float erosionDepthFraction = erosionEnabled ? TerrainGenerationLib.SumErodableLandformWeights(columnWeightedIndices) : 0f;
                    // Stays 0 unless some landform weight is erodable and a terrain sampler
                    // exists.
                    float heightDisplacementFromErosion = 0f;
                    // Without a terrain sampler the slope cannot be measured, so erosion is
                    // skipped for the column.
                    if (erosionDepthFraction > 0f && erosionTerrainSampler != null)
                    {
                        // Slope at the column at the configured resolution, using the chunk-wide
                        // slope cache.
                        MultiResolutionSlopeResult slopeResult = MultiResolutionSlopeCalculator.CalculateInterpolatedSlope(
                            worldX, worldZ,
                            WatershedsConfigAccess.EROSION_SLOPE_RESOLUTION,
                            erosionTerrainSampler,
                            erosionWorldSeed,
                            erosionSlopeCache!);
                        // The slope is turned into an uphill direction vector that steers the
                        // erosion filter.
                        var uphillCardinal = Mapping.SlopeToCardinalVector(slopeResult.Slope);
                        // Evaluated between sea level and map height, with the slope's height as
                        // the current height.
                        TerrainErosionFilter.ErosionResult erosionResult = TerrainErosionFilter.Evaluate(
                            worldX, worldZ,
                            slopeResult.Slope.Height,
                            erosionValleyAltitude,
                            erosionPeakAltitude,
                            (float)uphillCardinal.X,
                            (float)uphillCardinal.Y);
                        // Only the difference between the filtered and the sampled height is used,
                        // scaled by strength and depth fraction. With filter height 120, sampled
                        // 100, strength 0.5 and fraction 0.6 the displacement is 20 * 0.5 * 0.6 =
                        // 6.
                        heightDisplacementFromErosion =
                            (erosionResult.AbsoluteHeight - slopeResult.Slope.Height)
                            * WatershedsConfigAccess.EROSION_STRENGTH
                            * erosionDepthFraction;
                    }
                    // River cooldown: reduce erosion intensity near rivers so the terrain
                    // transition is smooth.
                    float erosionCooldownFactor = riverInfluence?[chunkIndex2d].RiverLerp ?? 1f;
                    // The river lerp is 1 away from rivers and without the Rivers mod, so erosion
                    // is left as is there and fades toward 0 inside river influence.
                    heightDisplacementFromErosion *= erosionCooldownFactor;

                    // The same river lerp is passed on so upheaval and thresholds blend toward
                    // river terrain by the same amount.
                    GenerateWorldGenTerrainForColumn(
                        chunkIndex2d,
                        blockColumnInChunkCoordinate,
                        worldCoordinate,
                        context,
                        columnWeightedIndices,
                        streamInfluence,
                        heightDisplacementFromStream,
                        heightDisplacementFromErosion,
                        canyonNoiseReduction,
                        mapsizeY, 
                        taperThreshold,
                        geoUpheavalAmplitude,
                        erosionCooldownFactor);
                });
        }

        /// <summary>
        /// Samples every small and large stream map covering this column and queues a water record
        /// for each one whose bank alpha is positive. Water is decided later on one thread.
        /// </summary>
        private void HandleWaterPlacementForColumn(
            WorldMapCoordinate worldCoordinate,
            MapCoordinate blockColumnInChunkCoordinate,
            bool isChunkInfluencedByAStream,
            SmallWatershedChunk? watershedChunk,
            LargeWatershedChunk? largeWatershedChunk,
            ConcurrentQueue<BlockColumnWaterInfo> blockColumnsNeedingWater,
            ConcurrentDictionary<WorldMapCoordinate, int> blockColumnHeightCache)
        {
            // Unaffected chunks skip all stream map sampling.
            if (!isChunkInfluencedByAStream)
                return;

            // Without small streams the method returns, so large streams are not sampled for this
            // column either.
            if (watershedChunk?.StreamsInfluencingThisChunk.Value == null)
                return;

            // Sample every small stream influencing the chunk at this column.
            foreach (var mapCoordinatesFromStream in watershedChunk.StreamsInfluencingThisChunk.Value)
            {
                // A missing drain stream system does not block sampling; only a system whose
                // validation status is not Valid is skipped.
                StreamSystem<SmallChunkMapCoordinate>? drainChunksStream = WatershedGeneration.chunkStorage
                    .GetDrainChunksStream(mapCoordinatesFromStream);
                if (drainChunksStream is null || drainChunksStream.Validation.Status == StreamSystem<SmallChunkMapCoordinate>.ValidToGenerate.OverrideType.Valid)
                {
                    // The cached stream map is awaited synchronously with .Result, so the worker
                    // thread blocks until the map is available.
                    var registeredStreamMap = WatershedGeneration.chunkStorage
                        .GetCachedStreamMapAsync(new(mapCoordinatesFromStream.X, mapCoordinatesFromStream.Z)).Result;
                    if (registeredStreamMap is not null)
                    {
                        // The transformer returns no pixel when the world coordinate lies outside
                        // this stream map, and the stream is then skipped for the column.
                        var pixelCoordinate = registeredStreamMap.coordinateTransformer.WorldToPixelCoordinate(worldCoordinate);
                        if (pixelCoordinate.HasValue)
                        {
                            var streamSample = 
                                registeredStreamMap
                                .SampleAtPoint(pixelCoordinate.Value);
                            // Only columns inside the bank area produce water records.
                            if (streamSample.bankAlpha > 0)
                            {
                                // Both the center height and the upstream bank heights go through
                                // the shared cache, so neighbouring columns and streams reuse the
                                // same height queries.
                                var blockColumnCenterHeight = GetCachedBlockColumnHeight(worldCoordinate, blockColumnHeightCache);
                                var upstreamBankHeights = CollectUpstreamBankHeights(registeredStreamMap, streamSample, blockColumnHeightCache);
                                blockColumnsNeedingWater.Enqueue(new BlockColumnWaterInfo()
                                {
                                    BlockColumnInChunkCoordinate = blockColumnInChunkCoordinate,
                                    WorldCoordinate = worldCoordinate,
                                    StreamSample = streamSample,
                                    BlockColumnCenterHeight = blockColumnCenterHeight,
                                    UpstreamBankHeights = upstreamBankHeights
                                });
                            }
                        }
                    }
                }
            }
                
            // Large streams follow the same validation, sampling and queueing rules as small
            // streams.
            if (largeWatershedChunk?.LargeStreamsInfluencingThisChunk.Value != null) 
            {
                // Each entry names a large stream whose cached map is fetched the same way as for
                // small streams.
                foreach (var largeMapCoordinateFromStream in largeWatershedChunk.LargeStreamsInfluencingThisChunk.Value) // 16x16 streams
                {
                    StreamSystem<LargeChunkMapCoordinate>? largeStreamSystem = WatershedGeneration.chunkStorage
                        .GetLargeStreamSystem(largeMapCoordinateFromStream);

                    // As with small streams, a missing system is allowed and only a non-Valid
                    // status is skipped.
                    if (largeStreamSystem is null || largeStreamSystem.Validation.Status == StreamSystem<LargeChunkMapCoordinate>.ValidToGenerate.OverrideType.Valid)
                    {
                        // Blocks on the async large stream map fetch like the small stream case.
                        var registeredStreamMap = WatershedGeneration.chunkStorage
                            .GetCachedLargeStreamMapAsync(new(largeMapCoordinateFromStream.X, largeMapCoordinateFromStream.Z)).Result;
                        if (registeredStreamMap is not null)
                        {
                            // Outside the large map the pixel is empty and the stream is skipped
                            // for this column.
                            var pixelCoordinate = registeredStreamMap.coordinateTransformer.WorldToPixelCoordinate(worldCoordinate);
                            if (pixelCoordinate.HasValue)
                            {
                                var streamSample = 
                                    registeredStreamMap
                                    .SampleAtPoint(pixelCoordinate.Value);
                                // Same bank alpha gate as for small streams.
                                if (streamSample.bankAlpha > 0)
                                {
                                    // Heights come from the shared cache exactly as in the small
                                    // stream branch.
                                    var blockColumnCenterHeight = GetCachedBlockColumnHeight(worldCoordinate, blockColumnHeightCache);
                                    var upstreamBankHeights = CollectUpstreamBankHeights(registeredStreamMap, streamSample, blockColumnHeightCache);
                                    blockColumnsNeedingWater.Enqueue(new BlockColumnWaterInfo()
                                    {
                                        BlockColumnInChunkCoordinate = blockColumnInChunkCoordinate,
                                        WorldCoordinate = worldCoordinate,
                                        StreamSample = streamSample,
                                        BlockColumnCenterHeight = blockColumnCenterHeight,
                                        UpstreamBankHeights = upstreamBankHeights
                                    });
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects terrain heights at the bank points of curve points upstream of the sampled point.
        /// Returns null when sampling is disabled, the stream is unknown, or no bank point was found.
        /// </summary>
        private List<int>? CollectUpstreamBankHeights<TCoordinate>(
            StreamMap<TCoordinate> streamMap,
            StreamMapSampleWithStream<TCoordinate> sampleWithStream,
            ConcurrentDictionary<WorldMapCoordinate, int> blockColumnHeightCache)
            where TCoordinate : IChunkCoordinate
        {
            // Config switch: when off, water height is limited only by the nearest banks.
            if (!WatershedsConfigAccess.UPSTREAM_BANK_HEIGHT_SAMPLING_ENABLED)
                return null;

            // A sample with no stream attached has no curve to walk.
            if (sampleWithStream.SampledStream == null)
                return null;

            float sampleInterval = WatershedsConfigAccess.UPSTREAM_BANK_HEIGHT_SAMPLE_INTERVAL_BLOCKS;
            float totalDistance = WatershedsConfigAccess.UPSTREAM_BANK_HEIGHT_TOTAL_DISTANCE_BLOCKS;
            float curvePointSpacing = WatershedsConfigAccess.CURVE_POINT_SPACING;

            // Walks the stream curve forward from the nearest curve point. With an 8-block
            // interval, 2-block point spacing and 40 blocks total distance the step is 4 points
            // and 5 samples are taken, at indices start+4, +8, … +20. Both values are at least 1
            // and rounded to the nearest whole number.
            int curvePointStep = Math.Max(1, (int)MathF.Round(sampleInterval / curvePointSpacing));
            int sampleCount = Math.Max(1, (int)MathF.Round(totalDistance / sampleInterval));
            int startIndex = sampleWithStream.nearestCurvePointIndex;
            int curvePointCount = sampleWithStream.SampledStream.CurvePoints.Length;

            // Sized for up to two heights, left and right bank, per sample.
            var heights = new List<int>(sampleCount * 2);
            for (int i = 0; i < sampleCount; i++)
            {
                // Indices grow forward along the curve array. The loop stops at the first index
                // past the curve's end, so short streams yield fewer heights.
                int curveIndex = startIndex + (i + 1) * curvePointStep;
                if (curveIndex >= curvePointCount)
                    break;

                // Either bank point may be missing; only the existing ones add a height.
                var (leftBankPoint, rightBankPoint) = streamMap.GetBankPointsForCurveIndex(curveIndex, sampleWithStream.SampledStream);
                if (leftBankPoint.HasValue)
                {
                    heights.Add(GetCachedBlockColumnHeight(leftBankPoint.Value, blockColumnHeightCache));
                }
                if (rightBankPoint.HasValue)
                {
                    heights.Add(GetCachedBlockColumnHeight(rightBankPoint.Value, blockColumnHeightCache));
                }
            }

            // An empty list becomes null so callers can tell "no data" apart from heights being
            // present.
            return heights.Count > 0 ? heights : null;
        }

        #endregion
        /// <param name="chunkIndex2d">Index of the column in the chunk.</param>
        /// <param name="blockColumnInChunkCoordinate">Column coordinate in the chunk.</param>
        /// <param name="worldCoordinate">World coordinate of the column.</param>
        /// <param name="context">Terrain generation context shared by the columns of the chunk.</param>
        /// <param name="columnWeightedIndices">Landform weights of the column.</param>
        /// <param name="streamInfluence">Strength of water influence</param>
        /// <param name="heightDisplacementFromStream">Height displacement caused by nearby streams.</param>
        /// <param name="heightDisplacementFromErosion">Height displacement caused by erosion.</param>
        /// <param name="canyonNoiseReduction">Noise reduction used when finding the noise sign at each height.</param>
        /// <param name="mapsizeY">World max height.</param>
        /// <param name="taperThreshold">Height where the geological upheaval taper starts.</param>
        /// <param name="geoUpheavalAmplitude">How big the geological upheaval will be.</param>
        /// <param name="riverLerp">River influence lerp; below 1 blends toward the river terrain thresholds.</param>
        private void GenerateWorldGenTerrainForColumn(
            int chunkIndex2d, 
            MapCoordinate blockColumnInChunkCoordinate, 
            WorldMapCoordinate worldCoordinate, 
            TerrainGenerationLib.TerrainGenerationContext context,
            WeightedIndex[] columnWeightedIndices,
            float streamInfluence,
            float heightDisplacementFromStream,
            float heightDisplacementFromErosion,
            float canyonNoiseReduction,
            int mapsizeY, 
            int taperThreshold,
            double geoUpheavalAmplitude,
            float riverLerp)
        {
            // Writes go straight into the shared BitArray of this column's slot; no other worker
            // uses the same index.
            var columnBlockSolidities = columnResults[chunkIndex2d].ColumnBlockSolidities;
            
            // Noise data for the column
            var (_, _, systemUpheaval, oceanDistortionStrength, columnNoise, upheavalStrength) =
                TerrainGenerationLib.GenerateTerrainNoiseDataForColumn(
                    blockColumnInChunkCoordinate,
                    worldCoordinate,
                    context,
                    this,
                    streamInfluence,
                    heightDisplacementFromStream,
                    heightDisplacementFromErosion);

            // The threshold depends on world position and ocean distortion strength. A column
            // whose ocean strength exceeds it becomes salt water.
            var oceanicityComparisonThreshold = TerraPretyThreadSafeState.GetOceanicityComparisonThreshold(worldCoordinate.X, worldCoordinate.Z, oceanDistortionStrength);
            // The struct is taken by ref so the water id is stored in the array element itself
            // rather than in a copy.
            ref ColumnResult columnResult = ref columnResults[chunkIndex2d];
            columnResult.WaterBlockID = oceanDistortionStrength > oceanicityComparisonThreshold ? gcfg.saltWaterBlockId : gcfg.waterBlockId;
            
            float[]? riverTerrainYThresholds = RiversCompatibility.RiverTerrainYThresholds;
            // River blending happens only where river influence is below 1 and river thresholds
            // have been loaded.
            bool blendWithRiverTerrain = riverLerp < 1f && riverTerrainYThresholds != null;

            // Reverse the stream/erosion/upheaval displacement by the river influence.
            if (blendWithRiverTerrain)
            {
                // The part of systemUpheaval left after removing ocean, upheaval, stream and
                // erosion terms is reduced by (1 - riverLerp). With riverLerp 0.25, 75% of that
                // part is removed, which lowers the column toward the river channel.
                float groundToSurface = systemUpheaval - oceanDistortionStrength - upheavalStrength - heightDisplacementFromStream - heightDisplacementFromErosion;
                systemUpheaval -= groundToSurface * (1f - riverLerp);
            }

            // Heights run from 1 to mapsizeY - 2. Bits 0 and mapsizeY - 1 are never written here
            // and keep their allocated false value, since y 0 becomes mantle and the top row is
            // not generated.
            for (var r = 1; r < mapsizeY - 1; r++)
            {
                // +1 at the bottom and -1 at the ceiling
                TerrainGenerationLib.StartSampleDisplacedYThreshold(r + systemUpheaval, MapSizeY - 2, out int lowerY, out float lowerYFraction);

                // Weighted sum of landform thresholds at this displaced height, plus upheaval and
                // stream terms added below.
                double verticalBlockFinalHeight = 0;
                
                // Each landform's thresholds are read at the same fractional index computed once
                // for this height, then weighted.
                for (var i = 0; i < columnWeightedIndices.Length; i++)
                {
                    float weight = columnWeightedIndices[i].Weight;
                    // Zero weights skip the threshold lookup entirely.
                    if (weight == 0f) continue;
                    
                    float[] tTable = landforms!.LandFormsByIndex[columnWeightedIndices[i].Index].TerrainYThresholds;

                    float thresholdY0 = TerrainGenerationLib.ContinueSampleDisplacedYThreshold(lowerY, lowerYFraction, tTable);

                    verticalBlockFinalHeight += thresholdY0 * weight;
                }

                // Blend toward the river terrain Y thresholds near rivers.
                if (blendWithRiverTerrain)
                {
                    // The river terrain is sampled without the upheaval strength, so mountain
                    // uplift does not push the river thresholds upward.
                    TerrainGenerationLib.StartSampleDisplacedYThreshold(r + systemUpheaval - upheavalStrength, MapSizeY - 2, out int vLowerY, out float vLowerYFraction);
                    float vanillaY = TerrainGenerationLib.ContinueSampleDisplacedYThreshold(vLowerY, vLowerYFraction, riverTerrainYThresholds!);
                    // At riverLerp 0 the height is the river threshold, and at 1 it is the
                    // landform blend; 0.5 averages the two.
                    verticalBlockFinalHeight = GameMath.Lerp(vanillaY, verticalBlockFinalHeight, riverLerp);
                }

                // The strength of geological upheaval distortion.
                double geologicalUpheavalDistortionHeight = TerrainGenerationLib.CalcGeoUpheavalTaper(r, systemUpheaval, taperThreshold, geoUpheavalAmplitude, MapSizeY);
                // Upheaval distortion fades out with the same river lerp, so channels are not
                // lifted by tectonic upheaval.
                geologicalUpheavalDistortionHeight *= riverLerp;
                verticalBlockFinalHeight += geologicalUpheavalDistortionHeight;

                // Stream influence lerp
                verticalBlockFinalHeight = TerrainGenerationLib.ApplyStreamThresholdReduction(verticalBlockFinalHeight, streamInfluence);
                
                // The sign decides solidity: positive means the landform threshold is above the
                // noise at this height, i.e. the block is solid.
                var sign = TerrainGenerationLib.FindNoiseSignAtHeight(columnNoise, r, verticalBlockFinalHeight, streamInfluence, canyonNoiseReduction);
                bool currentLandformHeightIsHigherThanNoise = sign > 0;

                // Bit r is set or cleared every time, so leftovers from a previous chunk in the
                // shared buffer are overwritten.
                columnBlockSolidities[r] = currentLandformHeightIsHigherThanNoise;
            }
        }
        
        /// <summary>
        /// Decides the water placement of the stream-influenced columns and groups the water blocks by chunk index.
        /// </summary>
        private Dictionary<int, List<(BlockPos blockPos, int waterBlockId, StreamMapSample streamSample)>> ProcessStreamWaterPlacement(
            TerrainGenerationLib.TerrainGenerationContext context,
            ConcurrentQueue<BlockColumnWaterInfo> blockColumnsNeedingWater,
            StreamBankBlockTracker? streamBankBlockTracker,
            ConcurrentDictionary<WorldMapCoordinate, int> blockColumnHeightCache,
            RiverColumnInfluence[]? riverInfluence = null)
        {
            // Keyed by vertical chunk index (water y / 32). Each list holds in-chunk positions,
            // the chosen water block id and the stream sample. Entries for the same position from
            // several streams are all kept.
            var streamWaterInAChunkYPositionWithBlockId =
                new Dictionary<int, List<(BlockPos blockPos, int waterBlockId, StreamMapSample streamSample)>>();

            // Runs on the calling thread after the parallel pass, so columnResults and the queue
            // are complete when they are read.
            while (blockColumnsNeedingWater.TryDequeue(out var waterInfo))
            {
                // Skip if there's no stream bed influence
                if (waterInfo.StreamSample.bedAlpha < WatershedsConfigAccess.STREAMBED_BLOCK_PLACEMENT_THRESHOLD)
                    continue;

                // Determine if we should place water here
                bool shouldPlaceWater = waterInfo.StreamSample.bedAlpha >= WatershedsConfigAccess.STREAMBED_WATER_PLACEMENT_THRESHOLD;

                // Calculate water depth range
                int waterBottom = waterInfo.BlockColumnCenterHeight - WatershedsConfigAccess.WATER_BELOW_STREAM_BED;
                // Maximum surface above the column center; CalculateWaterHeight lowers it for
                // stream mouths and banks.
                int waterTopMax = waterInfo.BlockColumnCenterHeight + WatershedsConfigAccess.WATER_ABOVE_STREAM_BED_MAXIMUM;
                
                // Surface after mouth fading and bank height limits.
                int waterSurfaceLevel = CalculateWaterHeight(waterInfo, waterTopMax, blockColumnHeightCache);
                
                int x = waterInfo.BlockColumnInChunkCoordinate.X;
                int z = waterInfo.BlockColumnInChunkCoordinate.Z;
                // In-chunk index used to look up this column's solidity and river data.
                int index2d = Mapping.ChunkIndex2d(x, z);

                // Reset for each queued record, so the topmost block of each record's water run
                // gets its type determined once.
                bool anyWaterSet = false;

                // Start the bank search at the average height of the nearest banks, or at the water surface.
                int bankSearchStart = waterSurfaceLevel;
                // Averages whichever nearest banks exist. Left 70 and right 75 give (145 / 2) = 72
                // by integer division, and one bank alone gives its own height.
                if (waterInfo.StreamSample.nearestLeftBankPoint.HasValue || waterInfo.StreamSample.nearestRightBankPoint.HasValue)
                {
                    int bankHeightSum = 0;
                    int bankCount = 0;
                    if (waterInfo.StreamSample.nearestLeftBankPoint.HasValue)
                    {
                        bankHeightSum += GetCachedBlockColumnHeight(waterInfo.StreamSample.nearestLeftBankPoint.Value, blockColumnHeightCache);
                        bankCount++;
                    }
                    if (waterInfo.StreamSample.nearestRightBankPoint.HasValue)
                    {
                        bankHeightSum += GetCachedBlockColumnHeight(waterInfo.StreamSample.nearestRightBankPoint.Value, blockColumnHeightCache);
                        bankCount++;
                    }
                    if (bankCount > 0)
                        bankSearchStart = bankHeightSum / bankCount;
                }

                // Copying the struct still shares the BitArray reference, so the reads below see
                // the terrain pass results.
                ColumnResult columnResult = columnResults[index2d];
                int topSolid = -1;
                // Ground is searched at most a quarter of the map height from the start point,
                // e.g. 64 blocks on a 256-high map.
                int searchLimit = MapSizeY / 4;
                bool columnHasRiverCarving = false;
                int seaLevel = WatershedsMod.SeaLevel;
                // Default stays in place without the Rivers mod; the carving flag is then false,
                // so it is never consulted.
                RiverColumnInfluence columnRiverInfluence = default;
                if (riverInfluence != null)
                {
                    columnRiverInfluence = riverInfluence[index2d];
                    // A river distance of 0 or less marks the column as inside a river channel,
                    // where blocks may be carved away.
                    if (columnRiverInfluence.RiverDistance <= 0d)
                        columnHasRiverCarving = true;
                }

                // A block counts as solid unless a river channel carves it away.
                bool IsEffectivelySolid(int y)
                {
                    // Uses the terrain bit first, then removes blocks the river channel would
                    // carve at this height.
                    if (!columnResult.ColumnBlockSolidities[y]) return false;
                    if (columnHasRiverCarving && RiversCompatibility.ShouldBeCarved(in columnRiverInfluence, y, seaLevel, MapSizeY)) return false;
                    return true;
                }

                // Find the top of the solid ground near the bank height.
                bankSearchStart = Math.Clamp(bankSearchStart, 0, MapSizeY - 1);
                // From a solid start the scan goes up to the first gap, so start 70 with 71 solid
                // and 72 open gives topSolid 71. From a non-solid start it scans down to the first
                // solid block and may leave topSolid at -1 if none lies within the limit.
                if (IsEffectivelySolid(bankSearchStart))
                {
                    // Upper bound stays inside the map and the search limit.
                    for (int y = bankSearchStart + 1; y <= Math.Min(bankSearchStart + searchLimit, MapSizeY - 1); y++)
                    {
                        if (!IsEffectivelySolid(y))
                        {
                            topSolid = y - 1;
                            break;
                        }
                    }
                    // A column solid all the way through the search window treats the start height
                    // as the top.
                    if (topSolid == -1)
                        topSolid = bankSearchStart;
                }
                else
                {
                    // The downward search stops at 0 or at the search limit, whichever is higher.
                    for (int y = bankSearchStart - 1; y >= Math.Max(bankSearchStart - searchLimit, 0); y--)
                    {
                        if (IsEffectivelySolid(y))
                        {
                            topSolid = y;
                            break;
                        }
                    }
                }

                // In the core of the stream bed the water must cover the ground.
                int waterPlacementTop = waterSurfaceLevel;
                // Tributaries scale the core fraction by their multiplier, which changes how much
                // of their bed counts as core.
                float coreBedAlpha = waterInfo.StreamSample.isFromTributary
                    ? (float)(WatershedsConfigAccess.PERCENT_OF_STREAM_BED_AS_CORE_AREA * WatershedsConfigAccess.TRIBUTARY_BED_ALPHA_MULTIPLIER)
                    : (float)WatershedsConfigAccess.PERCENT_OF_STREAM_BED_AS_CORE_AREA;
                // The core is where bed alpha is above the core fraction.
                bool isInStreamCore = waterInfo.StreamSample.bedAlpha > coreBedAlpha;
                // In the core, water that would sit at or below the found ground is raised to one
                // block above it, so the bed is covered.
                if (isInStreamCore && topSolid >= 0 && waterSurfaceLevel <= topSolid)
                    waterPlacementTop = topSolid + 1;
                // Water below sea level is raised to SeaLevel - 1: with sea level 110, a top of
                // 105 becomes 109.
                if (waterPlacementTop < WatershedsMod.SeaLevel)
                    waterPlacementTop = WatershedsMod.SeaLevel - 1;

                // Bank blocks are recorded only when ground was found, and only when the small
                // chunk supplied a tracker.
                if (topSolid >= 0)
                    streamBankBlockTracker?.AddStreamBankBlocksFromColumn(waterInfo, topSolid);

                // Place water
                if (shouldPlaceWater)
                {
                    // Fills from the top down to waterBottom, so the first block handled is the
                    // topmost one and gets the special type check.
                    for (int waterY = waterPlacementTop; waterY >= waterBottom; waterY--)
                    {
                        // World y 75 lands in vertical chunk 2 at local y 11.
                        int chunkWithBlock = waterY / 32;
                        int yPosition = waterY % 32;
                    
                        // A negative water y gives a negative remainder and is skipped, so water
                        // never goes below the world.
                        if (!(yPosition < 0 || yPosition >= 32)){

                            // Starting id is the column's fresh or salt water from the terrain
                            // pass.
                            int previousBlockId = columnResult.WaterBlockID;
                       
                            // Water Block Type
                            int waterBlockType = DetermineWaterBlockType(previousBlockId, waterY, context.CurrentChunkCoordinate, x, z, context.ClimateMapCorners, ref anyWaterSet);
                            // Adds to this vertical chunk's list, creating it on first use.
                            if (streamWaterInAChunkYPositionWithBlockId.TryGetValue(chunkWithBlock, out var streamWaterInAChunk))
                            {
                                streamWaterInAChunk.Add(new(new BlockPos(x, yPosition, z), waterBlockType, waterInfo.StreamSample));
                            }
                            else
                            {
                                // First entry for this vertical chunk starts a new list.
                                List<(BlockPos, int, StreamMapSample)> streamWaterWithBlockId = [new(new BlockPos(x, yPosition, z), waterBlockType, waterInfo.StreamSample)];
                                streamWaterInAChunkYPositionWithBlockId.TryAdd(chunkWithBlock, streamWaterWithBlockId);
                            }
                        }
                    }
                }
            }

            // SetBlocksToChunks places these when its sweep enters each vertical chunk.
            return streamWaterInAChunkYPositionWithBlockId;
        }

        private int CalculateWaterHeight(BlockColumnWaterInfo waterInfo, int waterTopMax, ConcurrentDictionary<WorldMapCoordinate, int> blockColumnHeightCache)
        {
            // Starts at the maximum allowed surface and is only lowered or faded below.
            int waterSurfaceLevel = waterTopMax;
            
            // Fade the water level toward sea level at stream mouths
            if (waterInfo.StreamSample.streamMouthFade > 0.3f)
            {
                // Above a mouth fade of 0.3 the surface blends from sea level toward the maximum
                // by bed alpha. With sea 110, maximum 120 and bed alpha 0.5 it becomes 115, and
                // the cast truncates fractions.
                waterSurfaceLevel = (int)GameMath.Lerp(WatershedsMod.SeaLevel, waterTopMax, waterInfo.StreamSample.bedAlpha);
            }
            
            // Constrain by bank height
            int bankHeightConstraint = CalculateBankHeightConstraint(waterInfo, blockColumnHeightCache);

            // int.MaxValue means no bank was found, so no limit applies.
            if (bankHeightConstraint != int.MaxValue)
            {
                // The surface stays a configured gap below the lowest bank: bank 118 with gap 1
                // caps it at 117.
                waterSurfaceLevel = Math.Min(waterSurfaceLevel, bankHeightConstraint - WatershedsConfigAccess.BANK_TO_WATER_SURFACE_GAP);
            }
            
            return waterSurfaceLevel;
        }

        /// <summary>
        /// Calculates bank height constraint from the nearest bank points and the upstream bank heights.
        /// Returns the minimum height among all valid constraints, or int.MaxValue if there are none,
        /// ensuring water surface prevents waterfalls on steep terrain between upstream and current position.
        /// </summary>
        private int CalculateBankHeightConstraint(BlockColumnWaterInfo waterInfo, ConcurrentDictionary<WorldMapCoordinate, int> blockColumnHeightCache)
        {
            // Always check nearest banks as a baseline constraint
            int nearestBankConstraint = int.MaxValue;
            
            // Starts at int.MaxValue and keeps the lower of the existing bank heights.
            if (waterInfo.StreamSample.nearestLeftBankPoint.HasValue)
            {
                int leftHeight = GetCachedBlockColumnHeight(waterInfo.StreamSample.nearestLeftBankPoint.Value, blockColumnHeightCache);
                nearestBankConstraint = Math.Min(nearestBankConstraint, leftHeight);
            }
            
            if (waterInfo.StreamSample.nearestRightBankPoint.HasValue)
            {
                int rightHeight = GetCachedBlockColumnHeight(waterInfo.StreamSample.nearestRightBankPoint.Value, blockColumnHeightCache);
                nearestBankConstraint = Math.Min(nearestBankConstraint, rightHeight);
            }
            
            // Add upstream constraint if available
            if (waterInfo.UpstreamBankHeights is { Count: > 0 })
            {
                // The lowest upstream bank wins, so water cannot stand higher than any bank a
                // short way upstream.
                int upstreamConstraint = waterInfo.UpstreamBankHeights.Min();
                
                // If we have both upstream and immediate bank constraints, use the minimum
                if (nearestBankConstraint != int.MaxValue)
                {
                    // Both sources present: the lower of nearest-bank and upstream limits is used.
                    return Math.Min(nearestBankConstraint, upstreamConstraint);
                }
                else
                {
                    // Only upstream constraint available
                    return upstreamConstraint;
                }
            }
            
            // No upstream constraint, return immediate bank constraint (or MaxValue if none)
            return nearestBankConstraint;
        }

    /// <summary>
    /// Determines the water block type for a given Y position in a top-down sweep.
    /// Only the first (topmost) water block is determined; all blocks below keep the given water ID.
    /// </summary>
    /// <param name="waterID">Water ID given to the stream.</param>
    /// <param name="waterY">Water level for block.</param>
    /// <param name="chunkCoordinate">The coordinate of the chunk.</param>
    /// <param name="blockInChunkX">To know where our block column is within the chunk.</param>
    /// <param name="blockInChunkZ"></param>
    /// <param name="climateMapCorners">Climate map corners of the chunk.</param>
    /// <param name="hasTopmostWaterBlockBeenSet">Has the topmost water block already been determined.</param>
    private int DetermineWaterBlockType(int waterID, int waterY, SmallChunkMapCoordinate chunkCoordinate, int blockInChunkX, int blockInChunkZ, Mapping.RegionMapCorners climateMapCorners, ref bool hasTopmostWaterBlockBeenSet)
        {
            // After the first call for a record, every deeper block keeps the plain water id.
            if (hasTopmostWaterBlockBeenSet)
                return waterID;

            // The topmost block may be turned into another block type, such as lake ice, based on
            // climate, the x distortion noise and block height.
            var waterBlockType = TerrainGenerationLib.DetermineWaterBlockType(waterID, waterY, chunkCoordinate, new MapCoordinate(blockInChunkX, blockInChunkZ), climateMapCorners, Distort2dx, 32, gcfg.saltWaterBlockId, gcfg.lakeIceBlockId);
            // Set here so the rest of this record's run skips the check.
            hasTopmostWaterBlockBeenSet = true;
            return waterBlockType;
        }
        
        /// <summary>
        /// Sets generated solidities and blocks to their respective chunks of the column.
        /// </summary>
        /// <param name="chunks">Chunks to place the block column into.</param>
        /// <param name="context">Terrain generation context shared by the columns of the chunk.</param>
        /// <param name="streamWaterInAChunkYPositionWithBlockId">Stream water blocks grouped by chunk index.</param>
        /// <param name="terrainHeightMap">World gen terrain height map of the chunk column.</param>
        /// <param name="rainHeightMap">Rain height map of the chunk column; set to the highest solid or water block.</param>
        /// <param name="mapsizeY"> World size max height</param>
        /// <param name="watershedChunk">Watershed chunk whose stream water position tracker records the placed stream water. May be null.</param>
        /// <param name="riverInfluence">River column influence for this chunk column. Null if the River mod is not loaded.</param>
        private void SetBlocksToChunks(IServerChunk[] chunks, TerrainGenerationLib.TerrainGenerationContext context, Dictionary<int, List<(BlockPos blockPos, int waterBlockId, StreamMapSample streamSample)>> streamWaterInAChunkYPositionWithBlockId, 
            ushort[] terrainHeightMap, ushort[] rainHeightMap, int mapsizeY, SmallWatershedChunk watershedChunk,
            RiverColumnInfluence[]? riverInfluence = null)
        {
            // Sweeps the column bottom-up layer by layer, switching to the next vertical chunk
            // every 32 layers. Stream water is placed when a chunk is entered, then post-passes
            // add rapids and river carving and set the map chunk's YMax.
            var currentChunkCoordinate = context.CurrentChunkCoordinate;
            var climateMapCorners = context.ClimateMapCorners;
            var defaultRockQuantity = gcfg.defaultRockId;
            // The sweep starts in chunk 0 at local y 1, because y 0 is filled with mantle
            // separately.
            var currentChunkIndex = 0;
            var yPositionInChunk = 1;
            
            // set the bottom layer to mantle
            IChunkBlocks chunkData = chunks[0].Data;
            // Fills the whole bottom layer of chunk 0 with mantle in one bulk call.
            chunkData.SetBlockBulk(0, 32, 32, gcfg.mantleBlockId);

            // Positions already holding stream water, per vertical chunk, so the sea fill below
            // does not overwrite them.
            Dictionary<int, HashSet<int>> positionsWithFluidsAlreadyLayered = [];
                
            // Fill Chunk
            // Y starts at 1, ends at mapsizeY -1 (so to account mantle layer)
            int blockMapSizeAmount = Math.Min(mapsizeY - 1, chunks.Length * 32);
            // Upper bound is the smaller of mapsizeY - 1 and the total chunk height: 256 with 8
            // chunks gives 255, so y runs 1..254.
            for (int y = 1; y < blockMapSizeAmount; y++)
            {
                for (int indexZ = 0; indexZ < 32; indexZ++)
                {
                    for (int indexX = 0; indexX < 32; indexX++)
                    {
                        // 2D index picks the column's results; the 3D index uses the local y
                        // inside the current chunk.
                        var columnIndexTerrainHeight = Mapping.ChunkIndex2d(indexX, indexZ);
                        var columnArrayPlacement = Mapping.ChunkIndex3d(indexX, yPositionInChunk, indexZ);
                        
                        // Reads results only, so copying the struct is fine; the BitArray is
                        // shared.
                        var columnResult = columnResults[columnIndexTerrainHeight];
                        var columnBlockSolidity = columnResult.ColumnBlockSolidities[y];
                        var columnWaterID = columnResult.WaterBlockID;
                        
                        // Each higher solid block overwrites the terrain height, so after the
                        // sweep it holds the column's highest solid y.
                        if (columnBlockSolidity)
                        {
                            // If is solid, meaning land in this position, set the rock block
                            terrainHeightMap[columnIndexTerrainHeight] = (ushort)y;
                            // Rain height only grows here, so water or stream surfaces set earlier
                            // are not lowered by lower rock.
                            rainHeightMap[columnIndexTerrainHeight] = Math.Max(rainHeightMap[columnIndexTerrainHeight], (ushort)y);
                            // Every solid block becomes the default rock; later passes replace it
                            // with real rock strata.
                            chunkData[columnArrayPlacement] = defaultRockQuantity;
                        }
                        else if (y < WatershedsMod.SeaLevel)
                        {
                            // Below sea level and not land, so fill with water.
                            rainHeightMap[columnIndexTerrainHeight] = (ushort)y;

                            // The sea fill runs only where no stream water was recorded for this
                            // chunk position.
                            if (!positionsWithFluidsAlreadyLayered.TryGetValue(currentChunkIndex, out var positionsWithFluids)
                                || !positionsWithFluids.Contains(columnArrayPlacement))
                            {
                                // Starts as the column's fresh or salt water id.
                                int blockIDForSetFluid = columnWaterID;
                                // Only the top sea layer, SeaLevel - 1, may become another water
                                // block type, for example ice in cold climates.
                                if (y == WatershedsMod.SeaLevel - 1) {
                                    // The topmost water block may become a different block type (e.g. lake ice).
                                    var columnCoordinateInChunk = new MapCoordinate(indexX, indexZ);
                                    blockIDForSetFluid = TerrainGenerationLib.DetermineWaterBlockType(blockIDForSetFluid, y, currentChunkCoordinate, columnCoordinateInChunk, climateMapCorners, Distort2dx, 32, gcfg.saltWaterBlockId, gcfg.lakeIceBlockId);     
                                } 
                                // Open sea blocks below sea level get a fluid, not a solid block.
                                chunkData.SetFluid(columnArrayPlacement, blockIDForSetFluid);
                                 
                            }
                        }
                    }
                }

                // Moves to the next local layer after all 1024 columns of this y are done.
                yPositionInChunk++;
                        
                // On reaching 32 the local y wraps to 0 and the next vertical chunk becomes
                // current.
                if (yPositionInChunk == 32)
                {
                    yPositionInChunk = 0;
                    currentChunkIndex++;
                    // Stops the sweep if the map height reaches past the column's chunks.
                    if (currentChunkIndex >= chunks.Length)
                        break;
                    // The next layers are written into the new chunk's data.
                    chunkData = chunks[currentChunkIndex].Data;

                    // Place stream blocks from position with block IDs Dictionary saved earlier
                    if (streamWaterInAChunkYPositionWithBlockId.TryGetValue(currentChunkIndex, out var streamWaterInCurrentChunkWithBlockId))
                    {
                        // Stream water for this chunk is placed before any of its layers are
                        // swept, so the fluid check above skips these positions.
                        foreach (var (blockPos, blockId, streamSample) in streamWaterInCurrentChunkWithBlockId)
                        {
                            int chunkArrayIndex3d = Mapping.ChunkIndex3d(blockPos.X, blockPos.Y, blockPos.Z);
                            chunkData.SetFluid(chunkArrayIndex3d, blockId);

                            // Same z * 32 + x layout as the map chunk height maps.
                            int chunkArrayIndex2d = (blockPos.Z * 32) + blockPos.X;
                            // World y from vertical chunk index and local y.
                            int mouthCorrectedBlockY = (currentChunkIndex * 32) + blockPos.Y;

                            ushort surface = (ushort)mouthCorrectedBlockY;
                            // Raises the rain height map to the stream surface where water stands
                            // higher than the ground found so far.
                            if (chunks[0].MapChunk.RainHeightMap[chunkArrayIndex2d] < surface)
                                chunks[0].MapChunk.RainHeightMap[chunkArrayIndex2d] = surface;

                            // Track what's placed
                            if (positionsWithFluidsAlreadyLayered.TryGetValue(currentChunkIndex, out var positionsWithFluids))
                                positionsWithFluids.Add(chunkArrayIndex3d);
                            else
                            {
                                // Starts this chunk's set of stream positions.
                                positionsWithFluidsAlreadyLayered.Add(currentChunkIndex, [chunkArrayIndex3d]);
                            }

                            // Schedule a server block update for the water block
                            var worldPos = TerrainGenerationLib.CalculateWorldCoordinates(currentChunkCoordinate, new MapCoordinate(blockPos.X, blockPos.Z));
                            // World position of the placed water block, needed for the update
                            // schedule and edge spreading.
                            var scheduledBlockPos = new BlockPos(worldPos.worldX, mouthCorrectedBlockY, worldPos.worldZ);
                            // A block update is scheduled so the game processes the placed water
                            // after generation.
                            blockAccessor.ScheduleBlockUpdate(scheduledBlockPos);

                            // Add to the stream water position tracker
                            if (watershedChunk is not null)
                            {
                                // Records the placed block in chunk-relative coordinates with its
                                // vertical chunk, push vector and width factor for later stream
                                // water behaviour.
                                watershedChunk.streamWaterPositionTracker.Add(new StreamWaterBlockInfo(
                                    new BlockPos(blockPos.X, blockPos.Y, blockPos.Z), // relative coords in chunk
                                    currentChunkIndex,
                                    CalculateStreamPushVector(streamSample),
                                    streamSample.WidthFactor
                                    ));
                            }

                            // Spread stream water at chunk edges into the adjacent chunks.
                            int j = blockPos.X;
                            // j and l are the in-chunk x and z used to detect chunk edges.
                            int l = blockPos.Z;
                            // Without cross-chunk spreading, edge water is not passed on to
                            // neighbours.
                            var crossChunkSpread = WatershedGeneration?.CrossChunkWaterSpreading;
                            if (crossChunkSpread is not null)
                            {
                                // Spread entries are marked as rapids only when the config enables
                                // them and the stream is steep enough nearby.
                                bool spreadIsRapids = WatershedsConfigAccess.USE_RAPIDS_AT_STREAM_EDGES
                                    && streamSample.maxSteepnessNearby >= WatershedsConfigAccess.RAPIDS_STEEPNESS_THRESHOLD;
                                // An edge block at x 0 queues a spread one block west into the
                                // chunk at X - 1. The other three edges do the same toward east,
                                // north and south, each with level 6.
                                if (j == 0) crossChunkSpread.AddPendingSpread(currentChunkCoordinate.X - 1, currentChunkCoordinate.Z,
                                    new WaterSpreadPosition(new BlockPos(worldPos.worldX - 1, mouthCorrectedBlockY, worldPos.worldZ - 0), 6, currentChunkIndex) { IsRapids = spreadIsRapids });
                                if (j == 31) crossChunkSpread.AddPendingSpread(currentChunkCoordinate.X + 1, currentChunkCoordinate.Z,
                                    new WaterSpreadPosition(new BlockPos(worldPos.worldX + 1, mouthCorrectedBlockY, worldPos.worldZ + 0), 6, currentChunkIndex) { IsRapids = spreadIsRapids });
                                if (l == 0) crossChunkSpread.AddPendingSpread(currentChunkCoordinate.X, currentChunkCoordinate.Z - 1,
                                    new WaterSpreadPosition(new BlockPos(worldPos.worldX - 0, mouthCorrectedBlockY, worldPos.worldZ - 1), 6, currentChunkIndex) { IsRapids = spreadIsRapids });
                                if (l == 31) crossChunkSpread.AddPendingSpread(currentChunkCoordinate.X, currentChunkCoordinate.Z + 1,
                                    new WaterSpreadPosition(new BlockPos(worldPos.worldX + 0, mouthCorrectedBlockY, worldPos.worldZ + 1), 6, currentChunkIndex) { IsRapids = spreadIsRapids });
                            }
                        }
                    }
                }
            }

            // Post-pass: place rapids (flow=7) next to stream water blocks on steep streams.
            if (WatershedsConfigAccess.USE_RAPIDS_AT_STREAM_EDGES && gcfg.waterRapidsBlockId != 0)
            {
                // Fetched separately here because the rapids pass may also queue work for
                // neighbours.
                var crossChunkSpread = WatershedGeneration?.CrossChunkWaterSpreading;
                // Offsets toward -z, +x, +z and -x.
                var edgeOffsets = new int[][] { new[] { 0, -1 }, new[] { 1, 0 }, new[] { 0, 1 }, new[] { -1, 0 } };
                // Runs over every vertical chunk that received stream water.
                foreach (var (chunkIdx, waterList) in streamWaterInAChunkYPositionWithBlockId)
                {
                    // Entries are indexed by their own vertical chunk, not the sweep's last one.
                    IChunkBlocks rapidsChunkData = chunks[chunkIdx].Data;
                    foreach (var (blockPos, blockId, streamSample) in waterList)
                    {
                        // Only steep streams get rapids around their water.
                        if (streamSample.maxSteepnessNearby < WatershedsConfigAccess.RAPIDS_STEEPNESS_THRESHOLD)
                            continue;

                        foreach (var off in edgeOffsets)
                        {
                            int nx = blockPos.X + off[0];
                            int nz = blockPos.Z + off[1];
                            // Neighbours outside the 32x32 footprint cannot be written here, so
                            // they are queued for the neighbour chunk.
                            if (nx < 0 || nx >= 32 || nz < 0 || nz >= 32)
                            {
                                // Cross-chunk: stage for later placement in the neighbor chunk.
                                if (crossChunkSpread is not null)
                                {
                                    var (wx, wz) = TerrainGenerationLib.CalculateWorldCoordinates(currentChunkCoordinate, new MapCoordinate(blockPos.X, blockPos.Z));
                                    int worldY = chunkIdx * 32 + blockPos.Y;
                                    int targetWorldX = wx + off[0];
                                    int targetWorldZ = wz + off[1];
                                    // An arithmetic shift by 5 divides by 32 rounding down, so
                                    // world x -1 maps to chunk -1 and 32 to chunk 1.
                                    int targetChunkX = targetWorldX >> 5;
                                    int targetChunkZ = targetWorldZ >> 5;
                                    // Queued at level 7 and marked as rapids.
                                    crossChunkSpread.AddPendingSpread(targetChunkX, targetChunkZ, new WaterSpreadPosition(new BlockPos(targetWorldX, worldY, targetWorldZ), 7, chunkIdx) { IsRapids = true });
                                }
                                continue;
                            }
                            int nearbyArray = Mapping.ChunkIndex3d(nx, blockPos.Y, nz);
                            // Rapids go only into positions with neither a block nor a fluid, so
                            // they never replace rock or stream water.
                            if (rapidsChunkData[nearbyArray] == 0 && rapidsChunkData.GetFluid(nearbyArray) == 0)
                            {
                                // Placed rapids also get a scheduled block update at their world
                                // position.
                                rapidsChunkData.SetFluid(nearbyArray, gcfg.waterRapidsBlockId);
                                var (worldX, worldZ) = TerrainGenerationLib.CalculateWorldCoordinates(currentChunkCoordinate, new MapCoordinate(nx, nz));
                                int worldY = chunkIdx * 32 + blockPos.Y;
                                blockAccessor.ScheduleBlockUpdate(new BlockPos(worldX, worldY, worldZ));
                            }
                        }
                    }
                }
            }

            // River channels: store river distances and carve the channel columns.
            if (riverInfluence != null)
            {
                // River carving uses the plain fresh water id for all channel water.
                int seaLevel = WatershedsMod.SeaLevel;
                int waterBlockId = gcfg.waterBlockId;

                // Distances are stored as ushort: 12.7 becomes 12, 70000 is capped at 65535, and 0
                // or negative values become 0.
                ushort[] riverDistances = new ushort[1024];
                for (int i = 0; i < riverInfluence.Length; i++)
                {
                    double riverDistance = riverInfluence[i].RiverDistance;
                    riverDistances[i] = riverDistance <= 0d ? (ushort)0 : (ushort)Math.Min(riverDistance, 65535d);
                }
                // Stored on the bottom chunk's map chunk for readers of this chunk column.
                chunks[0].MapChunk.SetModdata("riverDistance", riverDistances);

                for (int indexZ = 0; indexZ < 32; indexZ++)
                {
                    for (int indexX = 0; indexX < 32; indexX++)
                    {
                        int columnIndex = Mapping.ChunkIndex2d(indexX, indexZ);
                        RiverColumnInfluence columnRiverInfluence = riverInfluence[columnIndex];
                        // Only columns inside a channel, with distance 0 or less, are carved.
                        if (columnRiverInfluence.RiverDistance > 0d)
                            continue;

                        // Same vertical bound as the main sweep.
                        int carveMaxY = Math.Min(mapsizeY - 1, chunks.Length * 32);
                        for (int y = 1; y < carveMaxY; y++)
                        {
                            // The Rivers helper decides, height by height, which blocks of the
                            // channel are removed.
                            if (!RiversCompatibility.ShouldBeCarved(in columnRiverInfluence, y, seaLevel, mapsizeY))
                                continue;

                            // Carved heights are mapped to vertical chunk and local y the same way
                            // as stream water.
                            int chunkIndex = y / 32;
                            int yInChunk = y % 32;
                            int index3d = Mapping.ChunkIndex3d(indexX, yInChunk, indexZ);
                            // Below sea level the carved block becomes water with the solid block
                            // cleared; above it both block and fluid are cleared, leaving air.
                            if (y < seaLevel)
                            {
                                // Below sea level the channel fills with water.
                                chunks[chunkIndex].Data.SetFluid(index3d, waterBlockId);
                                // Clears the solid block so only the water fluid stays at this
                                // position.
                                chunks[chunkIndex].Data[index3d] = 0;
                            }
                            else
                            {
                                // Above sea level the position is emptied of both block and fluid.
                                chunks[chunkIndex].Data[index3d] = 0;
                                chunks[chunkIndex].Data.SetFluid(index3d, 0);
                            }
                        }

                        // Lower the height maps when the carve range cuts through the surface.
                        RiversCompatibility.GetCarveRange(in columnRiverInfluence, seaLevel, mapsizeY, out int carveBottom, out int carveTop);
                        // Height maps are lowered only when the surface lies inside the carve
                        // range. With carve range 100..115 and terrain 110, terrain becomes 99 and
                        // rain height becomes max(99, SeaLevel - 1); terrain at 115 or more is
                        // left alone.
                        bool isAboveCarveRange = terrainHeightMap[columnIndex] >= carveTop;
                        bool reachesCarveRange = terrainHeightMap[columnIndex] >= carveBottom;
                        if (!isAboveCarveRange & reachesCarveRange)
                        {
                            // One below the carve bottom, kept at 0 or more.
                            int carvedHeight = Math.Max(carveBottom - 1, 0);
                            terrainHeightMap[columnIndex] = (ushort)carvedHeight;
                            rainHeightMap[columnIndex] = (ushort)Math.Max(carvedHeight, seaLevel - 1);
                        }
                    }
                }
            }
            
            // set max rain height map
            ushort maxRainHeight = 0;
            // YMax becomes the highest rain height of all 1024 columns, after stream water and
            // river carving have adjusted the map.
            for (int k = 0; k < rainHeightMap.Length; k++)
            {
                maxRainHeight = Math.Max(maxRainHeight, rainHeightMap[k]);
            }
            
            chunks[0].MapChunk.YMax = maxRainHeight;
        }

        #endregion
        #region Utility

        /// <summary>
        /// Lerps the terrain octave amplitudes and thresholds for a block column.
        /// </summary>
        /// <param name="blockColumnInChunkCoord">Coordinate of the block column in the chunk.</param>
        /// <param name="terrainOctaves">Terrain octaves of the chunk corners.</param>
        public TerrainGenerationLib.TerrainOctavesSample SampleTerrainOctavesForColumn(
            MapCoordinate blockColumnInChunkCoord,
            TerrainOctaves terrainOctaves)
        {
            // Column offset as a fraction of the chunk; column 16 gives 0.5.
            float chunkDist = 1f / 32;
            
            // Arrays come from the calling thread's temp data, so the returned sample shares them
            // and the next call on the same thread overwrites its values.
            double[] lerpedAmps = TempDataThreadLocal.Value!.LerpedAmplitudes;
            double[] lerpedThresholds = TempDataThreadLocal.Value!.LerpedThresholds;

            for (int i = 0; i < NumberOfOctaves; i++)
            {
                // Amplitudes and thresholds are bilinearly blended between the four chunk corner
                // octave values by the column position.
                lerpedAmps[i] = GameMath.BiLerp(
                    terrainOctaves.octNoiseX0[i],
                    terrainOctaves.octNoiseX1[i],
                    terrainOctaves.octNoiseX2[i],
                    terrainOctaves.octNoiseX3[i],
                    (double)(blockColumnInChunkCoord.X * chunkDist), 
                    (double)(blockColumnInChunkCoord.Z * chunkDist)
                );
                lerpedThresholds[i] = GameMath.BiLerp(
                    terrainOctaves.octThX0[i],
                    terrainOctaves.octThX1[i],
                    terrainOctaves.octThX2[i],
                    terrainOctaves.octThX3[i],
                    (double)(blockColumnInChunkCoord.X * chunkDist), 
                    (double)(blockColumnInChunkCoord.Z * chunkDist)
                );
            }
            // Wraps the thread-local arrays without copying them.
            return new TerrainGenerationLib.TerrainOctavesSample(lerpedAmps, lerpedThresholds);
        }
        
        /// <summary>
        /// Create Distortion Effects for the column being processed.
        /// </summary>
        /// <param name="worldCoordinate">World coordinate for the column being processed.</param>
        /// <param name="blockColumnInChunkCoordinate">Block column in chunk coordinate for the column being processed.</param>
        /// <param name="upheavalMapCorners">Upheaval map corners value</param>
        /// <param name="oceanMapCorners">Ocean map corners value</param>
        /// <param name="streamInfluence">Stream influence on terrain columns; when >0 upheaval distortion is reduced.</param>
        public (TerrainGenerationLib.VectorXZ terrainDistortion, float distortionStrength, float oceanDistortionStrength) CreateDistortionEffectsForColumn(
            WorldMapCoordinate worldCoordinate,
            MapCoordinate blockColumnInChunkCoordinate,
            Mapping.RegionMapCorners upheavalMapCorners,
            Mapping.RegionMapCorners oceanMapCorners,
            float streamInfluence = 0f)
        {
            // The raw distortion from the two axis noises at the column's world position.
            var terrainDistortion = TerrainGenerationLib.NewDistortionNoise(worldCoordinate, Distort2dx, Distort2dz);
            // Scaled by 4 and passed through an isotropic threshold for the terrain offset that
            // CreateColumnNoise adds to the sampling position.
            var finalHeightDisplacementDistortion = TerrainGenerationLib.ApplyIsotropicDistortionThreshold(terrainDistortion * 4, 40, 763.6753236814714);
            // A separate, more strongly scaled distortion feeds only the upheaval calculation.
            var upheavalFinalHeightDisplacementDistortion = TerrainGenerationLib.ApplyIsotropicDistortionThreshold(terrainDistortion * 10, 10, 1909.1883092036783);

            // Upheaval strength from the region corner values and the geological upheaval noise,
            // sampled at the distorted position.
            var upheavalStrength = TerrainGenerationLib.CalcUpheavalDistortion(upheavalMapCorners, blockColumnInChunkCoordinate, worldCoordinate, upheavalFinalHeightDisplacementDistortion, GeoUpheavalNoise, 32);
            // Scale upheaval (tectonic mountains) before combining ocean + upheaval into the
            // total strength, so only the upheaval contribution is reduced by streams.
            upheavalStrength *= (1f - streamInfluence);
            // Ocean distortion from the ocean map corners, scaled with map height and not reduced
            // by streams.
            var oceanDistortionStrength = TerrainGenerationLib.CalcOceanDistortion(oceanMapCorners, blockColumnInChunkCoordinate, 32, MapSizeY);
            // The returned strength is ocean plus stream-reduced upheaval; ocean strength is also
            // returned on its own for the salt water test.
            var distortionStrength = oceanDistortionStrength + upheavalStrength;

            return new(finalHeightDisplacementDistortion, distortionStrength, oceanDistortionStrength);
        }

        public WatershedsNormalizedSimplexFractalNoise.ColumnNoise CreateColumnNoise(
            TerrainGenerationLib.TerrainOctavesSample terrainOctavesSample,
            WorldMapCoordinate columnWorldCoordinate,
            TerrainGenerationLib.VectorXZ terrainDistortion)
        {
            // Vertical scaling taken from the base game's terrain noise setting.
            var baseTerrainScaling = 0.5 / TerraGenConfig.terrainNoiseVerticalScale;

            // Noise is sampled at the distorted world position, so the distortion shifts terrain
            // features sideways.
            return TerrainNoise.ForColumn(
                baseTerrainScaling,
                terrainOctavesSample.lerpedAmplitudes,
                terrainOctavesSample.lerpedThresholds,
                columnWorldCoordinate.X + terrainDistortion.X,
                columnWorldCoordinate.Z + terrainDistortion.Z);
        }

        /// <summary>
        /// Gets the block column height at a specific world coordinate without stream or erosion displacement.
        /// </summary>
        public int GetPreWatershedsBlockColumnHeight(WorldMapCoordinate playerWorldCoordinate)
        {
            // Throws the same cancellation type that chunk generation catches when the mod is
            // disposed.
            if (WatershedsMod.Instance is null)
                throw new OperationCanceledException("WatershedsMod disposed during terrain sampling.");

            // Finds the chunk containing the world column so the same context as chunk generation
            // can be built.
            var chunkCoordinate = Mapping.WorldToMapChunkCoordinate(playerWorldCoordinate.X, playerWorldCoordinate.Z);

            // Create generation context for this specific column
            var context = TerrainGenerationLib.CreateTerrainGenerationContext(
                chunkCoordinate,
                RegionChunkSize,
                RegionSize,
                LandformMapByRegion,
                RegionMapSize,
                landforms!,
                NumberOfOctaves,
                32,
                true);

            // Column offset inside the chunk from the remainder by 32, e.g. world x 100 gives 4.
            var columnInChunkCoordinate = new MapCoordinate(playerWorldCoordinate.X % 32, playerWorldCoordinate.Z % 32);
            
            // Generate noise data for this specific column, without stream influence
            var (_, _, systemUpheaval, oceanDistortionStrength, columnNoise, upheavalStrength) =
                TerrainGenerationLib.GenerateTerrainNoiseDataForColumn(
                    columnInChunkCoordinate,
                    playerWorldCoordinate,
                    context,
                    this,
                    0f,
                    0f,
                    0f);
            
            // Get river influence at this world position
            RiverTerrainInfluence riverInfluence;
            // Without the Rivers mod the influence is None, so the river branch below is skipped.
            if (WatershedsMod.IsRiversLoaded)
            {
                riverInfluence = RiversCompatibility.GetRiverTerrainInfluenceAtWorldPosition(
                    playerWorldCoordinate.X, playerWorldCoordinate.Z);
            }
            else
            {
                riverInfluence = RiverTerrainInfluence.None;
            }

            // Displace terrain height for river channels
            if (riverInfluence.RiverLerp < 1f)
            {
                // Same river reduction as chunk generation, but with no stream or erosion terms
                // because both are zero here.
                float groundToSurface = systemUpheaval - oceanDistortionStrength - upheavalStrength;
                systemUpheaval -= groundToSurface * (1f - riverInfluence.RiverLerp);
            }

            // Stream influence and canyon reduction are 0, so this is the height before any
            // watershed effect.
            int blockHeight = TerrainGenerationLib.CalculateColumnHeight(
                columnInChunkCoordinate,
                context,
                landforms!,
                columnNoise,
                systemUpheaval,
                MapSizeY,
                0f,
                0f,
                riverInfluence.RiverLerp,
                RiversCompatibility.RiverTerrainYThresholds,
                upheavalStrength);
            
            // Apply sea level rise adjustment at coast, mirroring the chunk generation path.
            int seaLevel = WatershedsMod.SeaLevel;
            // The coastal sea level rise adjustment applies only when the climate gives a rainfall
            // of 0 or more.
            float rainfallForRise = TerrainGenerationLib.CalculateRainfallFromClimate(columnInChunkCoordinate, context, 32, blockHeight, playerWorldCoordinate, Distort2dx, Distort2dz);
            if (rainfallForRise >= 0f)
            {
                // Adjusted with stream influence 0, matching the other terms of this pre-watershed
                // query.
                blockHeight = TerrainGenerationLib.ApplySeaLevelRiseAdjustment(blockHeight, rainfallForRise, seaLevel, 0f);
            }

            return blockHeight;
        }
        
        /// <summary>
        /// Returns the terrain height without stream or erosion displacement plus climate-derived values
        /// (climate color, rainfall, temperature, forest and shrub density) for the column.
        /// </summary>
        public WatershedsTerrainColumnSample SamplePreWatershedsColumn(WorldMapCoordinate playerWorldCoordinate)
        {
            // Same cancellation check as the other single-column queries.
            if (WatershedsMod.Instance is null)
                throw new OperationCanceledException("WatershedsMod disposed during terrain sampling.");

            var chunkCoordinate = Mapping.WorldToMapChunkCoordinate(playerWorldCoordinate.X, playerWorldCoordinate.Z);

            var context = TerrainGenerationLib.CreateTerrainGenerationContext(
                chunkCoordinate,
                RegionChunkSize,
                RegionSize,
                LandformMapByRegion,
                RegionMapSize,
                landforms!,
                NumberOfOctaves,
                32,
                true);

            // Same remainder-based column offset as GetPreWatershedsBlockColumnHeight.
            var columnInChunkCoordinate = new MapCoordinate(playerWorldCoordinate.X % 32, playerWorldCoordinate.Z % 32);

            var (_, _, systemUpheaval, oceanDistortionStrength, columnNoise, upheavalStrength) =
                TerrainGenerationLib.GenerateTerrainNoiseDataForColumn(
                    columnInChunkCoordinate,
                    playerWorldCoordinate,
                    context,
                    this,
                    0f,
                    0f,
                    0f);

            RiverTerrainInfluence riverInfluence;
            // River influence is handled exactly as in GetPreWatershedsBlockColumnHeight.
            if (WatershedsMod.IsRiversLoaded)
            {
                riverInfluence = RiversCompatibility.GetRiverTerrainInfluenceAtWorldPosition(
                    playerWorldCoordinate.X, playerWorldCoordinate.Z);
            }
            else
            {
                riverInfluence = RiverTerrainInfluence.None;
            }

            if (riverInfluence.RiverLerp < 1f)
            {
                // No stream or erosion terms to subtract in this pre-watershed path.
                float groundToSurface = systemUpheaval - oceanDistortionStrength - upheavalStrength;
                systemUpheaval -= groundToSurface * (1f - riverInfluence.RiverLerp);
            }

            // The height part of this sample matches GetPreWatershedsBlockColumnHeight step for
            // step.
            int blockHeight = TerrainGenerationLib.CalculateColumnHeight(
                columnInChunkCoordinate,
                context,
                landforms!,
                columnNoise,
                systemUpheaval,
                MapSizeY,
                0f,
                0f,
                riverInfluence.RiverLerp,
                RiversCompatibility.RiverTerrainYThresholds,
                upheavalStrength);

            int seaLevel = WatershedsMod.SeaLevel;
            // Rainfall feeds both the coastal adjustment and the returned Rainfall value.
            float rainfallForRise = TerrainGenerationLib.CalculateRainfallFromClimate(columnInChunkCoordinate, context, 32, blockHeight, playerWorldCoordinate, Distort2dx, Distort2dz);
            if (rainfallForRise >= 0f)
            {
                blockHeight = TerrainGenerationLib.ApplySeaLevelRiseAdjustment(blockHeight, rainfallForRise, seaLevel, 0f);
            }

            // Climate color is sampled with the same distortion noises as the rainfall.
            int climateColor = SampleClimateColor(columnInChunkCoordinate, context, 32, playerWorldCoordinate, Distort2dx, Distort2dz);
            // Both densities are 0 when the map generators are not available.
            SampleForestAndShrubDensity(chunkCoordinate, columnInChunkCoordinate, out float forestDensity, out float shrubDensity);
            // The rainfall used for the rise adjustment may lie outside 0..1; the returned value
            // is clamped.
            float rainfall = System.Math.Clamp(rainfallForRise, 0f, 1f);
            // Temperature is bits 16-23 of the climate color scaled to 0..1, so a value of 128
            // there gives about 0.5.
            float temperature = ((climateColor >> 16) & 0xFF) / 255f;

            return new WatershedsTerrainColumnSample
            {
                Height = blockHeight,
                ClimateColor = climateColor,
                Rainfall = rainfall,
                Temperature = temperature,
                ForestDensity = forestDensity,
                ShrubDensity = shrubDensity
            };
        }

        /// <summary>
        /// Samples the climate color of a column by bilinear interpolation of the climate map corners,
        /// offset by the distortion noise.
        /// </summary>
        private static int SampleClimateColor(
            MapCoordinate blockColumnInChunkCoordinate,
            TerrainGenerationLib.TerrainGenerationContext context,
            int chunkSize,
            WorldMapCoordinate worldCoordinate,
            SimplexNoise distort2dx,
            SimplexNoise distort2dz)
        {
            // All four climate corners at 0 returns 0 at once instead of interpolating.
            if (context.ClimateMapCorners.UpLeft == 0 && context.ClimateMapCorners.UpRight == 0 &&
                context.ClimateMapCorners.BotLeft == 0 && context.ClimateMapCorners.BotRight == 0)
            {
                return 0;
            }

            // The noise offset is divided by the chunk size below, so it is measured in chunk
            // fractions.
            double noiseX = distort2dx.Noise(worldCoordinate.X, worldCoordinate.Z);
            double noiseZ = distort2dz.Noise(worldCoordinate.X, worldCoordinate.Z);
            float chunkRelativeBlockDist = 1f / chunkSize;
            // Column 16 with a noise of 3.2 gives 16 / 32 + 3.2 / 32 = 0.6 along x.
            float climateUpLeftColorLerpX = blockColumnInChunkCoordinate.X * chunkRelativeBlockDist + (float)noiseX / chunkSize;
            float climateUpLeftColorLerpZ = blockColumnInChunkCoordinate.Z * chunkRelativeBlockDist + (float)noiseZ / chunkSize;
            // Interpolates each color channel between the four corners.
            return GameMath.BiLerpRgbColor(climateUpLeftColorLerpX, climateUpLeftColorLerpZ,
                context.ClimateMapCorners.UpLeft, context.ClimateMapCorners.UpRight,
                context.ClimateMapCorners.BotLeft, context.ClimateMapCorners.BotRight);
        }

        /// <summary>
        /// Looks up the region's climate map, derives cached forest and shrub maps from it, and
        /// samples both at the column.
        /// </summary>
        private void SampleForestAndShrubDensity(
            SmallChunkMapCoordinate chunkCoordinate,
            MapCoordinate blockColumnInChunkCoordinate,
            out float forestDensity,
            out float shrubDensity)
        {
            // Both outputs default to 0 so the early return still leaves them assigned.
            forestDensity = 0f;
            shrubDensity = 0f;

            var watershedsGenMaps = WatershedsMod.Instance?.watershedsGenMaps;
            // Any missing generator leaves both densities at 0.
            if (watershedsGenMaps?.climateGen == null || watershedsGenMaps.forestGen == null || watershedsGenMaps.bushGen == null)
            {
                return;
            }

            // Chunk position inside its region and the region itself, by remainder and division
            // with RegionChunkSize: chunk 35 with 16 chunks per region is chunk 3 of region 2.
            var chunkInRegionCoordinate = new MapCoordinate(chunkCoordinate.X % RegionChunkSize, chunkCoordinate.Z % RegionChunkSize);
            var regionCoordinate = new MapCoordinate(chunkCoordinate.X / RegionChunkSize, chunkCoordinate.Z / RegionChunkSize);

            // Climate map for the region from the shared thread-safe cache, used as input to the
            // derived maps.
            var climateMap = Mapping.ThreadSafeRegionCache.GetRegionMap(
                regionCoordinate,
                RegionSize,
                2,
                TerraGenConfig.climateMapScale,
                watershedsGenMaps.climateGen,
                "climate");

            // Forest and shrub maps are built once per region and then reused from their
            // dictionaries.
            var forestMap = GetOrCreateClimateDerivedMap(forestMapByRegion, regionCoordinate, climateMap, watershedsGenMaps.forestGen, TerraGenConfig.forestMapScale);
            var shrubMap = GetOrCreateClimateDerivedMap(shrubMapByRegion, regionCoordinate, climateMap, watershedsGenMaps.bushGen, TerraGenConfig.shrubMapScale);

            // Both densities are read at the same column position.
            forestDensity = SampleDensityMap(forestMap, chunkInRegionCoordinate, blockColumnInChunkCoordinate);
            shrubDensity = SampleDensityMap(shrubMap, chunkInRegionCoordinate, blockColumnInChunkCoordinate);
        }

        private IntDataMap2D GetOrCreateClimateDerivedMap(
            ConcurrentDictionary<int, IntDataMap2D> cache,
            MapCoordinate regionCoordinate,
            IntDataMap2D climateMap,
            MapLayerBase generator,
            int scale)
        {
            // Region key regionZ * RegionMapSize + regionX, so two regions with the same
            // coordinates share one entry.
            int key = regionCoordinate.Z * RegionMapSize + regionCoordinate.X;
            // GetOrAdd may run the factory on more than one thread for the same key, but only one
            // result is stored and returned to all callers.
            return cache.GetOrAdd(key, _ =>
            {
                var derivedMap = new IntDataMap2D();
                // Map size is the region size divided by the scale, plus one padding pixel: 512 /
                // 16 = 32 gives a 33-wide map.
                int scaledRegionMapSize = RegionSize / scale;
                derivedMap.Size = scaledRegionMapSize + 1;
                derivedMap.BottomRightPadding = 1;

                // The generator is locked because its input map is set before GenLayer, and both
                // calls must not interleave with another thread.
                lock (generator)
                {
                    generator.SetInputMap(climateMap, derivedMap);
                    // The generated area starts at the region's offset in scaled pixels and covers
                    // the padded size.
                    derivedMap.Data = generator.GenLayer(regionCoordinate.X * scaledRegionMapSize, regionCoordinate.Z * scaledRegionMapSize, scaledRegionMapSize + 1, scaledRegionMapSize + 1);
                }

                return derivedMap;
            });
        }

        private float SampleDensityMap(IntDataMap2D map, MapCoordinate chunkInRegionCoordinate, MapCoordinate blockColumnInChunkCoordinate)
        {
            // Pixels per chunk: a 32-pixel inner map over 16 chunks gives 2, so chunk 3 reads
            // pixels 6 and 8.
            float region2Chunk = (float)map.InnerSize / RegionChunkSize;
            // The four corner pixels of the chunk's square in the map.
            int topLeft = map.GetUnpaddedInt((int)(chunkInRegionCoordinate.X * region2Chunk), (int)(chunkInRegionCoordinate.Z * region2Chunk));
            int topRight = map.GetUnpaddedInt((int)(chunkInRegionCoordinate.X * region2Chunk + region2Chunk), (int)(chunkInRegionCoordinate.Z * region2Chunk));
            int bottomLeft = map.GetUnpaddedInt((int)(chunkInRegionCoordinate.X * region2Chunk), (int)(chunkInRegionCoordinate.Z * region2Chunk + region2Chunk));
            int bottomRight = map.GetUnpaddedInt((int)(chunkInRegionCoordinate.X * region2Chunk + region2Chunk), (int)(chunkInRegionCoordinate.Z * region2Chunk + region2Chunk));

            // Bilinear blend of the corners by the column's position in the chunk.
            float rawDensity = GameMath.BiLerp(topLeft, topRight, bottomLeft, bottomRight, blockColumnInChunkCoordinate.X / 32f, blockColumnInChunkCoordinate.Z / 32f);
            // Map values are scaled from 0..255 down to 0..1.
            return rawDensity / 255f;
        }
        
        /// <summary>
        /// Gets the block column height at a specific world coordinate after erosion displacement,
        /// without stream displacement.
        /// </summary>
        public int GetPostErosionBlockColumnHeight(WorldMapCoordinate playerWorldCoordinate)
        {
            // Same cancellation check as the other single-column queries.
            if (WatershedsMod.Instance is null)
                throw new OperationCanceledException("WatershedsMod disposed during terrain sampling.");

            var chunkCoordinate = Mapping.WorldToMapChunkCoordinate(playerWorldCoordinate.X, playerWorldCoordinate.Z);

            var context = TerrainGenerationLib.CreateTerrainGenerationContext(
                chunkCoordinate,
                RegionChunkSize,
                RegionSize,
                LandformMapByRegion,
                RegionMapSize,
                landforms!,
                NumberOfOctaves,
                32,
                true);

            // Same remainder-based offset as the other single-column queries.
            var columnInChunkCoordinate = new MapCoordinate(playerWorldCoordinate.X % 32, playerWorldCoordinate.Z % 32);
            
            // Calculate erosion displacement using the same pipeline as the chunk generator
            float heightDisplacementFromErosion = CalculateErosionDisplacement(
                playerWorldCoordinate.X, playerWorldCoordinate.Z, context, columnInChunkCoordinate);
            
            // Only erosion displacement is passed in; stream terms stay 0.
            var (_, _, systemUpheaval, oceanDistortionStrength, columnNoise, upheavalStrength) =
                TerrainGenerationLib.GenerateTerrainNoiseDataForColumn(
                    columnInChunkCoordinate,
                    playerWorldCoordinate,
                    context,
                    this,
                    0f,
                    0f,
                    heightDisplacementFromErosion);
            
            RiverTerrainInfluence riverInfluence;
            // River influence is looked up the same way as in the pre-watershed queries.
            if (WatershedsMod.IsRiversLoaded)
            {
                riverInfluence = RiversCompatibility.GetRiverTerrainInfluenceAtWorldPosition(
                    playerWorldCoordinate.X, playerWorldCoordinate.Z);
            }
            else
            {
                riverInfluence = RiverTerrainInfluence.None;
            }

            if (riverInfluence.RiverLerp < 1f)
            {
                // Erosion is also taken out of the part reduced toward the river channel, as in
                // chunk generation.
                float groundToSurface = systemUpheaval - oceanDistortionStrength - upheavalStrength - heightDisplacementFromErosion;
                systemUpheaval -= groundToSurface * (1f - riverInfluence.RiverLerp);
            }

            // Stream influence and canyon reduction stay 0, so streams do not affect this height.
            int blockHeight = TerrainGenerationLib.CalculateColumnHeight(
                columnInChunkCoordinate,
                context,
                landforms!,
                columnNoise,
                systemUpheaval,
                MapSizeY,
                0f,
                0f,
                riverInfluence.RiverLerp,
                RiversCompatibility.RiverTerrainYThresholds,
                upheavalStrength);
            
            // Apply sea level rise adjustment at coast, mirroring the chunk generation path
            int seaLevel = WatershedsMod.SeaLevel;
            // Same coastal rainfall adjustment as the other queries, with stream influence 0.
            float rainfallForRise = TerrainGenerationLib.CalculateRainfallFromClimate(columnInChunkCoordinate, context, 32, blockHeight, playerWorldCoordinate, Distort2dx, Distort2dz);
            if (rainfallForRise >= 0f)
            {
                blockHeight = TerrainGenerationLib.ApplySeaLevelRiseAdjustment(blockHeight, rainfallForRise, seaLevel, 0f);
            }

            return blockHeight;
        }
        
        /// <summary>
        /// Calculates the erosion displacement at a specific block column.
        /// Replicates the per-column calculation from GenerateTerrainColumns including
        /// the multi-resolution slope calculation and river cooldown factor.
        /// </summary>
        private float CalculateErosionDisplacement(
            int worldX,
            int worldZ,
            TerrainGenerationLib.TerrainGenerationContext context,
            MapCoordinate blockColumnInChunkCoordinate)
        {
            // Mirrors the per-column erosion in GenerateTerrainColumns, but reads config and
            // Rivers data directly instead of snapshots. Returns 0 when erosion is off.
            if (!WatershedsConfigAccess.EROSION_ENABLED) return 0f;

            // Compute the landform map position for this column using the same pattern as the chunk generator
            float regionMapChunkX = context.RegionMapChunkStartCoordinate.X
                + blockColumnInChunkCoordinate.X * context.ChunkPixelSize * context.ChunkBlockDelta;
            float regionMapChunkZ = context.RegionMapChunkStartCoordinate.Z
                + blockColumnInChunkCoordinate.Z * context.ChunkPixelSize * context.ChunkBlockDelta;

            // Erodable landform weight at the same map position the chunk generator uses.
            float depthFraction = TerrainGenerationLib.SumErodableLandformWeightsAt(
                context.LandLerpMap, regionMapChunkX, regionMapChunkZ);
            // No erodable landform means no displacement.
            if (depthFraction <= 0f) return 0f;

            var terrainSampler = WatershedsMod.Instance?.terrainSampler;
            // Without a terrain sampler the slope cannot be measured, as in chunk generation.
            if (terrainSampler == null) return 0f;

            int valleyAltitude = WatershedsMod.SeaLevel;
            float peakAltitude = MapSizeY;
            int worldSeed = api.World.Seed;

            // A fresh slope cache for each call, so single-column queries do not share slope
            // results.
            var slopeCache = new ConcurrentDictionary<(int, int, TerrainChunkSize), MultiResolutionSlopeResult>();
            MultiResolutionSlopeResult slopeResult = MultiResolutionSlopeCalculator.CalculateInterpolatedSlope(
                worldX, worldZ,
                WatershedsConfigAccess.EROSION_SLOPE_RESOLUTION,
                terrainSampler,
                worldSeed,
                slopeCache);
            var uphillCardinal = Mapping.SlopeToCardinalVector(slopeResult.Slope);
            var erosionResult = TerrainErosionFilter.Evaluate(
                worldX, worldZ, slopeResult.Slope.Height, valleyAltitude, peakAltitude, (float)uphillCardinal.X, (float)uphillCardinal.Y);
            // Same difference and scaling as in GenerateTerrainColumns, so both paths give the
            // same value for the same column.
            float verticalDisplacement = erosionResult.AbsoluteHeight - slopeResult.Slope.Height;
            float erosionValue = verticalDisplacement * WatershedsConfigAccess.EROSION_STRENGTH * depthFraction;

            // Apply river cooldown factor
            float cooldownFactor = 1f;
            // River lerp is looked up by world position instead of the per-chunk influence array.
            if (WatershedsMod.IsRiversLoaded)
            {
                var riverInfluence = RiversCompatibility.GetRiverTerrainInfluenceAtWorldPosition(worldX, worldZ);
                cooldownFactor = riverInfluence.RiverLerp;
            }

            return erosionValue * cooldownFactor;
        }

        #endregion

        #region Stream Influenced Waters
        
        private int GetCachedBlockColumnHeight(WorldMapCoordinate coordinate, ConcurrentDictionary<WorldMapCoordinate, int> heightCache)
        {
            // Each world coordinate is computed once per chunk's cache and reused by later
            // columns. The factory may run twice under contention, but both runs yield the same
            // height.
            return heightCache.GetOrAdd(coordinate, (c) =>
            {
                return GetPostStreamBlockColumnHeight(c, WatershedGeneration);
            });
        }

        /// <summary>
        /// Gets the final block column height at a specific world coordinate, including stream and erosion displacement.
        /// Reuses the chunk generation process but optimized for single point queries.
        /// </summary>
        public int GetPostStreamBlockColumnHeight(WorldMapCoordinate playerWorldCoordinate,  WatershedGeneration watershedGeneration)
        {
            // Single-column version of the full pipeline: stream, erosion and river effects
            // applied without writing any blocks.
            var chunkCoordinate = Mapping.WorldToMapChunkCoordinate(playerWorldCoordinate.X, playerWorldCoordinate.Z);
            // Column offset by remainder, as in the other single-column queries.
            var columnInChunkCoordinate = new MapCoordinate(playerWorldCoordinate.X % 32, playerWorldCoordinate.Z % 32);
            // === DISPLACEMENTS ===
            
            // Stream influence
            bool isChunkInfluencedByAStream = false;
            // 1. Small watershed chunk.
            if (watershedGeneration.TryFindChunkWithCoordinates(chunkCoordinate, out var watershedChunk) == TryFindChunkResult.Found)
            {
                // Uses only chunks already in storage; chunks that are not found leave the
                // influence flag false.
                if (watershedChunk.StreamsInfluencingThisChunk.Value != null)
                {
                    isChunkInfluencedByAStream = true;
                }
            }
            // 2. Large watershed chunk containing it.
            var largeChunkCoordinate = chunkCoordinate.ToLargeChunkCoordinate();
            // The large chunk is searched without being generated, unlike SetupStreamInfluence.
            if (watershedGeneration.TryFindLargeChunkWithCoordinates(largeChunkCoordinate, out var largeWatershedChunk) == TryFindChunkResult.Found)
            {
                // Large streams alone are enough to turn on stream sampling for the column.
                if (largeWatershedChunk?.LargeStreamsInfluencingThisChunk.Value != null)
                {
                    isChunkInfluencedByAStream = true;
                }
            }
            
            // Create generation context for this specific column
            var context = TerrainGenerationLib.CreateTerrainGenerationContext(
                chunkCoordinate,
                RegionChunkSize,
                RegionSize,
                LandformMapByRegion,
                RegionMapSize,
                landforms!,
                NumberOfOctaves,
                32,
                true);

            
            // === STREAM INFLUENCE ===
            
            var (streamInfluence, heightDisplacementFromStream, _, _, _, _, canyonNoiseReduction) =
                TerrainGenerationLib.CalculateStreamInfluenceForCoordinate(
                    playerWorldCoordinate, 
                    isChunkInfluencedByAStream, 
                    watershedChunk, 
                    watershedGeneration, 
                    largeWatershedChunk,
                    StreamRoughnessOctaves, 
                    NumberOfOctaves);
            
            
            // === EROSION ===
            
            float heightDisplacementFromErosion = CalculateErosionDisplacement(
                playerWorldCoordinate.X, playerWorldCoordinate.Z, context, columnInChunkCoordinate);
            
            // Generate noise data for this specific column
            var (_, _, systemUpheaval, oceanDistortionStrength, columnNoise, upheavalStrength) =
                TerrainGenerationLib.GenerateTerrainNoiseDataForColumn(
                    columnInChunkCoordinate,
                    playerWorldCoordinate,
                    context,
                    this,
                    streamInfluence,
                    heightDisplacementFromStream,
                    heightDisplacementFromErosion);
            
            // River influence comes from the world-position lookup, not from the chunk array.
            RiverTerrainInfluence riverInfluence;
            if (WatershedsMod.IsRiversLoaded)
            {
                riverInfluence = RiversCompatibility.GetRiverTerrainInfluenceAtWorldPosition(
                    playerWorldCoordinate.X, playerWorldCoordinate.Z);
            }
            else
            {
                riverInfluence = RiverTerrainInfluence.None;
            }

            // Displace terrain height for river channels
            if (riverInfluence.RiverLerp < 1f)
            {
                // Same reduction as in GenerateWorldGenTerrainForColumn, including stream and
                // erosion terms.
                float groundToSurface = systemUpheaval - oceanDistortionStrength - upheavalStrength - heightDisplacementFromStream - heightDisplacementFromErosion;
                systemUpheaval -= groundToSurface * (1f - riverInfluence.RiverLerp);
            }

            // Unlike the pre-watershed queries, stream influence and canyon reduction are passed
            // through here.
            int blockHeight = TerrainGenerationLib.CalculateColumnHeight(
                columnInChunkCoordinate,
                context,
                landforms!,
                columnNoise,
                systemUpheaval,
                MapSizeY,
                streamInfluence,
                canyonNoiseReduction,
                riverInfluence.RiverLerp,
                RiversCompatibility.RiverTerrainYThresholds,
                upheavalStrength);
            
            // Apply sea level rise adjustment at coast, mirroring the chunk generation path
            int seaLevel = WatershedsMod.SeaLevel;
            // Rainfall is computed from the height after stream and erosion effects.
            float rainfallForRise = TerrainGenerationLib.CalculateRainfallFromClimate(columnInChunkCoordinate, context, 32, blockHeight, playerWorldCoordinate, Distort2dx, Distort2dz);
            if (rainfallForRise >= 0f)
            {
                // Stream influence is passed into the coastal adjustment here, unlike the
                // pre-watershed queries that pass 0.
                blockHeight = TerrainGenerationLib.ApplySeaLevelRiseAdjustment(blockHeight, rainfallForRise, seaLevel, streamInfluence);
            }

            // Inside a river channel the terrain stays below the water surface.
            if (riverInfluence.IsInsideChannel)
            {
                // Inside a channel the height is capped below sea level by the bank factor times
                // the space above sea. With BankFactor 0.1, map 256 and sea 110 that is 14, so the
                // height is at most 95.
                int bankFactor = (int)(riverInfluence.BankFactor * (MapSizeY - seaLevel));
                int maxAllowed = seaLevel - bankFactor - 1;
                blockHeight = Math.Min(blockHeight, maxAllowed);
            }

            return blockHeight;
        }

        /// <summary>
        /// Calculates the push vector of stream water from a single stream sample,
        /// scaled by the stream width and reduced near the banks.
        /// </summary>
        public static Vec3d CalculateStreamPushVector(StreamMapSample? streamSample)
        {
            // Config off, no sample or no flow direction all give a zero vector.
            if (!WatershedsConfigAccess.STREAM_WATER_PUSH_ENABLED || streamSample == null || !streamSample.flowDirection.HasValue) return new Vec3d();
        
            // Base push magnitude from config.
            float baseStrength = WatershedsConfigAccess.STREAM_WATER_PUSH_MAGNITUDE;
            // Wider streams push harder, in proportion to the width factor.
            float widthBasedStrength = baseStrength * streamSample.WidthFactor; // Scale with width factor
            
            // Reduce push speed near banks to create calm water zones along streambeds
            float bankPushReductionFactor = WatershedsConfigAccess.STREAM_WATER_PUSH_BANK_SPEED_FACTOR;
            // Strength ranges from the bank factor at bed alpha 0 up to full at bed alpha 1.
            // Factor 0.3 with bed alpha 0.5 gives 0.65.
            float bankBasedStrengthMultiplier = bankPushReductionFactor + streamSample.bedAlpha * (1.0f - bankPushReductionFactor);
            widthBasedStrength *= bankBasedStrengthMultiplier;
            
            // Flow direction components are divided by 1000, so 707 becomes 0.707 before strength
            // scaling; the vertical component is 0.
            float rawX = streamSample.flowDirection.Value.X / 1000.0f * widthBasedStrength;
            float rawZ = streamSample.flowDirection.Value.Z / 1000.0f * widthBasedStrength;
            
            return new Vec3d(rawX, 0, rawZ);
        }

        #endregion

        #region Watersheds Model Used to Depict Flow (rivers, streams, channels, etc)

        /// <summary>
        /// Stores the final computed CurrentLastFlowStage.Magnitude for each chunk
        /// into its modData after flow computation is complete.
        /// </summary>
        private static void StoreWatershedFlowInChunkModdata(IServerChunk chunk, SmallWatershedChunk watershedChunk)
        {
            // Missing chunk or watershed chunk writes nothing.
            if (chunk == null || watershedChunk == null) return;

            double flowMagnitude = 0.0;
            // Drain-type chunks store the fixed value 99999 instead of a computed flow;
            // GetChunkFlowMagnitude uses the same value.
            if (watershedChunk.Type.IsDrainType())
            {
                flowMagnitude = 99_999.0;
            }
            else if (watershedChunk.WaterFlowData?.CurrentLastFlowStage != null)
            {
                // Otherwise the last flow stage's magnitude is stored, or 0 when no flow stage
                // exists.
                flowMagnitude = watershedChunk.WaterFlowData.CurrentLastFlowStage.Magnitude;
            }

            // Serialized as a double under the "watershedFlowMagnitude" key.
            var serialized = SerializerUtil.Serialize(flowMagnitude);
            chunk.SetModdata("watershedFlowMagnitude", serialized);
        }

        #endregion

        #region Groundwater

        /// <summary>
        /// Stores per-column groundwater data (surface height + derived water table depth) into chunk modData.
        /// Uses a 4-chunk bilinear interpolation of the flow magnitudes of this chunk and its +X, +Z and +X+Z
        /// neighbors to smooth boundaries between chunks with different flow magnitudes.
        /// </summary>
        private static void StoreGroundwaterDataInChunkModdata(
            IServerChunk chunk,
            SmallWatershedChunk? watershedChunk,
            ushort[] rainHeightMap,
            SmallChunkMapCoordinate currentChunkCoordinate)
        {
            // Without a chunk or height map nothing is written.
            if (chunk == null || rainHeightMap == null) return;

            // Holds 32 x 32 entries of surface height and water table depth.
            var data = new GroundwaterColumnData(32);
            double chunkFlow = GetChunkFlowMagnitude(watershedChunk);

            // This chunk's flow is the top-left corner; the others stay 0 until neighbours are
            // read.
            double flowTopLeft = chunkFlow;
            double flowTopRight = 0;
            double flowBottomLeft = 0;
            double flowBottomRight = 0;

            var watershedGeneration = WatershedsMod.Instance?.watershedGeneration;
            if (watershedGeneration != null)
            {
                // Neighbours are generated up to the small water flow stage only when groundwater
                // is enabled; otherwise whatever state they already have is read.
                if (WatershedsConfigAccess.GROUNDWATER_ENABLED)
                {
                    // Ensure neighbor chunks have their flows resolved so the bilinear
                    // interpolation uses their actual magnitudes.
                    const GenerationStage flowStage = GenerationStage.SmallWaterFlow;
                    watershedGeneration.EnsureSmallChunkAtStage(currentChunkCoordinate.X + 1, currentChunkCoordinate.Z, flowStage);
                    watershedGeneration.EnsureSmallChunkAtStage(currentChunkCoordinate.X + 1, currentChunkCoordinate.Z + 1, flowStage);
                    watershedGeneration.EnsureSmallChunkAtStage(currentChunkCoordinate.X, currentChunkCoordinate.Z + 1, flowStage);
                }

                // Neighbors that cannot be found return 0.0 from GetNeighborFlowMagnitude.
                flowTopRight = GetNeighborFlowMagnitude(currentChunkCoordinate.X + 1, currentChunkCoordinate.Z);
                // The three neighbours are at +X, +X+Z and +Z, matching the right and bottom
                // corners.
                flowBottomRight = GetNeighborFlowMagnitude(currentChunkCoordinate.X + 1, currentChunkCoordinate.Z + 1);
                flowBottomLeft = GetNeighborFlowMagnitude(currentChunkCoordinate.X, currentChunkCoordinate.Z + 1);
            }

            for (int z = 0; z < 32; z++)
            {
                for (int x = 0; x < 32; x++)
                {
                    // Same z * 32 + x layout as the rain height map.
                    int idx = z * 32 + x;
                    // Surface height is the rain height, so it includes stream water and river
                    // carving adjustments.
                    data.SurfaceY[idx] = rainHeightMap[idx];

                    // Bilinear interpolation across the 4-chunk kernel
                    float wx = x / 31f;
                    // Division by 31 makes column 31 reach weight 1, so it takes the neighbour's
                    // flow exactly. With top-left 100 and top-right 300, column 31 in row 0 gets
                    // 300, the value the +X neighbour's own column 0 starts from.
                    float wz = z / 31f;
                    double top = Lerp(flowTopLeft, flowTopRight, wx);
                    double bottom = Lerp(flowBottomLeft, flowBottomRight, wx);
                    // Rows are blended first, then across z.
                    double flow = Lerp(top, bottom, wz);

                    // Interpolated flow is turned into a water table depth for this column.
                    int depth = CalculateGroundwaterDepth(flow);
                    // Depth is clamped into a byte before storing.
                    data.GroundwaterDepth[idx] = (byte)Math.Clamp(depth, 0, 255);
                }
            }

            // Serialized under the "watershedGroundwater" key of the chunk's mod data.
            byte[] serialized = SerializerUtil.Serialize(data);
            chunk.SetModdata("watershedGroundwater", serialized);
        }

        /// <summary>
        /// Gets the flow magnitude for the current chunk, handling drain type specially.
        /// </summary>
        private static double GetChunkFlowMagnitude(SmallWatershedChunk? watershedChunk)
        {
            // A missing chunk counts as zero flow.
            if (watershedChunk == null) return 0.0;
            if (watershedChunk.Type.IsDrainType())
            {
                // Same drain value as StoreWatershedFlowInChunkModdata, so stored flow and
                // groundwater agree.
                return 99_999.0;
            }
            if (watershedChunk.WaterFlowData?.CurrentLastFlowStage != null)
            {
                // Otherwise the last flow stage's magnitude, or 0 when absent.
                return watershedChunk.WaterFlowData.CurrentLastFlowStage.Magnitude;
            }
            return 0.0;
        }

        /// <summary>
        /// Gets the flow magnitude for a neighbor chunk at the given coordinates.
        /// Returns 0.0 if the chunk cannot be found.
        /// </summary>
        private static double GetNeighborFlowMagnitude(int chunkX, int chunkZ)
        {
            var neighborCoord = new SmallChunkMapCoordinate(chunkX, chunkZ);
            // Searches storage only; any result other than Found gives 0.
            var findResult = WatershedGeneration!.TryFindChunkWithCoordinates(neighborCoord, out var neighborChunk);
            if (findResult != TryFindChunkResult.Found) return 0.0;
            return GetChunkFlowMagnitude(neighborChunk);
        }

        private static double Lerp(double a, double b, double t)
        {
            // Linear interpolation; with t between 0 and 1 the result stays between a and b.
            return a + (b - a) * t;
        }

        /// <summary>
        /// Calculates the water table depth from the flow magnitude.
        /// Linear mapping from flow (0 to the flow threshold) to depth (0 to the configured maximum depth).
        /// </summary>
        private static int CalculateGroundwaterDepth(double flow)
        {
            // No flow = no groundwater
            if (flow <= 0) return 0;

            // Depth rises linearly up to the threshold and stays at the maximum above it.
            // Threshold 1000 and maximum 20 give 5 for flow 250 and 20 for flow 5000, with
            // fractions truncated.
            double threshold = WatershedsConfigAccess.GROUNDWATER_FLOW_THRESHOLD;
            int maxWaterTableDepth = WatershedsConfigAccess.GROUNDWATER_MAX_DEPTH;

            // Normalize and clamp to 0-1
            double normalizedFlow = Math.Min(flow / threshold, 1.0);

            // Cast truncates, so flow just under a step gives the lower depth.
            int depth = (int)(normalizedFlow * maxWaterTableDepth);

            return depth;
        }

        #endregion

        #region Dispose

        public override void Dispose()
        {
            // Both story structure helpers are reset so a new world starts without their old
            // state.
            StoryStructureCoastalOverride.Reset();
            StoryStructureStreamExclusion.Reset();
            // Disposes the per-thread temp arrays; null-conditional because InitWorldGen may never
            // have run.
            TempDataThreadLocal?.Dispose();
            TempDataThreadLocal = null!;
            // Base disposal runs after this generator's own cleanup.
            base.Dispose();
        }
        #endregion
    }
