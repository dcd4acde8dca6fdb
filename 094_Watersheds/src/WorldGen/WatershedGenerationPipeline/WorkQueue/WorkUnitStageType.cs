/*
 * Each value is one less than the GenerationStage of the same name; for example, LargeWaterFlow is
 * 3 here and 4 there. Invalid, at -1, lines up numerically with NotStarted's 0.
 */
namespace Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

public enum WorkUnitStageType
{
	Invalid = -1,

	// Large
	SmallSlopeSample = 0,
	LargeSlopeSample = 1,
	LargeDrainPressure = 2,
	LargeWaterFlow = 3,
	LargeMainStreamPathing = 4,
	LargeMainStreamValidation = 5,
	LargeTributaryStream = 6,
	LargeFinalPreparation = 7,

	// Small
	SmallDrainPressure = 8,
	SmallWaterFlow = 9,
	SmallMainStreamPathing = 10,
	SmallMainStreamValidation = 11,
	SmallTributaryStream = 12,
	SmallFinalPreparation = 13
}
