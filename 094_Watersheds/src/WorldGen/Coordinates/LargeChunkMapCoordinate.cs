using ProtoBuf;

namespace Watersheds.WorldGen.Coordinates;

/// <summary>
/// A large chunk: 2x2 game chunk columns (64 blocks square) on the X/Z plane.
/// </summary>
[ProtoContract]
public readonly struct LargeChunkMapCoordinate : IChunkCoordinate, IEquatable<LargeChunkMapCoordinate>
{
    public const int BlockSize = 64;

    [ProtoMember(1)] public int X { get; init; }
    [ProtoMember(2)] public int Z { get; init; }

    public LargeChunkMapCoordinate(int x, int z) { X = x; Z = z; }

    public ChunkScale Scale => ChunkScale.Large;

    public IChunkCoordinate CreateCoordinate(int x, int z) => new LargeChunkMapCoordinate(x, z);

    public LargeChunkMapCoordinate North() => new(X, Z - 1);
    public LargeChunkMapCoordinate South() => new(X, Z + 1);
    public LargeChunkMapCoordinate East() => new(X + 1, Z);
    public LargeChunkMapCoordinate West() => new(X - 1, Z);

    /// <summary>The north-west one of the four small chunks in this large chunk.</summary>
    public SmallChunkMapCoordinate ToNorthwestSmallChunk() => new(X * 2, Z * 2);

    /// <summary>The north-west block column of this chunk.</summary>
    public WorldMapCoordinate ToWorldCoordinate() => new(X * BlockSize, Z * BlockSize);

    public WorldMapCoordinate GetCenterWorldCoordinate() => new(X * BlockSize + BlockSize / 2, Z * BlockSize + BlockSize / 2);

    /// <summary>The small chunk of a quadrant: bit 0 selects east, bit 1 south (NW 0, NE 1, SW 2, SE 3).</summary>
    public SmallChunkMapCoordinate GetSmallChunkByQuadrant(int quadIndex) => new(X * 2 + (quadIndex & 1), Z * 2 + ((quadIndex >> 1) & 1));

    /// <summary>The four small chunks of this large chunk, ordered by quadrant.</summary>
    public SmallChunkMapCoordinate[] GetContainedSmallChunks() => [GetSmallChunkByQuadrant(0), GetSmallChunkByQuadrant(1), GetSmallChunkByQuadrant(2), GetSmallChunkByQuadrant(3)];

    public static implicit operator (int, int)(LargeChunkMapCoordinate c) => (c.X, c.Z);
    public static LargeChunkMapCoordinate operator +(LargeChunkMapCoordinate a, LargeChunkMapCoordinate b) => new(a.X + b.X, a.Z + b.Z);
    public static LargeChunkMapCoordinate operator -(LargeChunkMapCoordinate a, LargeChunkMapCoordinate b) => new(a.X - b.X, a.Z - b.Z);

    public bool Equals(LargeChunkMapCoordinate other) => X == other.X && Z == other.Z;
    public override bool Equals(object obj) => obj is LargeChunkMapCoordinate other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(X, Z);
    public static bool operator ==(LargeChunkMapCoordinate a, LargeChunkMapCoordinate b) => a.Equals(b);
    public static bool operator !=(LargeChunkMapCoordinate a, LargeChunkMapCoordinate b) => !a.Equals(b);
    public override string ToString() => $"Large({X}, {Z})";
}
