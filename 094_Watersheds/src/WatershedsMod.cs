/*
 * Sets up the Watersheds mod on the server and the client. Start registers block classes and
 * detects other terrain mods by type name. It applies the Harmony patches once per process and
 * runs compatibility setup for Rivers and Realistic Biome Generation. StartServerSide fetches the
 * replacement map and terrain systems. Unless the static switches turn it off, it then builds the
 * chunk database, a thread limiter, a terrain sampler and the watershed generator, and can attach
 * groundwater detection to matching blocks. Dispose unhooks events, removes this mod's patches,
 * releases those objects and resets many shared static caches, guards and profilers.
 */
using HarmonyLib;
using Microsoft.Data.Sqlite;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.ServerMods;
using Watersheds.BlockEntities;
using Watersheds.Blocks;
using Watersheds.Commands;
using Watersheds.Config;
using Watersheds.Groundwater;
using Watersheds.Network;
using Watersheds.Patches;
using Watersheds.Profiling;
using Watersheds.Sound;
using Watersheds.WorldGen;
using Watersheds.WorldGen.GenMapsReplacement;
using static Watersheds.WorldGen.Mapping;
using Watersheds.WorldGen.Storage;
using Watersheds.WorldGen.Terrain;

namespace Watersheds
{
    public class WatershedsMod : ModSystem
    {
        private Harmony? harmony;
        public ICoreAPI api;
        public ICoreServerAPI serverAPI;
        public ICoreClientAPI clientAPI;
        public WatershedGeneration? watershedGeneration;
        public WatershedsGenMaps? watershedsGenMaps;
        public WatershedsGenTerra? watershedsGenTerra;
        public GenTerraSampler? terrainSampler;
        private WatershedChunkDatabase? watershedChunkDatabase;
        /// <summary>
        /// These five accessors forward to layers held by watershedsGenMaps, so they return null
        /// until StartServerSide has fetched that system.
        /// </summary>
        public MapLayerBase? LandformsGenerator => watershedsGenMaps?.landformsGen;
        public MapLayerBase? TerrainUpheavalGenerator => watershedsGenMaps?.upheavelGen;
        public MapLayerBase? OceanDepthGenerator => watershedsGenMaps?.oceanGen;
        public MapLayerBase? CoastalGenerator => watershedsGenMaps?.coastalGen;
        public MapLayerBase? ClimateZoneGenerator => watershedsGenMaps?.climateGen;
        private Stopwatch? startupTimer;

        // Thread control
        public static SemaphoreSlim? ThreadLimiter { get; private set; }
        /// <summary>
        /// Holds the first WatershedsMod created, because the constructor only assigns it while it
        /// is null; Dispose clears it only when it still points to the instance being disposed.
        /// </summary>
        public static WatershedsMod? Instance { get; set; }
        /// <summary>
        /// Set only on the server when the watershed model is enabled; otherwise it keeps the
        /// default 0.
        /// </summary>
        public static int MaxThreads { get; set; }
        /// <summary>
        /// Falls back to 0 when there is no instance yet or its api or world is not available.
        /// </summary>
        public static int SeaLevel => Instance?.api?.World?.SeaLevel ?? 0;
        /// <summary>
        /// Test switches, all false here; DISABLE_MAPS skips fetching WatershedsGenTerra, and
        /// either DISABLE_MAPS or DISABLE_WATERSHED_MODEL skips building the watershed model in
        /// StartServerSide.
        /// </summary>
        public static bool DISABLE_WATERSHED_MODEL = false;
        public static bool DISABLE_MAPS = false;
        public static bool DISABLE_VIABILITY_GATE = false;
        public static bool DISABLE_BARRIER_APRON = false;

        /// <summary>
        /// A value of 0.0 places this system at the front of the mod loader's ordering, so its
        /// Start and patching run ahead of systems with higher values.
        /// </summary>
        public override double ExecuteOrder()
        {
            return 0.0; // Hijack everything.
        }

        public WatershedsMod()
        {
            Instance ??= this;
        }

        public static bool IsTerraPretyLoaded { get; private set; }
        public static bool IsRiversLoaded { get; private set; }
        public static bool IsRealisticBiomeGenerationLoaded { get; private set; }
        public static bool IsSyreraSeaLevelLoaded { get; private set; }
        public static bool IsBiomesLoaded { get; private set; }

