namespace Watersheds.Profiling;

/// <summary>
/// Overall GC statistics for the period from the first checkpoint to the last checkpoint.
/// All snapshots are time-ordered, so the first and last snapshots represent the overall window.
/// </summary>
public struct GCOverallStats
{
	/// <summary>Total bytes allocated during the overall timeline window.</summary>
	public long TotalAllocatedBytes;
	
	/// <summary>Number of Gen0 collections during the overall timeline window.</summary>
	public int TotalGen0Collections;
	
	/// <summary>Number of Gen1 collections during the overall timeline window.</summary>
	public int TotalGen1Collections;
	
	/// <summary>Number of Gen2 (full) collections during the overall timeline window.</summary>
	public int TotalGen2Collections;
	
	/// <summary>Duration of the overall timeline window in seconds.</summary>
	public double DurationSeconds;
	
	/// <summary>Allocation rate in MB/second.</summary>
	public double AllocationRateMBPerSecond;
	
	/// <summary>Heap size at the end of the overall timeline window, in MB.</summary>
	public double CurrentHeapSizeMB;
	
	/// <summary>Total StreamMap cache evictions during the overall timeline window.</summary>
	public long StreamMapEvictions;
	
	/// <summary>Total chunk memory cache evictions during the overall timeline window.</summary>
	public long ChunkCacheEvictions;
	
	/// <summary>Total completion cache evictions during the overall timeline window.</summary>
	public long CompletionCacheEvictions;
	
	/// <summary>Total extended deps cache evictions during the overall timeline window.</summary>
	public long ExtendedDepsCacheEvictions;
}
