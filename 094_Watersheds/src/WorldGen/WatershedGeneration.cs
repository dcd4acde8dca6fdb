/*
 * Entry point for watershed world generation on the server. Construction checks the stored
 * work-unit config against the current one and aborts on any mismatch; otherwise it builds the
 * chunk storage, the cross-chunk water spreading system and the viability gate, then hooks suspend
 * and resume. Each chunk column request is turned into small-chunk map coordinates and driven to
 * its ceiling: the viability gate chooses how far work should run, and a lazily created
 * WorkCoordinator does the work. Public entry points bounds-check coordinates by dividing the
 * world size by 32 blocks per chunk, and return null or OutOfBounds outside the map. Dispose
 * unhooks the events and releases the coordinator, water spreading and storage.
 */
using System.Diagnostics;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Storage;
using Watersheds.WorldGen.Terrain;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.Water;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue.WorkCoordinator;

namespace Watersheds.WorldGen;

public class WatershedGeneration : IDisposable
{
    public static readonly int FIRST_FLOW_STAGE_INDEX = 2;

    public WavefrontViabilityGate ViabilityGate { get; }

    public ICoreServerAPI api;
    public WatershedsGenTerra genTerra;
    public WatershedChunkStorage chunkStorage;
    private readonly GenTerraSampler terrainSampler;
    /// <summary>
    /// Created on first demand through GetOrCreateWorkCoordinator, with double-checked locking on
    /// workCoordinatorLock. TryQueuePrefetch reads the field directly, so a prefetch never creates
    /// the coordinator.
    /// </summary>
    private WorkCoordinator _workCoordinator;
    private readonly object workCoordinatorLock = new();
    private bool firstChunkProcessed = false;
    private bool firstChunkSeen = false;
    private Stopwatch startupTimer;

    public CrossChunkWaterSpreadingSystem CrossChunkWaterSpreading { get; private set; }

    public WorkCoordinator WorkCoordinator => GetOrCreateWorkCoordinator();

