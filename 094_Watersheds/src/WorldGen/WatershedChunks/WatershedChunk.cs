using ProtoBuf;
using Watersheds.Config;
using Watersheds.Profiling;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Storage;
using Watersheds.WorldGen.Storage.ProtoBufContainers;
using Watersheds.WorldGen.Water;
using Watersheds.WorldGen.WatershedGenerationPipeline;
using Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

namespace Watersheds.WorldGen.WatershedChunks;

/// <summary>
/// Parent class for all watershed chunks.
/// </summary>
[ProtoContract]
[ProtoInclude(100, typeof(SmallWatershedChunk))]
[ProtoInclude(101, typeof(LargeWatershedChunk))]
public abstract class WatershedChunk : LockAble<WatershedChunk>
{
    public abstract (int, int) GetCoordinate();

    public abstract int GetChunkSize();

    public abstract ChunkScale GetScale();

    /// <summary>
    /// This value is incremented a chunk reloads to avoid mismatchs of generation deserialization.
    /// </summary>
    [ProtoMember(1)]
    public int Version { get; set; }

    /// <summary>
    /// These are public fields with tags 9 and 10, so protobuf writes them directly and skips the
    /// SetOnce setters when loading.
    /// </summary>
    [ProtoMember(9)]
    public FinalPreparationData? _finalPreparationData = null;
    [ProtoMember(10)]
    public TributaryStreamStageData? _tributaryStreamStageData = null;

    /// <summary>
    /// -1 means no work unit has completed. The value is serialized, so a reloaded chunk resumes at
    /// its last published unit.
    /// </summary>
    [ProtoMember(13, IsRequired = true)]
    private int _completedWorkUnitInt = -1;

    /// <summary>
    /// Cached spatial index for looking up stream/drain influences overlapping this chunk
    /// </summary>
    private WatershedChunkStorage? _watershedChunkStorage = null;

    /// <summary>
    /// Neither this nor the storage reference is serialized. After loading, both start empty.
    /// </summary>
    private StreamsDrainCoordinatesContainer<SmallChunkMapCoordinate>? _streamsInfluencingThisChunk = null;

    /// <summary>
    /// First pass, sample the terrain at various points and establish the base slopes for the watershed chunks
    /// of varying scales.
    /// </summary>
    [ProtoMember(5)]
    public SlopeSampleData? SlopeSampleData { get; internal set; }

    /// <summary>
    /// Drains contain areas of the map that are near sea level.
    /// It is important to mark these on the map, to know where to initialize the flow algorithm of
    /// drain chunk walking.
    /// </summary>
    [ProtoMember(6)]
    public DrainPressureData? DrainPressureData { get; internal set; }

    /// <summary>
    /// The flow step will attempt to create a single water flow channel through all drains that are connected 
    /// by blocking chunks. We aim to have one channel, hence the 'hydrological pressure' idea above.
    /// </summary>
    [ProtoMember(7)]
    public WaterFlowData? WaterFlowData { get; internal set; }

    public FinalPreparationData? FinalPreparationData
    {
        get => _finalPreparationData;
        set => SetOnceWithLockHelper.SetOnce(this, ref _finalPreparationData, value);
    }

    public TributaryStreamStageData? TributaryStreamStageData
    {
        get => _tributaryStreamStageData;
        set => SetOnceWithLockHelper.SetOnce(this, ref _tributaryStreamStageData, value);
    }

    [ProtoMember(11)]
    public LargeScaleBufferData? BufferData { get; internal set; }

    /// <summary>
    /// This property tells us the furthest generation step that this
    /// watershed has successfully completed. 
    /// </summary>
    public GenerationStage LastCompletedStageGroup => WorkUnitDefinitions.GetStageForWorkUnit(CompletedWorkUnit);

    /// <summary>
    /// Small chunk coordinates of the chunks, held in a spatial container to allow for dynamic range sizing vor 
    /// future river suppport.
    /// </summary>
    public StreamsDrainCoordinatesContainer<SmallChunkMapCoordinate> StreamsInfluencingThisChunk
    {
        get
        {
            // The first value resolved is kept. Reading before SetWatershedChunkStorage caches an
            // empty container for the rest of the object's lifetime.
            if (_streamsInfluencingThisChunk == null)
            {
                // Lazy loading for moved chunks - initialize from storage if available
                if (_watershedChunkStorage != null)
                {
                    _streamsInfluencingThisChunk = _watershedChunkStorage.GetSmallStreamInfluence(GetCoordinate());
                }
                else
                {
                    _streamsInfluencingThisChunk = new StreamsDrainCoordinatesContainer<SmallChunkMapCoordinate>();
                }
            }
            return _streamsInfluencingThisChunk;
        }
    }

    public WatershedChunkProfile Profile { get; init; } = new();

    public StreamBankBlockTracker streamBankBlockTracker = new();
    public StreamWaterPositionTracker streamWaterPositionTracker = new();