        /// <summary>
        /// Loads on both sides, because Start registers block classes and the well pulley channel
        /// for the server and the client alike.
        /// </summary>
        public override bool ShouldLoad(EnumAppSide side)
        {
            return true;
        }

        public override void Start(ICoreAPI api)
        {
            this.api = api ?? throw new ArgumentNullException(nameof(api));
            api.Logger.Event("WatershedsMod: Setting up the watershed model.");
            api.Logger.Event("WatershedsMod: We may cause a harmless landform error here while Watersheds gets attached to the vintage story code.");
            harmony = new Harmony("WatershedsMod") ?? throw new InvalidOperationException("Failed to create Harmony instance");

            // Register block classes that need server-side registration
            api.RegisterBlockClass("BlockWellPulley", typeof(BlockWellPulley));
            api.RegisterBlockEntityClass("StreamWater", typeof(BlockEntityStreamWater));
            api.RegisterBlockEntityClass("WellPulley", typeof(BlockEntityWellPulley));
            api.RegisterBlockEntityClass("BlockEntityGroundwater", typeof(BlockEntityGroundwater));
            api.RegisterBlockEntityBehaviorClass("Watersheds.BlockEntities.BEBehaviorPulley", typeof(BlockEntities.BEBehaviorPulley));

            // AccessTools.TypeByName returns null when no loaded assembly defines the type, so
            // each flag records whether that mod is present without referencing it directly.
            IsTerraPretyLoaded = AccessTools.TypeByName("TerraPrety.LandformHeights.LandformHeightNoise") != null;
            IsRiversLoaded = AccessTools.TypeByName("Rivers.RiversApi") != null;
            IsRealisticBiomeGenerationLoaded = AccessTools.TypeByName("RealisticBiomeGeneration.RealisticBiomeGenerationModSystem") != null;
            IsSyreraSeaLevelLoaded = AccessTools.TypeByName("SyreraCustomSeaLevel.SyreraCustomSeaLevelMod") != null;
            IsBiomesLoaded = AccessTools.TypeByName("Biomes.BiomesModSystem") != null;

            // Runs before the compatibility setups below, which are handed this same Harmony
            // instance. The server and client sides start in one process, so only the first patches.
            if (!Harmony.HasAnyPatches("WatershedsMod")) harmony.PatchAll();

            if (IsRiversLoaded)
            {
                // The shared Harmony instance is passed in so that any compatibility patches are
                // grouped under the same id that Dispose later removes.
                bool compat = RiversCompatibility.Initialize(harmony);
                if (compat)
                {
                    api.Logger.Event("WatershedsMod: Combining Rivers mod with Watersheds.");
                }
                else
                {
                    // Clearing the flag stops StartServerSide from registering Rivers events for a
                    // setup that failed.
                    IsRiversLoaded = false;
                    api.Logger.Warning("WatershedsMod: Rivers mod detected but the compatability failed.");
                }
            }

            if (IsRealisticBiomeGenerationLoaded)
            {
                bool compat = RealisticBiomeGenerationCompatibility.Initialize(harmony);
                if (compat)
                {
                    api.Logger.Event("WatershedsMod: Hooking Watersheds into Realistic Biome Generation.");
                }
                else
                {
                    IsRealisticBiomeGenerationLoaded = false;
                    api.Logger.Warning("WatershedsMod: Realistic Biome Generation detected but the compatability failed.");
                }
            }

            // The server only declares the message type, because it sends packets; the client
            // registers the same channel name and type and adds the handler, and both sides must
            // match for packets to decode.
            if (api.Side == EnumAppSide.Server)
            {
                (api as ICoreServerAPI).Network
                    .RegisterChannel("wellpulleyanim")
                    .RegisterMessageType<WellPulleyAnimPacket>();
            }
        }

