namespace Watersheds.WorldGen.Coordinates;

/// <summary>
/// A position on a stream map in (possibly fractional) pixels.
/// </summary>
public readonly struct PixelMapCoordinate : IEquatable<PixelMapCoordinate>
{
    public float X { get; }
    public float Z { get; }

    public PixelMapCoordinate(float x, float z) { X = x; Z = z; }

    public bool Equals(PixelMapCoordinate other) => X == other.X && Z == other.Z;
    public override bool Equals(object obj) => obj is PixelMapCoordinate other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(X, Z);
    public override string ToString() => $"Pixel({X}, {Z})";
}
