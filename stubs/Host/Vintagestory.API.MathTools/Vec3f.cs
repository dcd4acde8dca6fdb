// Stand-in for the host game's API.
using System;
using ProtoBuf;

namespace Vintagestory.API.MathTools
{
    [ProtoContract]
    public class Vec3f
    {
        [ProtoMember(1)] public float X;
        [ProtoMember(2)] public float Y;
        [ProtoMember(3)] public float Z;

        public Vec3f() { }
        public Vec3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public float DistanceSq(double x, double y, double z) { double dx = X - x, dy = Y - y, dz = Z - z; return (float)(dx * dx + dy * dy + dz * dz); }

        public static Vec3f Zero => new Vec3f();
        public static Vec3f Half => new Vec3f(0.5f, 0.5f, 0.5f);
        public Vec3f Clone() => new Vec3f(X, Y, Z);
        public Vec3f Set(float x, float y, float z) { X = x; Y = y; Z = z; return this; }
        public Vec3f Add(float x, float y, float z) { X += x; Y += y; Z += z; return this; }
        public Vec3f Add(Vec3f o) => Add(o.X, o.Y, o.Z);
        public static Vec3f operator /(Vec3f a, float f) => new Vec3f(a.X / f, a.Y / f, a.Z / f);
        public static Vec3f operator *(Vec3f a, float f) => new Vec3f(a.X * f, a.Y * f, a.Z * f);
        public static Vec3f operator +(Vec3f a, Vec3f b) => new Vec3f(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        /// <summary>The cross product as a new vector.</summary>
        public Vec3f Cross(Vec3f b) => new Vec3f(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
        public Vec3f Mul(float f) { X *= f; Y *= f; Z *= f; return this; }
        public float Length() => (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        public Vec3f Normalize() { float l = Length(); if (l > 0) Mul(1 / l); return this; }
        public Vec3d ToVec3d() => new Vec3d(X, Y, Z);
        public Vec4f ToVec4f(float w) => new Vec4f(X, Y, Z, w);
        public static Vec3f operator -(Vec3f a, Vec3f b) => new Vec3f(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vec3f operator *(float f, Vec3f a) => a * f;
        /// <summary>X, Y or Z by index 0, 1 or 2.</summary>
        public float this[int index]
        {
            get => index == 0 ? X : index == 1 ? Y : Z;
            set { if (index == 0) X = value; else if (index == 1) Y = value; else Z = value; }
        }
        public Vec3f Sub(Vec3f o) { X -= o.X; Y -= o.Y; Z -= o.Z; return this; }
        public Vec3f AddCopy(Vec3f o) => new Vec3f(X + o.X, Y + o.Y, Z + o.Z);
        public Vec3f AddCopy(float x, float y, float z) => new Vec3f(X + x, Y + y, Z + z);
        public float Dot(Vec3f b) => X * b.X + Y * b.Y + Z * b.Z;
        public double Dot(Vec3d b) => X * b.X + Y * b.Y + Z * b.Z;
        /// <summary>A copy turned by the given degrees about the Y axis (90 turns +X to -Z).</summary>
        public Vec3f RotatedCopy(float yAngleDeg)
        {
            double r = yAngleDeg * Math.PI / 180, c = Math.Cos(r), s = Math.Sin(r);
            return new Vec3f((float)(X * c + Z * s), Y, (float)(-X * s + Z * c));
        }
        public override string ToString() => "x=" + X + ", y=" + Y + ", z=" + Z;
    }
}
