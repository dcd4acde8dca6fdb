namespace Watersheds.WorldGen;

/// <summary>
/// Outcome of a lookup that may generate the chunk; TryFindChunkResult is the variant that never
/// generates.
/// </summary>
public enum FindOrGenerateChunkResult
{
	Found,
	Generated,
	Failure,
	/// <summary>
	/// Coordinate is outside the generatable world bounds.
	/// </summary>
	OutOfBounds
}
