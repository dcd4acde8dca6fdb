// Stand-in for the host game's API.
using System;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A placed support beam's two ends in world coordinates; equal when both ends are.</summary>
    public class StartEnd : IEquatable<StartEnd>
    {
        public Vec3d Start;
        public Vec3d End;

        public bool Equals(StartEnd other) => other is not null && Start == other.Start && End == other.End;
        public override bool Equals(object obj) => obj is StartEnd o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(Start, End);
    }
}
