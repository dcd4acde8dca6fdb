using ProtoBuf;

namespace Watersheds.WorldGen.Coordinates;

/// <summary>
/// A game chunk column (32 blocks square) on the X/Z plane.
/// </summary>
[ProtoContract]
public readonly struct SmallChunkMapCoordinate : IChunkCoordinate, IEquatable<SmallChunkMapCoordinate>
{
    public const int BlockSize = 32;

    [ProtoMember(1)] public int X { get; init; }
    [ProtoMember(2)] public int Z { get; init; }

    public SmallChunkMapCoordinate(int x, int z) { X = x; Z = z; }

    public ChunkScale Scale => ChunkScale.Small;

    public IChunkCoordinate CreateCoordinate(int x, int z) => new SmallChunkMapCoordinate(x, z);

    public SmallChunkMapCoordinate North() => new(X, Z - 1);
    public SmallChunkMapCoordinate South() => new(X, Z + 1);
    public SmallChunkMapCoordinate East() => new(X + 1, Z);
    public SmallChunkMapCoordinate West() => new(X - 1, Z);

    /// <summary>The large chunk (2x2 small chunks) holding this chunk.</summary>
    public LargeChunkMapCoordinate ToLargeChunkCoordinate() => new(X >> 1, Z >> 1);

    /// <summary>Which quarter of its large chunk this is: bit 0 east, bit 1 south (NW 0, NE 1, SW 2, SE 3).</summary>
    public int GetQuadrantInLargeChunk() => (X & 1) | ((Z & 1) << 1);

    /// <summary>The north-west block column of this chunk.</summary>
    public WorldMapCoordinate ToWorldCoordinate() => new(X * BlockSize, Z * BlockSize);

    public WorldMapCoordinate GetCenterWorldCoordinate() => new(X * BlockSize + BlockSize / 2, Z * BlockSize + BlockSize / 2);

    public static implicit operator (int, int)(SmallChunkMapCoordinate c) => (c.X, c.Z);
    public static SmallChunkMapCoordinate operator +(SmallChunkMapCoordinate a, SmallChunkMapCoordinate b) => new(a.X + b.X, a.Z + b.Z);
    public static SmallChunkMapCoordinate operator -(SmallChunkMapCoordinate a, SmallChunkMapCoordinate b) => new(a.X - b.X, a.Z - b.Z);

    public bool Equals(SmallChunkMapCoordinate other) => X == other.X && Z == other.Z;
    public override bool Equals(object obj) => obj is SmallChunkMapCoordinate other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(X, Z);
    public static bool operator ==(SmallChunkMapCoordinate a, SmallChunkMapCoordinate b) => a.Equals(b);
    public static bool operator !=(SmallChunkMapCoordinate a, SmallChunkMapCoordinate b) => !a.Equals(b);
    public override string ToString() => $"Small({X}, {Z})";
}
