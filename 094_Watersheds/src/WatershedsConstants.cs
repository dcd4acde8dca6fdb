namespace Watersheds;

public static class WatershedsConstants
{
    /// <summary>Blocks along one side of a game chunk (a small chunk).</summary>
    public const int ChunkSize = 32;
}
