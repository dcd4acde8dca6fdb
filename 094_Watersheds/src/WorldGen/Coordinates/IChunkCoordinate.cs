namespace Watersheds.WorldGen.Coordinates;

/// <summary>
/// This interface exists to enforce enough structure for using coordinate system at different chunk scales with the common pattern of
/// calculating adjacent coordinates.
/// </summary>
public interface IChunkCoordinate
{
    int X { get; }
    int Z { get; }

    /// <summary>The chunk scale this coordinate represents. Used by coordinate translation to dispatch conversions in the correct direction.</summary>
    ChunkScale Scale { get; }

    /// <summary>
    /// Lets the default neighbour methods below build a coordinate of the implementing type.
    /// </summary>
    IChunkCoordinate CreateCoordinate(int x, int z);

    /// <summary>
    /// North is -Z and East is +X, matching block world axes.
    /// </summary>
    public IChunkCoordinate North() => CreateCoordinate(X, Z - 1);
    public IChunkCoordinate South() => CreateCoordinate(X, Z + 1);
    public IChunkCoordinate East() => CreateCoordinate(X + 1, Z);
    public IChunkCoordinate West() => CreateCoordinate(X - 1, Z);
}