    public WatershedGeneration(ICoreServerAPI api, WatershedsGenTerra genTerra, Stopwatch startupTimer, WatershedChunkDatabase watershedChunkDatabase, GenTerraSampler terrainSampler)
    {
        this.api = api;
        this.genTerra = genTerra;
        this.startupTimer = startupTimer;
        this.terrainSampler = terrainSampler;

        // Changing the config that defines work units after a world has stored it would make saved
        // chunk progress inconsistent, so a mismatch stops generation here.
        var validationResult = watershedChunkDatabase.ValidateOrStoreWorkUnitConfig();
        if (!validationResult.IsValid)
        {
            this.api.Logger.Error("[Watersheds] WorldGen stopped as the following modified configs can't be changed on a world without corrupting it. Change them back in the config files and restart the world.");
            foreach (var line in validationResult.MismatchDetails)
            {
                this.api.Logger.Error("[Watersheds]   " + line);
            }
            // Throwing here aborts construction before the chunk storage registers its handlers and
            // before the suspend and resume handlers are hooked.
            throw new WatershedConfigMismatchException(validationResult.MismatchDetails);
        }

        // The storage and the viability gate both receive this instance. The gate reaches the
        // storage and the Ensure methods through it, so both must exist before any chunk request
        // arrives.
        this.chunkStorage = new WatershedChunkStorage(watershedChunkDatabase, this);
        this.CrossChunkWaterSpreading = new CrossChunkWaterSpreadingSystem(api);
        this.ViabilityGate = new WavefrontViabilityGate(this);

        // Hook server suspend/resume events to pause/resume generation
        this.api.Event.ServerSuspend += OnServerSuspend;
        this.api.Event.ServerResume += OnServerResume;
    }
    /// <summary>
    /// The startup timer is stopped and logged only after the first request whose chunk is in
    /// bounds and returns non-null. An out-of-bounds request therefore does not end the startup
    /// measurement.
    /// </summary>
    public void AddWatershedChunkEvent(IChunkColumnGenerateRequest request)
    {
        var smallChunkCoords = new SmallChunkMapCoordinate(request.ChunkX, request.ChunkZ);
        if (!this.firstChunkSeen)
        {
            this.firstChunkSeen = true;
        }
        var smallWatershedChunk = EnsureSmallChunkToCeiling(smallChunkCoords.X, smallChunkCoords.Z);
        if (smallWatershedChunk is null) return;
        if (!this.firstChunkProcessed)
        {
            this.firstChunkProcessed = true;
            this.startupTimer.Stop();
            api.Logger.Notification($"Watersheds time between launch and first chunk generation: {this.startupTimer.ElapsedMilliseconds}ms");
        }
    }
    public TryFindChunkResult TryFindChunkWithCoordinates(SmallChunkMapCoordinate chunkMapCoordinate, out SmallWatershedChunk watershedChunk)
    {
        // MapSizeX / 32 turns the block width into a count of chunks. For example, a
        // 1024-block-wide map gives 32 chunks, so valid X values are 0 to 31.
        if (chunkMapCoordinate.X < 0 || chunkMapCoordinate.X >= api.WorldManager.MapSizeX / 32 ||
            chunkMapCoordinate.Z < 0 || chunkMapCoordinate.Z >= api.WorldManager.MapSizeZ / 32)
        {
            watershedChunk = null;
            return TryFindChunkResult.OutOfBounds;
        }
        var existingChunk = this.chunkStorage.GetSmall((chunkMapCoordinate.X, chunkMapCoordinate.Z));
        if (existingChunk == null)
        {
            watershedChunk = null;
            return TryFindChunkResult.NotYetCreated;
        }
        watershedChunk = existingChunk;
        // A stored chunk whose own coordinate differs is only logged at debug level; it is still
        // returned as Found.
        if (chunkMapCoordinate != watershedChunk.Coordinate)
        {
            api.Logger.Debug($"Found chunk at X:{chunkMapCoordinate.X}, Z:{chunkMapCoordinate.Z}. " +
                $"Stored coordinates: X:{watershedChunk.Coordinate.X}, Z:{watershedChunk.Coordinate.Z}");
        }
        return TryFindChunkResult.Found;
    }

    private WorkCoordinator GetOrCreateWorkCoordinator()
    {
        if (_workCoordinator is not null) return _workCoordinator;
        lock (workCoordinatorLock)
        {
            // The second check inside the lock stops two threads that both saw null from creating
            // two coordinators. The return goes through the property, which now finds the field
            // set.
            if (_workCoordinator is not null) return _workCoordinator;
            _workCoordinator = new WorkCoordinator(this, chunkStorage, api, genTerra.RegionSize, terrainSampler);
            return WorkCoordinator;
        }
    }

    public SmallWatershedChunk EnsureSmallChunkComplete(int chunkX, int chunkZ)
    {
        if (chunkX < 0 || chunkX >= api.WorldManager.MapSizeX / 32 ||
            chunkZ < 0 || chunkZ >= api.WorldManager.MapSizeZ / 32)
        {
            return null;
        }
        var coord = GetOrCreateWorkCoordinator();
        return coord.EnsureSmallChunkComplete(chunkX, chunkZ);
    }

    public SmallWatershedChunk EnsureSmallChunkToCeiling(int chunkX, int chunkZ)
    {
        if (chunkX < 0 || chunkX >= api.WorldManager.MapSizeX / 32 ||
            chunkZ < 0 || chunkZ >= api.WorldManager.MapSizeZ / 32)
        {
            return null;
        }
        var coord = GetOrCreateWorkCoordinator();
        // With the gate disabled, every chunk is taken to completion regardless of stream
        // viability.
        if (WatershedsMod.DISABLE_VIABILITY_GATE)
        {
            return coord.EnsureSmallChunkComplete(chunkX, chunkZ);
        }
        // The ceiling is the small final preparation when a stream is possible, otherwise the gate
        // floor. When it is the final preparation, the barrier aprons of every chunk within the
        // final-preparation radius are computed and cached before the coordinator is asked to run
        // up to that work unit.
        var ceiling = ViabilityGate.ComputeSmallCeiling(chunkX, chunkZ);
        if (!WatershedsMod.DISABLE_BARRIER_APRON && ceiling == WorkUnitDefinitions.SMALL_FINAL_PREPARATION)
        {
            ViabilityGate.EnsureReachableApronsForValidationSet(chunkX, chunkZ, ChunkScale.Small);
        }
        return coord.EnsureSmallChunkAtWorkUnit(chunkX, chunkZ, ceiling);
    }

