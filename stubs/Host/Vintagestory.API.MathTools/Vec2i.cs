// Stand-in for the host game's API.
using System;
using ProtoBuf;

namespace Vintagestory.API.MathTools
{
    [ProtoContract]
    public class Vec2i : IEquatable<Vec2i>
    {
        [ProtoMember(1)] public int X;
        [ProtoMember(2)] public int Y;

        public Vec2i() { }
        public Vec2i(int x, int y) { X = x; Y = y; }

        public bool Equals(Vec2i o) => o is not null && X == o.X && Y == o.Y;
        public override bool Equals(object obj) => obj is Vec2i o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => X + ", " + Y;
    }
}
