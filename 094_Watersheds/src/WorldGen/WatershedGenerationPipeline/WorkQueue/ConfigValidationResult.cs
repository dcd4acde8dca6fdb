/*
 * Holds a config check's outcome: a validity flag, the stored config, and optional mismatch
 * descriptions.
 */
namespace Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

public class ConfigValidationResult
{
    public bool IsValid { get; init; }
    public WorkUnitWorldConfig? StoredConfig { get; init; }
    public List<string>? MismatchDetails { get; init; }
}
