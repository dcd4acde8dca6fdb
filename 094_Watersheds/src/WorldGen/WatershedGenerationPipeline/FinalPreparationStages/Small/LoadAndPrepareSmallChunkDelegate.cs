/*
 * Gives the delegate shape for preparing a small chunk between two stages. It returns a nullable
 * stage result and hands the chunk back through an out parameter.
 */
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.FinalPreparationStages.Small;

internal delegate TryCompleteStageResult? LoadAndPrepareSmallChunkDelegate(
	WatershedGeneration watershedGeneration,
	SmallChunkMapCoordinate chunkCoordinate,
	GenerationStage requiredPreviousStage,
	GenerationStage thisStage,
	out SmallWatershedChunk watershedChunk);
