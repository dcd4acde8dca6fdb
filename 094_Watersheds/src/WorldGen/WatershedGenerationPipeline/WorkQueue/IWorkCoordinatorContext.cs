/*
 * Lets the work coordinator fetch small or large chunks by X/Z, bring them to a given work unit or
 * stage, queue work with PushIfReady, and reach the shared WatershedGeneration. Only the work-unit
 * Ensure methods declare nullable results.
 */
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

public interface IWorkCoordinatorContext
{
	SmallWatershedChunk TryGetSmallChunk(int x, int z);
	LargeWatershedChunk TryGetLargeChunk(int x, int z);
	void PushIfReady(int chunkX, int chunkZ, int targetWorkUnit);
	WatershedGeneration GetWatershedGeneration();
	SmallWatershedChunk? EnsureSmallChunkAtWorkUnit(int x, int z, int targetWorkUnit);
	LargeWatershedChunk? EnsureLargeChunkAtWorkUnit(int x, int z, int targetWorkUnit);
	SmallWatershedChunk EnsureSmallChunkAtStage(int x, int z, GenerationStage stage);
	LargeWatershedChunk EnsureLargeChunkAtStage(int x, int z, GenerationStage stage);
}