    /// <summary>
    /// The last work unit ID that was *published*. Reads are lock-free; writes happen under the 
    /// chunk's exclusive RW lock via <see cref="PublishCompletion"/>.
    /// The serialization of this is a cfontiguous int
    /// </summary>
    public int CompletedWorkUnit => Interlocked.CompareExchange(ref _completedWorkUnitInt, 0, 0);

    /// <summary>
    /// This is not serialized, so a loaded chunk always starts unclaimed.
    /// </summary>
    private int _inProgressWorkUnit = -1;

    /// <summary>
    /// Attempt to claim this chunk for processing work unit <paramref name="workUnit"/>.
    /// Uses atomic CAS so only one task processes a chunk per work unit; duplicates are dropped.
    /// </summary>
    public bool TryClaimWorkUnit(int workUnit)
    {
        // Succeeds only when no claim is held, whatever unit the earlier claim was for. A second
        // claim, even for a different unit, fails until the first is released.
        return Interlocked.CompareExchange(ref _inProgressWorkUnit, workUnit, -1) == -1;
    }

    /// <summary>
    /// Release a claimed work unit without publishing (if task completed or is abandoned).
    /// </summary>
    public void ReleaseWorkUnit(int workUnit)
    {
        // Clears the claim only when it matches workUnit. Releasing with another id leaves the
        // current claim in place.
        Interlocked.CompareExchange(ref _inProgressWorkUnit, -1, workUnit);
    }

    /// <summary>
    /// The work unit currently being processed.
    /// </summary>
    public int InProgressWorkUnit => Volatile.Read(ref _inProgressWorkUnit);

    /// <summary>
    /// Publishes the completed work unit. Must be called under the chunk's exclusive RW lock
    /// so that all terrain writes are visible before the flag flips.
    /// </summary>
    public void PublishCompletion(int workUnit, WatershedChunkStorage? storage)
    {
        // The previous value is kept so the code can tell whether the stage group changed.
        int oldWorkUnit = Interlocked.Exchange(ref _completedWorkUnitInt, workUnit);

        // Publish to L2 cache before releasing the lock
        if (storage != null)
        {
            switch (this) 
            {
                // The cache is updated on every publish, including publishes within the same stage
                // group.
                case SmallWatershedChunk smallChunk: storage.UpdateSmallChunkInCache(GetCoordinate(), smallChunk); break;
                case LargeWatershedChunk largeChunk: storage.UpdateLargeChunkInCache(GetCoordinate(), largeChunk); break;
            }
        }

        // The stage is now complete, let's save to database
        var newStage = WorkUnitDefinitions.GetStageForWorkUnit(workUnit);
        var oldStage = WorkUnitDefinitions.GetStageForWorkUnit(oldWorkUnit);

        // The database is written only when the stage group changes. If units 3 and 4 map to the
        // same stage, publishing 4 after 3 updates only the cache.
        if (newStage != oldStage && storage != null)
        {
            switch (this)
            {
                case SmallWatershedChunk smallChunk: storage.SetSmallChunkToDB(GetCoordinate(), smallChunk); break;
                case LargeWatershedChunk largeChunk: storage.SetLargeChunkToDB(GetCoordinate(), largeChunk); break;
            }
        }
    }

    /// <summary>
    /// Skip this chunk to a later work unit. Only succeeds if the skip target is AHEAD of the current
    /// published completion. Optimistic discovery may skip a work unit while reading, but only the first
    /// thing to claim a work unit can skip.
    /// </summary>
    public void SkipToWorkUnit(int workUnit, WatershedChunkStorage? storage)
    {
        // If 7 is already completed, skipping to 7 or lower does nothing. Skipping to 9 publishes
        // 9, with the cache update and a possible database write.
        int currentCompleted = CompletedWorkUnit;
        // Don't skip backwards
        if (workUnit <= currentCompleted) return;

        PublishCompletion(workUnit, storage);
    }

    /// <summary>
    /// Set the initial work unit for a newly generated chunk and add it to the cache.
    /// </summary>
    public void PublishNewChunk(int workUnit, WatershedChunkStorage storage)
    {
        // Unlike PublishCompletion, this writes nothing to the database. The chunk only enters the
        // cache.
        Interlocked.Exchange(ref _completedWorkUnitInt, workUnit);

        switch (this)
        {
            case SmallWatershedChunk smallChunk: storage.UpdateSmallChunkInCache(GetCoordinate(), smallChunk); break;
            case LargeWatershedChunk largeChunk: storage.UpdateLargeChunkInCache(GetCoordinate(), largeChunk); break;
        }
    }

    /// <summary>
    /// Terrain sample data 
    /// </summary>
    public WaterFlowCommon.FlowStage TerrainSampleStage => SlopeSampleData?.SlopeSampleFlowStage!;

    public void SetWatershedChunkStorage(WatershedChunkStorage storage)
    {
        _watershedChunkStorage = storage;
    }

    /// <summary>
    /// Check if a WatershedChunkStorage is available for chunks captured by closures
    /// </summary>
    public bool HasWatershedChunkStorageReference()
    {
        return _watershedChunkStorage != null;
    }
}
