/*
 * Names four caches; GCOverallStats keeps an eviction total for each.
 */
namespace Watersheds.Profiling;

public enum CacheType
{
	StreamMap = 0,
	ChunkMemory = 1,
	CompletionCache = 2,
	ExtendedDepsCache = 3
}
