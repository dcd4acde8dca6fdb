/*
 * Large-chunk counterpart of the small loader delegate, with the same parameters and nullable
 * result but large coordinates and chunk type.
 */
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.TributaryStages.Large;

internal delegate TryCompleteStageResult? LoadAndPrepareLargeChunkDelegate(
	WatershedGeneration watershedGeneration,
	LargeChunkMapCoordinate chunkCoordinate,
	GenerationStage requiredPreviousStage,
	GenerationStage thisStage,
	out LargeWatershedChunk watershedChunk);
