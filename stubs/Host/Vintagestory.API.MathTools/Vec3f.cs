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
        public Vec3f Mul(float f) { X *= f; Y *= f; Z *= f; return this; }
        public float Length() => (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        public Vec3f Normalize() { float l = Length(); if (l > 0) Mul(1 / l); return this; }
        public Vec3d ToVec3d() => new Vec3d(X, Y, Z);
        public override string ToString() => "x=" + X + ", y=" + Y + ", z=" + Z;
    }
}
