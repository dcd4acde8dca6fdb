// Stand-in for the host game's API.
using System;
using ProtoBuf;

namespace Vintagestory.API.MathTools
{
    [ProtoContract]
    public class BlockPos : IEquatable<BlockPos>
    {
        [ProtoMember(1)] public int X;
        [ProtoMember(2)] public int Y;
        [ProtoMember(3)] public int Z;
        [ProtoMember(4)] public int dimension;

        public BlockPos() { }
        public BlockPos(int dim) { dimension = dim; }
        public BlockPos(int x, int y, int z) { X = x; Y = y; Z = z; }
        public BlockPos(int x, int y, int z, int dim) { X = x; Y = y; Z = z; dimension = dim; }
        public BlockPos(Vec3i vec, int dim = 0) { X = vec.X; Y = vec.Y; Z = vec.Z; dimension = dim; }

        public int InternalY => Y + dimension * 32768;

        public BlockPos Copy() => new BlockPos(X, Y, Z, dimension);
        public BlockPos Set(int x, int y, int z) { X = x; Y = y; Z = z; return this; }
        public BlockPos Set(BlockPos pos) { X = pos.X; Y = pos.Y; Z = pos.Z; dimension = pos.dimension; return this; }
        public BlockPos Set(Vec3d pos) { X = (int)Math.Floor(pos.X); Y = (int)Math.Floor(pos.Y); Z = (int)Math.Floor(pos.Z); return this; }
        public BlockPos SetAll(BlockPos pos) => Set(pos);
        /// <summary>Sets the position from coordinates whose y still holds the dimension (y = dim * 32768 + y).</summary>
        /// <summary>The Y offset at which each dimension starts.</summary>
        public const int DimensionBoundary = 32768;
        public BlockPos SetAndCorrectDimension(int x, int y, int z) { X = x; Y = y % 32768; Z = z; dimension = y / 32768; return this; }
        public BlockPos Add(int dx, int dy, int dz) { X += dx; Y += dy; Z += dz; return this; }
        public BlockPos Add(BlockPos o) => Add(o.X, o.Y, o.Z);
        public BlockPos Add(Vec3i o) => Add(o.X, o.Y, o.Z);
        public BlockPos Add(BlockFacing face, int length = 1) => Add(face.Normali.X * length, face.Normali.Y * length, face.Normali.Z * length);
        /// <summary>The position as a Vec3i (the dimension is not kept).</summary>
        public Vec3i AsVec3i => new Vec3i(X, Y, Z);
        public BlockPos AddCopy(int x, int y, int z) => new BlockPos(X + x, Y + y, Z + z, dimension);
        public BlockPos AddCopy(int d) => AddCopy(d, d, d);
        public BlockPos AddCopy(BlockFacing face, int length = 1) => Copy().Add(face, length);
        public BlockPos AddCopy(Vec3i o) => AddCopy(o.X, o.Y, o.Z);
        public Vec3f AddCopy(float dx, float dy, float dz) => new Vec3f(X + dx, Y + dy, Z + dz);
        public BlockPos Sub(int dx, int dy, int dz) { X -= dx; Y -= dy; Z -= dz; return this; }
        public BlockPos Sub(BlockPos o) => Sub(o.X, o.Y, o.Z);
        public BlockPos SubCopy(BlockPos o) => new BlockPos(X - o.X, Y - o.Y, Z - o.Z, dimension);
        public BlockPos Offset(BlockFacing face) => Add(face);
        public BlockPos Up(int dy = 1) { Y += dy; return this; }
        public BlockPos Down(int dy = 1) { Y -= dy; return this; }
        public BlockPos North(int d = 1) { Z -= d; return this; }
        public BlockPos South(int d = 1) { Z += d; return this; }
        public BlockPos East(int d = 1) { X += d; return this; }
        public BlockPos West(int d = 1) { X -= d; return this; }
        public BlockPos UpCopy(int dy = 1) => AddCopy(0, dy, 0);
        public BlockPos DownCopy(int dy = 1) => AddCopy(0, -dy, 0);
        public BlockPos NorthCopy(int d = 1) => AddCopy(0, 0, -d);
        public BlockPos SouthCopy(int d = 1) => AddCopy(0, 0, d);
        public BlockPos EastCopy(int d = 1) => AddCopy(d, 0, 0);
        public BlockPos WestCopy(int d = 1) => AddCopy(-d, 0, 0);

        public float DistanceTo(Vec3d pos) => DistanceTo(pos.X, pos.Y, pos.Z);
        public float DistanceTo(BlockPos o) => (float)Math.Sqrt(DistanceSqTo(o.X, o.Y, o.Z));
        public float DistanceTo(double x, double y, double z) => (float)Math.Sqrt(DistanceSqTo(x, y, z));
        public double DistanceSqTo(double x, double y, double z) { double dx = X - x, dy = Y - y, dz = Z - z; return dx * dx + dy * dy + dz * dz; }
        public int ManhattenDistance(BlockPos o) => Math.Abs(X - o.X) + Math.Abs(Y - o.Y) + Math.Abs(Z - o.Z);
        public int HorDistanceSqTo(double x, double z) { double dx = X - x, dz = Z - z; return (int)(dx * dx + dz * dz); }

        public Vec3d ToVec3d() => new Vec3d(X, Y, Z);
        public Vec3f ToVec3f() => new Vec3f(X, Y, Z);
        public Vec3i ToVec3i() => new Vec3i(X, Y, Z);
        public Vec3d ToCenter() => new Vec3d(X + 0.5, Y + 0.5, Z + 0.5);

        public bool Equals(BlockPos o) => o is not null && X == o.X && Y == o.Y && Z == o.Z && dimension == o.dimension;
        public bool Equals(int x, int y, int z) => X == x && Y == y && Z == z;
        public override bool Equals(object obj) => obj is BlockPos o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z, dimension);
        public static bool operator ==(BlockPos a, BlockPos b) => a is null ? b is null : a.Equals(b);
        public static BlockPos operator -(BlockPos a, BlockPos b) => new BlockPos(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        /// <summary>The position as the player sees it: relative to the world's middle on X and Z.</summary>
        public Vec3i ToLocalPosition(Vintagestory.API.Common.ICoreAPI api) => new Vec3i(X - api.World.BlockAccessor.MapSizeX / 2, Y, Z - api.World.BlockAccessor.MapSizeZ / 2);
        public static bool operator !=(BlockPos a, BlockPos b) => !(a == b);
        public override string ToString() => X + ", " + Y + ", " + Z;
    }
}