    public LargeWatershedChunk EnsureLargeChunkComplete(int chunkX, int chunkZ)
    {
        // A large chunk spans small-chunk indices 2X and 2X+1 on each axis, and both must lie
        // inside the map. For example, with 100 small chunks across, large X 49 covers 98 and 99
        // and is valid, while X 50 would need 100 and is out of bounds.
        var n1X = chunkX * 2;
        var n1Z = chunkZ * 2;
        var n2X = n1X + 1;
        var n2Z = n1Z + 1;
        if (n1X < 0 || n2X >= api.WorldManager.MapSizeX / 32 || n1Z < 0 || n2Z >= api.WorldManager.MapSizeZ / 32)
        {
            return null;
        }
        var coord = GetOrCreateWorkCoordinator();
        return coord.EnsureLargeChunkComplete(chunkX, chunkZ);
    }

    public LargeWatershedChunk EnsureLargeChunkToCeiling(int chunkX, int chunkZ)
    {
        var n1X = chunkX * 2;
        var n1Z = chunkZ * 2;
        var n2X = n1X + 1;
        var n2Z = n1Z + 1;
        if (n1X < 0 || n2X >= api.WorldManager.MapSizeX / 32 || n1Z < 0 || n2Z >= api.WorldManager.MapSizeZ / 32)
        {
            return null;
        }
        var coord = GetOrCreateWorkCoordinator();
        if (WatershedsMod.DISABLE_VIABILITY_GATE)
        {
            return coord.EnsureLargeChunkComplete(chunkX, chunkZ);
        }
        // Large chunks without a possible stream stop at the large slope sample rather than a
        // separate gate floor.
        var ceiling = ViabilityGate.ComputeLargeCeiling(chunkX, chunkZ);
        if (!WatershedsMod.DISABLE_BARRIER_APRON && ceiling == WorkUnitDefinitions.LARGE_FINAL_PREPARATION)
        {
            ViabilityGate.EnsureReachableApronsForValidationSet(chunkX, chunkZ, ChunkScale.Large);
        }
        return coord.EnsureLargeChunkAtWorkUnit(chunkX, chunkZ, ceiling);
    }

    public void TryQueuePrefetch(int chunkX, int chunkZ)
    {
        var coord = _workCoordinator; // the WorkCoordinator property would create the coordinator; skip until it exists
        if (coord is null) return;
        if (chunkX < 0 || chunkX >= this.api.WorldManager.MapSizeX / 32 ||
            chunkZ < 0 || chunkZ >= this.api.WorldManager.MapSizeZ / 32)
        {
            return;
        }
        // Uses only the cached stream-possible answer, so a prefetch never starts a viability
        // flood. A cache miss or a negative answer both give the gate floor.
        var target = WatershedsMod.DISABLE_VIABILITY_GATE
            ? WorkUnitDefinitions.SMALL_FINAL_PREPARATION
            : ViabilityGate.ComputeSmallPrefetchTarget(chunkX, chunkZ);
        coord.TryPushIfReadyUnderCap(chunkX, chunkZ, target);
    }

    public SmallWatershedChunk EnsureSmallChunkAtStage(int chunkX, int chunkZ, GenerationStage stage)
    {
        // Unlike the other entry points, this does no bounds check of its own. The viability gate
        // classifies a cell as out of bounds before it asks for that cell's slope sample.
        var coord = GetOrCreateWorkCoordinator();
        return coord.EnsureSmallChunkAtStage(chunkX, chunkZ, stage);
    }

