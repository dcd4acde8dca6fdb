// Stand-in for the host game's API.
using System;
using ProtoBuf;

namespace Vintagestory.API.MathTools
{
    [ProtoContract]
    public class Vec3i : IEquatable<Vec3i>
    {
        [ProtoMember(1)] public int X;
        [ProtoMember(2)] public int Y;
        [ProtoMember(3)] public int Z;

        public Vec3i() { }

        /// <summary>The 26 offsets to the blocks that touch a block by a side, an edge or a corner.</summary>
        public static readonly Vec3i[] DirectAndIndirectNeighbours = System.Linq.Enumerable.ToArray(
            System.Linq.Enumerable.Where(System.Linq.Enumerable.Select(System.Linq.Enumerable.Range(0, 27), i => new Vec3i(i % 3 - 1, i / 3 % 3 - 1, i / 9 - 1)), v => v.X != 0 || v.Y != 0 || v.Z != 0));
        public Vec3i(int x, int y, int z) { X = x; Y = y; Z = z; }
        public static Vec3i operator -(Vec3i a) => new Vec3i(-a.X, -a.Y, -a.Z);
        /// <summary>Positions compare by their coordinates.</summary>
        public static bool operator ==(Vec3i a, Vec3i b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(Vec3i a, Vec3i b) => !(a == b);

        public Vec3i Clone() => new Vec3i(X, Y, Z);
        /// <summary>The straight-line distance to another position.</summary>
        public float DistanceTo(Vec3i o) => (float)Math.Sqrt((double)(X - o.X) * (X - o.X) + (double)(Y - o.Y) * (Y - o.Y) + (double)(Z - o.Z) * (Z - o.Z));
        public Vec3i Add(int x, int y, int z) { X += x; Y += y; Z += z; return this; }
        public Vec3i AddCopy(int x, int y, int z) => new Vec3i(X + x, Y + y, Z + z);
        public BlockPos AsBlockPos => new BlockPos(X, Y, Z);
        public BlockPos ToBlockPos() => new BlockPos(X, Y, Z);
        public bool Equals(Vec3i o) => o is not null && X == o.X && Y == o.Y && Z == o.Z;
        public override bool Equals(object obj) => obj is Vec3i o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => X + ", " + Y + ", " + Z;
    }
}
