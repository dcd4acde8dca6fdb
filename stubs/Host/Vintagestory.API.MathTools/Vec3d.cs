// Stand-in for the host game's API.
using System;
using ProtoBuf;

namespace Vintagestory.API.MathTools
{
    [ProtoContract]
    public class Vec3d : IEquatable<Vec3d>
    {
        [ProtoMember(1)] public double X;
        [ProtoMember(2)] public double Y;
        [ProtoMember(3)] public double Z;

        public Vec3d() { }
        public Vec3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vec3d(Vintagestory.API.Common.Entities.EntityPos pos) { X = pos.X; Y = pos.Y; Z = pos.Z; }
        public static Vec3d Lerp(Vec3d start, Vec3d end, double t) => new Vec3d(start.X + (end.X - start.X) * t, start.Y + (end.Y - start.Y) * t, start.Z + (end.Z - start.Z) * t);

        public static Vec3d Zero => new Vec3d();
        public BlockPos AsBlockPos => new BlockPos((int)Math.Floor(X), (int)Math.Floor(Y), (int)Math.Floor(Z));
        public double this[int index] { get => index == 0 ? X : index == 1 ? Y : Z; set { if (index == 0) X = value; else if (index == 1) Y = value; else Z = value; } }

        public Vec3d Clone() => new Vec3d(X, Y, Z);
        public Vec3d Set(double x, double y, double z) { X = x; Y = y; Z = z; return this; }
        public Vec3d Set(Vec3d o) => Set(o.X, o.Y, o.Z);
        public Vec3d Set(BlockPos pos) => Set(pos.X, pos.Y, pos.Z);
        public Vec3d Set(Vintagestory.API.Common.Entities.EntityPos pos) => Set(pos.X, pos.Y, pos.Z);
        public Vec3d Add(double x, double y, double z) { X += x; Y += y; Z += z; return this; }
        /// <summary>A copy moved the offset along the direction given by pitch and yaw (radians).</summary>
        public Vec3d AheadCopy(double offset, float pitch, float yaw)
            => new Vec3d(X - Math.Sin(yaw) * Math.Cos(pitch) * offset, Y + Math.Sin(pitch) * offset, Z - Math.Cos(yaw) * Math.Cos(pitch) * offset);
        public Vec3d AheadCopy(double offset, double pitch, double yaw)
            => new Vec3d(X - Math.Sin(yaw) * Math.Cos(pitch) * offset, Y + Math.Sin(pitch) * offset, Z - Math.Cos(yaw) * Math.Cos(pitch) * offset);
        /// <summary>Moves this vector the offset along the direction given by pitch and yaw (radians).</summary>
        public Vec3d Ahead(double offset, float pitch, float yaw) => Set(AheadCopy(offset, pitch, yaw));
        public Vec3d Add(double d) => Add(d, d, d);
        public Vec3d Add(Vec3d o) => Add(o.X, o.Y, o.Z);
        public Vec3d Add(Vec3f o) => Add(o.X, o.Y, o.Z);
        public Vec3d AddCopy(double x, double y, double z) => new Vec3d(X + x, Y + y, Z + z);
        public Vec3d AddCopy(Vec3d o) => AddCopy(o.X, o.Y, o.Z);
        public Vec3d OffsetCopy(float x, float y, float z) => AddCopy(x, y, z);
        public Vec3d AddCopy(BlockFacing f) => AddCopy(f.Normali.X, f.Normali.Y, f.Normali.Z);
        public Vec3d Sub(double x, double y, double z) { X -= x; Y -= y; Z -= z; return this; }
        public Vec3d Sub(Vec3d o) => Sub(o.X, o.Y, o.Z);
        public Vec3d Sub(BlockPos o) => Sub(o.X, o.Y, o.Z);
        public Vec3d SubCopy(double x, double y, double z) => new Vec3d(X - x, Y - y, Z - z);
        public Vec3d SubCopy(Vec3d o) => SubCopy(o.X, o.Y, o.Z);
        public Vec3d Mul(double f) { X *= f; Y *= f; Z *= f; return this; }
        public Vec3d Mul(double x, double y, double z) { X *= x; Y *= y; Z *= z; return this; }
        public Vec3d Scale(double f) => Mul(f);
        public Vec3d Negate() => Mul(-1);
        public double Length() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public double LengthSq() => X * X + Y * Y + Z * Z;
        public Vec3d Normalize() { double l = Length(); if (l > 0) Mul(1 / l); return this; }
        public double Dot(Vec3d o) => X * o.X + Y * o.Y + Z * o.Z;
        public Vec3d Cross(Vec3d b) => new Vec3d(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
        public double DistanceTo(Vec3d o) => Math.Sqrt(SquareDistanceTo(o));
        public double DistanceTo(double x, double y, double z) => Math.Sqrt(SquareDistanceTo(x, y, z));
        public double SquareDistanceTo(Vec3d o) => SquareDistanceTo(o.X, o.Y, o.Z);
        public double SquareDistanceTo(double x, double y, double z) { double dx = X - x, dy = Y - y, dz = Z - z; return dx * dx + dy * dy + dz * dz; }
        public double HorizontalSquareDistanceTo(Vec3d o) { double dx = X - o.X, dz = Z - o.Z; return dx * dx + dz * dz; }
        public double HorizontalSquareDistanceTo(double x, double z) { double dx = X - x, dz = Z - z; return dx * dx + dz * dz; }
        public Vec3f ToVec3f() => new Vec3f((float)X, (float)Y, (float)Z);
        /// <summary>A copy turned by yaw radians around the Y axis.</summary>
        public Vec3d RotatedCopy(float yaw) { double c = Math.Cos(yaw), s = Math.Sin(yaw); return new Vec3d(c * X + s * Z, Y, -s * X + c * Z); }

        public bool Equals(Vec3d o) => o is not null && X == o.X && Y == o.Y && Z == o.Z;
        public override bool Equals(object obj) => obj is Vec3d o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public static bool operator ==(Vec3d a, Vec3d b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(Vec3d a, Vec3d b) => !(a == b);
        public static Vec3d operator +(Vec3d a, Vec3d b) => new Vec3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vec3d operator -(Vec3d a, Vec3d b) => new Vec3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vec3d operator *(Vec3d a, double f) => new Vec3d(a.X * f, a.Y * f, a.Z * f);
        public static Vec3d operator *(double f, Vec3d a) => a * f;
        public static Vec3d operator /(Vec3d a, double f) => new Vec3d(a.X / f, a.Y / f, a.Z / f);
        public override string ToString() => "x=" + X + ", y=" + Y + ", z=" + Z;
    }
}
