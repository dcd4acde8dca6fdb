namespace Watersheds.WorldGen.WatershedChunks;

/// <summary>
/// Only Failed means the WorkUnit is still missing; both other results mean it exists.
/// </summary>
public enum WorkUnitResult
{
	/// <summary>Lock timeout, no WorkUnit was generated.</summary>
	Failed,
	/// <summary>This thread won the race and generated the WorkUnit.</summary>
	CompletedByThisThread,
	/// <summary>Another thread (or an earlier pass) already generated the WorkUnit.</summary>
	AlreadyCompleted,
}
