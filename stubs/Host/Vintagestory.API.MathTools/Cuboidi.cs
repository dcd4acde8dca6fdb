// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.MathTools
{
    /// <summary>A box of blocks between two corners (X1,Y1,Z1) and (X2,Y2,Z2).</summary>
    public class Cuboidi
    {
        public int X1, Y1, Z1, X2, Y2, Z2;

        public Cuboidi() { }
        /// <summary>Whether the block position lies inside the box or on its border.</summary>
        public bool ContainsOrTouches(int x, int y, int z) => x >= X1 && x <= X2 && y >= Y1 && y <= Y2 && z >= Z1 && z <= Z2;
        public Cuboidi(int x1, int y1, int z1, int x2, int y2, int z2) { X1 = x1; Y1 = y1; Z1 = z1; X2 = x2; Y2 = y2; Z2 = z2; }
        public Cuboidi(BlockPos startPos, BlockPos endPos) : this(startPos.X, startPos.Y, startPos.Z, endPos.X, endPos.Y, endPos.Z) { }

        public int MinX => Math.Min(X1, X2);
        public int MinY => Math.Min(Y1, Y2);
        public int MinZ => Math.Min(Z1, Z2);
        public int MaxX => Math.Max(X1, X2);
        public int MaxY => Math.Max(Y1, Y2);
        public int MaxZ => Math.Max(Z1, Z2);
        public Vec3i Start => new Vec3i(X1, Y1, Z1);
        public Vec3i End => new Vec3i(X2, Y2, Z2);
        public Vec3i Center => new Vec3i((X1 + X2) / 2, (Y1 + Y2) / 2, (Z1 + Z2) / 2);
        /// <summary>Whether the two boxes share at least one block.</summary>
        public bool Intersects(Cuboidi o) => MaxX >= o.MinX && MinX <= o.MaxX && MaxY >= o.MinY && MinY <= o.MaxY && MaxZ >= o.MinZ && MinZ <= o.MaxZ;
    }
}