    public LargeWatershedChunk EnsureLargeChunkAtStage(int chunkX, int chunkZ, GenerationStage stage)
    {
        var coord = GetOrCreateWorkCoordinator();
        return coord.EnsureLargeChunkAtStage(chunkX, chunkZ, stage);
    }

    public TryFindChunkResult TryFindLargeChunkWithCoordinates(LargeChunkMapCoordinate chunkMapCoordinate, out LargeWatershedChunk largeChunk)
    {
        var n1X = chunkMapCoordinate.X * 2;
        var n1Z = chunkMapCoordinate.Z * 2;
        var n2X = n1X + 1;
        var n2Z = n1Z + 1;

        if (n1X < 0 || n2X >= api.WorldManager.MapSizeX / 32 ||
            n1Z < 0 || n2Z >= api.WorldManager.MapSizeZ / 32)
        {
            largeChunk = null;
            return TryFindChunkResult.OutOfBounds;
        }
        var existingChunk = this.chunkStorage.GetLarge((chunkMapCoordinate.X, chunkMapCoordinate.Z));
        if (existingChunk == null)
        {
            largeChunk = null;
            return TryFindChunkResult.NotYetCreated;
        }
        largeChunk = existingChunk;
        if (chunkMapCoordinate != largeChunk.Coordinate)
        {
            api.Logger.Debug($"Found large chunk at X:{chunkMapCoordinate.X}, Z:{chunkMapCoordinate.Z}. " +
                $"Stored coordinates: X:{largeChunk.Coordinate.X}, Z:{largeChunk.Coordinate.Z}");
        }
        return TryFindChunkResult.Found;
    }

    /// <summary>
    /// Set and cleared by the server suspend and resume events and read by generation threads;
    /// volatile keeps those reads from using a stale value.
    /// </summary>
    private volatile bool shouldSuspend = false;
    private EnumSuspendState OnServerSuspend()
    {
        shouldSuspend = true;
        // Ready tells the server this handler has settled into the suspended state.
        return EnumSuspendState.Ready;
    }

    private void OnServerResume()
    {
        shouldSuspend = false;
    }

    /// <summary>
    /// Suspends execution while a server suspend state is active.
    /// Optionally stops/resumes a caller stopwatch so paused time isn't counted.
    /// </summary>
    /// <param name="callerStopwatch">Stopwatch to pause while waiting; pass null to ignore.</param>
    private void WaitForServerResume(Stopwatch callerStopwatch)
    {
        if (!IsServerSuspended()) return;

        callerStopwatch?.Stop();

        while (IsServerSuspended())
        {
            Thread.Sleep(50);
        }

        callerStopwatch?.Start();
    }

    private bool IsServerSuspended()
    {
        // Generation also counts as suspended in any run phase other than RunGame or WorldReady,
        // so a wait holds until the server has reached one of those phases and no suspend is
        // pending.
        return shouldSuspend || (api.Server.CurrentRunPhase != EnumServerRunPhase.RunGame && api.Server.CurrentRunPhase != EnumServerRunPhase.WorldReady);
    }

    public void Dispose()
    {
        // Deregister event handlers to prevent post-dispose callbacks
        if (api?.Event != null)
        {
            api.Event.ServerSuspend -= OnServerSuspend;
            api.Event.ServerResume -= OnServerResume;
        }

        // The coordinator was built with chunkStorage, so it is disposed before the storage it
        // uses. Nulling the field makes a later TryQueuePrefetch return immediately.
        _workCoordinator?.Dispose();
        _workCoordinator = null;
        CrossChunkWaterSpreading?.Clear();
        CrossChunkWaterSpreading = null;
        chunkStorage?.Dispose();
        chunkStorage = null;
        api = null;
        genTerra = null;
        GC.SuppressFinalize(this);
    }
}