        public override void StartServerSide(ICoreServerAPI serverAPI)
        {
            this.serverAPI = serverAPI ?? throw new ArgumentNullException(nameof(serverAPI));

            // Initialize the partially lit chunk fix system
            PartiallyLitChunkFixPatch.Initialize(serverAPI);

            // The new object is discarded, so it is built only for the work its constructor does.
            _ = new WatershedsConfigAccess(api);

            // Throws at once if the map system is missing, because the generator accessors above
            // depend on it.
            watershedsGenMaps = serverAPI.ModLoader.GetModSystem<WatershedsGenMaps>(true) ??
                                throw new InvalidOperationException("Failed to get WatershedsGenMaps");

            if (!DISABLE_MAPS)
            {
                watershedsGenTerra = serverAPI.ModLoader.GetModSystem<WatershedsGenTerra>(true) ??
                                     throw new InvalidOperationException("Failed to get WatershedsGenTerra");
            }
            else
            {
                serverAPI.Logger.Event("Watersheds map and terraingen replacements disabled for testing.");
            }

            // This handler is removed again in Dispose.
            serverAPI.Event.OnTrySpawnEntity += PreventNonFishStreamSpawnPatch.OnTrySpawnEntity;

            if (IsRiversLoaded)
            {
                RiversCompatibility.RegisterEvents(serverAPI);
            }

            if (IsBiomesLoaded)
            {
                // A failed setup clears IsBiomesLoaded so that later checks treat Biomes as
                // absent.
                bool compat = BiomesCompatibility.Initialize(serverAPI);
                if (!compat)
                {
                    IsBiomesLoaded = false;
                }
            }

            // watershedsGenTerra is only fetched when DISABLE_MAPS is false, so also requiring
            // that here means the sampler and generator always receive the fetched terrain system.
            if (!DISABLE_WATERSHED_MODEL && !DISABLE_MAPS)
            {
                watershedChunkDatabase = new WatershedChunkDatabase(api, "WatershedsDatabase.sqlite");
                // Caps worker threads at the core count and at 4 in hosted mode or 10 otherwise;
                // for example 16 cores unhosted gives 10, 16 cores hosted gives 4, and 2 cores
                // gives 2.
                MaxThreads = Math.Min(Environment.ProcessorCount, serverAPI.Server.Config.HostedMode ? 4 : 10);
                // The initial and maximum counts are equal, so every slot starts free and at most
                // MaxThreads holders can run at once.
                ThreadLimiter = new SemaphoreSlim(MaxThreads, MaxThreads);
                terrainSampler = new GenTerraSampler(serverAPI, watershedsGenTerra);
                // The timer is started before the generator is built and is handed to it, so its
                // time counts from this point of server startup.
                startupTimer = Stopwatch.StartNew();
                watershedGeneration = new WatershedGeneration(serverAPI, watershedsGenTerra, startupTimer, watershedChunkDatabase, terrainSampler);

                // Register commands
                WatershedsModCommands commands = new WatershedsModCommands(api, this);
                commands.RegisterCommands();

                if (WatershedsConfigAccess.GROUNDWATER_ENABLED)
                {
                    RegisterGroundwaterDetection(serverAPI);
                }
            }
            else
            {
                serverAPI.Logger.Event("Watershed model disabled for testing.");
            }
        }

        public override void StartClientSide(ICoreClientAPI clientAPI)
        {
            this.clientAPI = clientAPI;
            _ = new WatershedsConfigAccess(api);
            clientAPI.Network
                .RegisterChannel("wellpulleyanim")
                .RegisterMessageType<WellPulleyAnimPacket>()
                .SetMessageHandler<WellPulleyAnimPacket>(packet =>
                {
                    var be = clientAPI.World.BlockAccessor.GetBlockEntity(packet.GetBlockPos())
                             as BlockEntityWellPulley;
                    be?.OnAnimationPacket(packet);
                });
        }

        private void RegisterGroundwaterDetection(ICoreServerAPI api)
        {
            foreach (var block in api.World.Blocks)
            {
                // Entries without a code path are skipped, because the relevance test below reads
                // that path.
                if (block == null || block.Code?.Path == null) continue;

                string path = block.Code.Path;
                bool isRelevant = path.StartsWith("soil-") ||
                                  path.StartsWith("gravel-") ||
                                  path.Contains("cracked") ||
                                  path.Contains("sandstone") ||
                                  path.Contains("limestone") ||
                                  path.Contains("chalk") ||
                                  path.Contains("conglomerate") ||
                                  path.Contains("bauxite") ||
                                  path.Contains("dolostone") ||
                                  path.Contains("pumice");

                if (isRelevant)
                {
                    // Builds a new array with the detector added after the block's existing
                    // behaviors, leaving their order unchanged.
                    block.BlockBehaviors = [.. block.BlockBehaviors, new BlockBehaviorGroundwaterDetector(block)];
                }
            }

            api.Event.DidPlaceBlock += OnDidPlaceBlockForGroundwater;
            // Records the subscription so that Dispose only unhooks a handler that was actually
            // added.
            _didPlaceBlockHandlerRegistered = true;
        }

