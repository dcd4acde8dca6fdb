/*
 * Gives two outcomes of small main-stream validation: Completed or NeedsRestart.
 */
namespace Watersheds.WorldGen.WatershedGenerationPipeline.MainStreamValidationStages.Small;

public enum ValidationResult
{
	Completed,
	NeedsRestart
}
