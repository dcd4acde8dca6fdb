/*
 * Keys for profiling the watershed work coordinator, from preparing items and claiming regions to
 * cache, region-map and stream-generation events. Values run from 0 through 80 with no gaps or
 * duplicates, so each key fits one slot of an 81-entry table. Appending new keys at 81 keeps that
 * run unbroken.
 */
namespace Watersheds.Profiling;

public enum WorkCoordinatorOperation
{
	PrepareWorkItem = 0,
	FindAndClaimRegion = 1,
	NeighborDependencyResolution = 2,
	ExtendedDependencyResolution = 3,
	WorkerIdle = 4,
	ProcessOneWorkItemOverhead = 5,
	SkippedAlreadyComplete = 6,
	ProcessingClaimFailed = 7,
	ProcessingClaimFailedDifferentWorkUnit = 8,
	/// <summary>
	/// Attempts and successes form a pair, and successes divided by attempts gives the claim rate;
	/// for example, 40 of 50 is 80%.
	/// </summary>
	RegionClaimAttempts = 9,
	RegionClaimSuccesses = 10,
	SignalCompletions = 11,
	/// <summary>
	/// Entries 12 to 18 each name a different outcome of putting a work item back on the queue.
	/// </summary>
	RepushChunkNotExists = 12,
	RepushDifferentWorkUnitInProgress = 13,
	RepushDependenciesNotMet = 14,
	RepushAfterFailure = 15,
	RepushSlopeSampleDependencies = 16,
	DroppedDepsCovered = 17,
	RepushedNewDepsPushed = 18,
	RegionSwitchFollowDependency = 19,
	RegionSwitchEscapeBlocked = 20,
	WorkItemProcessedSuccess = 21,
	WorkItemGrabbedButFailed = 22,
	RegionScanCount = 23,
	EarliestWorkUnitCacheHit = 24,
	EarliestWorkUnitCacheMiss = 25,
	EarliestWorkUnitListsScanned = 26,
	EarliestWorkUnitLocksAcquired = 27,
	RegisterDepsFirstPass = 28,
	RegisterDepsSecondPass = 29,
	RegisterDepsFirstPassCount = 30,
	RegisterDepsSecondPassAlreadyComplete = 31,
	PrepareWorkItemUniqueItems = 32,
	PrepareWorkItemTotalCalls = 33,
	PrepareWorkItemChunkLookups = 34,
	TryPushUncoveredDeps = 35,
	TryPushUncoveredDepsChecked = 36,
	TryPushUncoveredDepsAlreadyCovered = 37,
	PreCheckSkipped = 38,
	PreCheckPassedButFailed = 39,
	/// <summary>
	/// This hit/miss pair is for the cache that CacheType.CompletionCache names for eviction
	/// totals.
	/// </summary>
	CompletionCacheHit = 40,
	CompletionCacheMiss = 41,
	RegionsCleanedUp = 42,
	PreCheckClaimConflict = 43,

	// ── PrepareWorkItem breakdown ──
	PrepareWorkItemGetChunk = 44,
	PrepareWorkItemWorkUnitLogic = 45,
	PrepareWorkItemNeighborDeps = 46,
	PrepareWorkItemExtendedDeps = 47,
	PrepareWorkItemSlopeSampleCreate = 48,
	ExtendedDepsCacheHit = 49,
	ExtendedDepsCacheMiss = 50,

	// ── RegionMap cache event counters ──
	RegionMapMasterHit = 51,
	RegionMapCacheMiss = 52,
	RegionMapLockWait = 53,
	RegionMapGeneration = 54,

	// ── TerrainGenContext cache breakdown ──
	TerrainContextCreation = 55,
	TerrainContextCreationsPerBatch = 56,
	TerrainContextCacheHit = 57,

	// ── RegionMap miss breakdown by worker ──
	RegionMapMiss_Landform = 58,
	RegionMapMiss_Upheaval = 59,
	RegionMapMiss_Ocean = 60,
	RegionMapMiss_Coastal = 61,
	RegionMapMiss_Climate = 62,

	// ── Coastal/structural pass breakdown ──
	RegionMapGen_Coastal = 63,
	RegionMapGen_Landform = 64,

	// ── Stream generation counters ──
	SmallStreamMapGeneration = 65,
	SmallStreamMapGenerationCount = 66,
	LargeStreamMapGeneration = 67,
	LargeStreamMapGenerationCount = 68,
	SmallStreamMapOnDemandGeneration = 69,
	SmallStreamMapOnDemandCount = 70,
	LargeStreamMapOnDemandGeneration = 71,
	LargeStreamMapOnDemandCount = 72,

	// ── FindAndClaimRegion breakdown ──
	FindRegionReturnedNull = 73,
	FindRegionNoActiveRegions = 74,
	FindRegionAllSlotsFull = 75,
	FindRegionAllRegionsEmpty = 76,

	// ── WorkerIdle breakdown ──
	IdleReasonHasWaiting = 77,
	IdleReasonHasInFlight = 78,
	IdleReasonNoWorkAnywhere = 79,
	IdleReasonWorkExistsButBlocked = 80,
}
