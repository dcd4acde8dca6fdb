namespace Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

/// <summary>
/// Represents an extended dependency that can reference any chunk at any distance.
/// Used for dependencies that go beyond immediate cardinal neighbors.
/// </summary>
public readonly struct ExtendedDependency
{
    /// <summary>
    /// Coordinates carry no scale; whether they mean a small or large chunk comes from
    /// RequiredWorkUnit through IsLargeScale.
    /// </summary>
    public readonly int ChunkX;
    public readonly int ChunkZ;
    public readonly int RequiredWorkUnit;

    public ExtendedDependency(int chunkX, int chunkZ, int requiredWorkUnit)
    {
        ChunkX = chunkX;
        ChunkZ = chunkZ;
        RequiredWorkUnit = requiredWorkUnit;
    }

    /// <summary>
    /// Checks if this is a large-scale dependency.
    /// </summary>
    public bool IsLargeScale => WorkUnitDefinitions.IsLargeScaleWorkUnit(RequiredWorkUnit);
}