        private bool _didPlaceBlockHandlerRegistered = false;

        /// <summary>
        /// When a block is placed, any groundwater block entity directly beside it whose target
        /// water position is that exact spot is cleaned up and removed.
        /// </summary>
        private void OnDidPlaceBlockForGroundwater(IServerPlayer byPlayer, int oldBlockId, BlockSelection blockSel, ItemStack byItemStack)
        {
            ICoreServerAPI? api = serverAPI;
            if (api == null || blockSel?.Position == null) return;

            BlockPos placedPos = blockSel.Position;

            // Only the four horizontal neighbours are checked; a groundwater entity above or below
            // the placed block is not found here.
            BlockPos[] checkPositions =
            [
                placedPos.NorthCopy(),
                placedPos.EastCopy(),
                placedPos.SouthCopy(),
                placedPos.WestCopy()
            ];

            foreach (BlockPos pos in checkPositions)
            {
                if (api.World.BlockAccessor.GetBlockEntity(pos) is BlockEntityGroundwater groundwater)
                {
                    BlockPos target = groundwater.TargetWaterPos;
                    // Compares the coordinates one by one instead of comparing the position
                    // objects themselves.
                    if (target != null &&
                        target.X == placedPos.X &&
                        target.Y == placedPos.Y &&
                        target.Z == placedPos.Z)
                    {
                        groundwater.CleanupAndRemove();
                    }
                }
            }
        }

        /// <summary>
        /// Any exception is logged and rethrown; if it happens after api has been set to null,
        /// nothing is logged.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                // Clear static instance
                if (Instance == this)
                {
                    Instance = null;
                }

                // Unhook events
                if (serverAPI?.Event != null)
                {
                    // Both unhooks go through serverAPI, so on the client, where it was never set,
                    // this block is skipped.
                    serverAPI.Event.OnTrySpawnEntity -= PreventNonFishStreamSpawnPatch.OnTrySpawnEntity;
                    if (_didPlaceBlockHandlerRegistered)
                    {
                        serverAPI.Event.DidPlaceBlock -= OnDidPlaceBlockForGroundwater;
                        _didPlaceBlockHandlerRegistered = false;
                    }
                }

                // Unpatch Harmony
                if (harmony != null)
                {
                    // Removes only the patches registered under this id, leaving other mods'
                    // Harmony patches in place.
                    harmony.UnpatchAll("WatershedsMod");
                    harmony = null;
                }

                // Clean up database
                if (watershedChunkDatabase != null)
                {
                    watershedChunkDatabase = null;
                }

                // Clean up watershed generation if needed
                if (watershedGeneration != null)
                {
                    watershedGeneration.Dispose();
                    watershedGeneration = null;
                }

                // Dispose thread limiter
                if (ThreadLimiter != null)
                {
                    ThreadLimiter.Dispose();
                    ThreadLimiter = null;
                }

                // These static caches, guards and compatibility states outlive the instance, so
                // they are reset here so that a later world in the same process starts fresh.
                WatershedsConfigAccess.Instance = null;
                ThreadSafeRegionCache.Dispose();
                PartiallyLitChunkFixPatch.Dispose();
                StreamSoundManager.Dispose();
                TerrainGenerationLib.DisposeContextCache();
                NoiseLandformsLoadGuard.Reset();
                TerraPretyLoadLandformsGuard.Reset();
                TerraPretyConstructorGuard.Reset();
                TerraPretyThreadSafeState.Reset();
                RiversCompatibility.Reset();
                RealisticBiomeGenerationCompatibility.Reset();
                BiomesCompatibility.Reset();
                // Empties Microsoft.Data.Sqlite's connection pools, so pooled connections to the
                // chunk database file are closed.
                SqliteConnection.ClearAllPools();
                GlobalWorkCoordinatorProfiler.Reset();
                GlobalWorkUnitProfiler.Reset();
                GlobalTerrainSampleProfiler.Reset();
                GCAllocationProfiler.Reset();

                watershedsGenMaps = null;
                watershedsGenTerra = null;
                api = null;
                serverAPI = null;
                clientAPI = null;

                GC.SuppressFinalize(this);
                base.Dispose();
            }
            catch (Exception e)
            {
                api?.Logger.Error("Error during WatershedsMod disposal: " + e.Message);
                throw;
            }
        }
    }
}
