namespace Watersheds.WorldGen.WatershedGenerationPipeline;

/// <summary>
/// Outcome of a single stage attempt during world generation.
/// </summary>
public enum TryCompleteStageResult
{
	/// <summary>This thread won the race and generated the stage.</summary>
	Completed,

	/// <summary>A neighbor dependency couldn't be resolved, or the chunk type is wrong for this worker —try again later.</summary>
	Failed,

	/// <summary>The chunk coordinate is outside the generatable world bounds; any attempt is futile.</summary>
	OutOfBounds,

	/// <summary>The stage had nothing left to do for the chunk; the executors move it on to the tributary stage.</summary>
	AlreadyComplete,
	Skipped = AlreadyComplete,
}
