namespace Watersheds.WorldGen.Coordinates;

/// <summary>
/// A plain X/Z grid position, e.g. a block column inside a chunk or a cell of a data map.
/// </summary>
public readonly struct MapCoordinate : IMapCoordinate, IEquatable<MapCoordinate>
{
    public int X { get; }
    public int Z { get; }

    public MapCoordinate(int x, int z) { X = x; Z = z; }

    public bool Equals(MapCoordinate other) => X == other.X && Z == other.Z;
    public bool Equals(IMapCoordinate other) => other != null && X == other.X && Z == other.Z;
    public override bool Equals(object obj) => obj is IMapCoordinate other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(X, Z);
    public override string ToString() => $"({X}, {Z})";
}
