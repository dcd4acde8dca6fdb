/*
 * Holds a block column and finds the small or large chunk containing it; equality accepts any
 * IMapCoordinate with the same X and Z.
 */
namespace Watersheds.WorldGen.Coordinates;

/// <summary>
/// A block column in world coordinates on the X/Z plane.
/// </summary>
public readonly struct WorldMapCoordinate : IMapCoordinate, IEquatable<WorldMapCoordinate>
{
    public int X { get; }
    public int Z { get; }

    public WorldMapCoordinate(int x, int z) { X = x; Z = z; }

    /// <summary>
    /// Shifting right by 5 divides by 32 rounding down, so block -1 lies in chunk -1, not 0.
    /// </summary>
    public SmallChunkMapCoordinate ToSmallChunkCoordinate() => new(X >> 5, Z >> 5);

    public LargeChunkMapCoordinate ToLargeChunkCoordinate() => ToSmallChunkCoordinate().ToLargeChunkCoordinate();

    public bool Equals(WorldMapCoordinate other) => X == other.X && Z == other.Z;
    public bool Equals(IMapCoordinate other) => other != null && X == other.X && Z == other.Z;
    /// <summary>
    /// A MapCoordinate (3, 4) equals World(3, 4) here.
    /// </summary>
    public override bool Equals(object obj) => obj is IMapCoordinate other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(X, Z);
    public override string ToString() => $"World({X}, {Z})";
}
