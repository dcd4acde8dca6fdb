namespace Watersheds.WorldGen;

/// <summary>
/// Mirrors <see cref="FindOrGenerateChunkResult"/> but never triggers generation.
/// </summary>
public enum TryFindChunkResult
{
	/// <summary>Chunk is in memory.</summary>
	Found,

	/// <summary>Coordinate is outside the generatable world bounds.</summary>
	OutOfBounds,

	/// <summary>
	/// Chunk was never created, or was created but evicted from memory. Does NOT
	/// trigger generation; the caller decides what to do given its context.
	/// </summary>
	NotYetCreated
}
