namespace Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue
{
  /// <summary>
  /// Represents a unit of work in the watershed generation pipeline.
  /// </summary>
  public readonly struct WorkItem : System.IEquatable<WorkItem>
  {
    /// <summary>
    /// X coordinate of the chunk being processed.
    /// </summary>
    public readonly int ChunkX;

    /// <summary>
    /// Z coordinate of the chunk being processed.
    /// </summary>
    public readonly int ChunkZ;

    /// <summary>
    /// The work unit that should be completed for this chunk.
    /// </summary>
    public readonly int TargetWorkUnit;

    /// <summary>
    /// Initializes a new work item.
    /// </summary>
    /// <param name="chunkX">X coordinate of the chunk</param>
    /// <param name="chunkZ">Z coordinate of the chunk</param>
    /// <param name="targetWorkUnit">Work unit to complete</param>
    public WorkItem(int chunkX, int chunkZ, int targetWorkUnit)
    {
      // No range check is made; any int coordinates and work unit are accepted.
      ChunkX = chunkX;
      ChunkZ = chunkZ;
      TargetWorkUnit = targetWorkUnit;
    }

    /// <summary>
    /// Determines whether this is a large-scale chunk work item.
    /// </summary>
    public bool IsLargeScale => WorkUnitDefinitions.IsLargeScaleWorkUnit(TargetWorkUnit);

    /// <summary>
    /// Creates a work item for the next work unit.
    /// </summary>
    public WorkItem Next() => new(ChunkX, ChunkZ, TargetWorkUnit + 1);

    /// <summary>
    /// Creates a work item for a neighbor chunk at the same work unit.
    /// </summary>
    public WorkItem ForNeighbor(int neighborX, int neighborZ) =>
        new(neighborX, neighborZ, TargetWorkUnit);

    /// <summary>
    /// Creates a work item for a neighbor chunk at a different work unit.
    /// Used for dependency tracking across work units.
    /// </summary>
    public static WorkItem ForNeighborAtWorkUnit(int neighborX, int neighborZ, int workUnit) =>
        new(neighborX, neighborZ, workUnit);

    /// <summary>
    /// Creates a work item for the large-scale chunk that contains a small-scale chunk.
    /// </summary>
    /// <param name="smallChunkX">Small chunk X coordinate</param>
    /// <param name="smallChunkZ">Small chunk Z coordinate</param>
    /// <param name="largeScaleWorkUnit">Large-scale work unit</param>
    public static WorkItem ForLargeScaleFromSmall(int smallChunkX, int smallChunkZ, int largeScaleWorkUnit) =>
        new(smallChunkX / 2, smallChunkZ / 2, largeScaleWorkUnit);

    /// <summary>
    /// Creates work items for all 4 corresponding small-scale chunks from a large-scale chunk.
    /// </summary>
    /// <param name="largeChunkX">Large chunk X coordinate</param>
    /// <param name="largeChunkZ">Large chunk Z coordinate</param>
    /// <param name="smallScaleWorkUnit">Small-scale work unit</param>
    public static WorkItem[] ForSmallScaleFromLarge(int largeChunkX, int largeChunkZ, int smallScaleWorkUnit)
    {
      // Each large chunk covers a 2x2 block of small chunks, so its base corner is at double its
      // coordinates. For example, large (3,5) gives small (6,10), (7,10), (6,11) and (7,11);
      // halving any of them returns (3,5) when the coordinates are not negative.
      int baseSmallX = largeChunkX * 2;
      int baseSmallZ = largeChunkZ * 2;

      // The four items are ordered with X varying first, then Z.
      return new WorkItem[]
      {
                new(baseSmallX, baseSmallZ, smallScaleWorkUnit),
                new(baseSmallX + 1, baseSmallZ, smallScaleWorkUnit),
                new(baseSmallX, baseSmallZ + 1, smallScaleWorkUnit),
                new(baseSmallX + 1, baseSmallZ + 1, smallScaleWorkUnit)
      };
    }

    /// <summary>
    /// All three fields take part, so the same chunk at two different work units counts as two
    /// distinct items.
    /// </summary>
    public bool Equals(WorkItem other) =>
        ChunkX == other.ChunkX && ChunkZ == other.ChunkZ && TargetWorkUnit == other.TargetWorkUnit;

    public override bool Equals(object? obj) => obj is WorkItem other && Equals(other);

    /// <summary>
    /// Hashes the same three fields that Equals compares, so equal items always share a hash code.
    /// HashCode.Combine is seeded per process, so the value should not be saved or sent elsewhere.
    /// </summary>
    public override int GetHashCode() => System.HashCode.Combine(ChunkX, ChunkZ, TargetWorkUnit);

    public static bool operator ==(WorkItem left, WorkItem right) => left.Equals(right);

    public static bool operator !=(WorkItem left, WorkItem right) => !left.Equals(right);

    /// <summary>
    /// The Large/Small label comes from WorkUnitDefinitions on each call rather than from a stored
    /// field.
    /// </summary>
    public override string ToString() => $"WorkItem(Chunk[{ChunkX},{ChunkZ}], WorkUnit={TargetWorkUnit}, {(IsLargeScale ? "Large" : "Small")})";
  }

  /// <summary>
  /// Key for work item tracking to prevent duplicate processing.
  /// Includes work unit to allow re-processing of the same chunk for different work units.
  /// </summary>
  public readonly struct WorkItemKey : System.IEquatable<WorkItemKey>
  {
    /// <summary>
    /// X coordinate of the chunk.
    /// </summary>
    public readonly int ChunkX;

    /// <summary>
    /// Z coordinate of the chunk.
    /// </summary>
    public readonly int ChunkZ;

    /// <summary>
    /// Target work unit being processed.
    /// </summary>
    public readonly int TargetWorkUnit;

    /// <summary>
    /// Initializes a new work item key.
    /// </summary>
    public WorkItemKey(int chunkX, int chunkZ, int targetWorkUnit)
    {
      ChunkX = chunkX;
      ChunkZ = chunkZ;
      TargetWorkUnit = targetWorkUnit;
    }

    /// <summary>
    /// Creates a key from a work item.
    /// </summary>
    public WorkItemKey(WorkItem item) : this(item.ChunkX, item.ChunkZ, item.TargetWorkUnit) { }

    /// <summary>
    /// Uses the same inputs as WorkItem's hash, so a key built from an item gets the same hash code
    /// as that item within one process.
    /// </summary>
    public override int GetHashCode() => System.HashCode.Combine(ChunkX, ChunkZ, TargetWorkUnit);

    public bool Equals(WorkItemKey other) =>
        ChunkX == other.ChunkX && ChunkZ == other.ChunkZ && TargetWorkUnit == other.TargetWorkUnit;

    public override bool Equals(object? obj) => obj is WorkItemKey other && Equals(other);

    public static bool operator ==(WorkItemKey left, WorkItemKey right) => left.Equals(right);

    public static bool operator !=(WorkItemKey left, WorkItemKey right) => !left.Equals(right);

    public override string ToString() => $"Key[{ChunkX},{ChunkZ}]=>{TargetWorkUnit}";
  }
}
