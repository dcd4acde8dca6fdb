// Stand-in for the host game's API.
using System;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common.Entities
{
    public class EntityPos
    {
        public double X, Y, Z;
        public float Yaw, Pitch, Roll;
        public float HeadYaw, HeadPitch;
        public int Dimension;
        public Vec3d Motion = new Vec3d();

        public EntityPos() { }
        public EntityPos(double x, double y, double z, float heading = 0, float pitch = 0, float roll = 0) { X = x; Y = y; Z = z; Yaw = heading; Pitch = pitch; Roll = roll; }

        public Vec3d XYZ => new Vec3d(X, Y, Z);
        public double InternalY => Y + Dimension * 32768;
        public Vec3i XYZInt => new Vec3i((int)X, (int)Y, (int)Z);
        public Vec3f XYZFloat => new Vec3f((float)X, (float)Y, (float)Z);
        public BlockPos AsBlockPos => new BlockPos((int)Math.Floor(X), (int)Math.Floor(Y), (int)Math.Floor(Z), Dimension);
        public int XInt => (int)Math.Floor(X);
        public int YInt => (int)Math.Floor(Y);
        public int ZInt => (int)Math.Floor(Z);

        /// <summary>A copy moved that far ahead in the facing (yaw) direction, horizontally.</summary>
        public EntityPos HorizontalAheadCopy(double offset)
        {
            var p = Copy();
            p.X += System.Math.Sin(Yaw) * offset;
            p.Z += System.Math.Cos(Yaw) * offset;
            return p;
        }
        /// <summary>A copy moved that far ahead along the view direction (pitch and yaw).</summary>
        public EntityPos AheadCopy(double offset)
        {
            var p = Copy();
            var view = GetViewVector();
            p.X += view.X * offset;
            p.Y += view.Y * offset;
            p.Z += view.Z * offset;
            return p;
        }
        /// <summary>A copy moved that far back against the view direction.</summary>
        public EntityPos BehindCopy(double offset) => AheadCopy(-offset);
        public EntityPos Copy() { var p = (EntityPos)MemberwiseClone(); p.Motion = Motion.Clone(); return p; }
        public EntityPos SetPos(double x, double y, double z) { X = x; Y = y; Z = z; return this; }
        public EntityPos SetPos(Vec3d pos) => SetPos(pos.X, pos.Y, pos.Z);
        /// <summary>Sets the position from one whose Y carries the dimension (32768 blocks per dimension).</summary>
        public void SetPosWithDimension(Vec3d pos) { Dimension = (int)(pos.Y / 32768); SetPos(pos.X, pos.Y % 32768, pos.Z); }
        public EntityPos SetPos(BlockPos pos) => SetPos(pos.X, pos.Y, pos.Z);
        public EntityPos SetPos(EntityPos pos) => SetPos(pos.X, pos.Y, pos.Z);
        public EntityPos SetFrom(EntityPos pos) { X = pos.X; Y = pos.Y; Z = pos.Z; Yaw = pos.Yaw; Pitch = pos.Pitch; Roll = pos.Roll; HeadYaw = pos.HeadYaw; HeadPitch = pos.HeadPitch; Dimension = pos.Dimension; Motion.Set(pos.Motion); return this; }
        public EntityPos Add(double x, double y, double z) { X += x; Y += y; Z += z; return this; }
        public EntityPos SetYaw(float yaw) { Yaw = yaw; return this; }
        public double DistanceTo(Vec3d pos) => Math.Sqrt(SquareDistanceTo(pos));
        public double DistanceTo(EntityPos pos) => Math.Sqrt(SquareDistanceTo(pos.X, pos.Y, pos.Z));
        public double SquareDistanceTo(Vec3d pos) => SquareDistanceTo(pos.X, pos.Y, pos.Z);
        public double SquareDistanceTo(EntityPos pos) => SquareDistanceTo(pos.X, pos.Y, pos.Z);
        public double SquareDistanceTo(double x, double y, double z) { double dx = X - x, dy = Y - y, dz = Z - z; return dx * dx + dy * dy + dz * dz; }
        public double HorDistanceTo(Vec3d pos) { double dx = X - pos.X, dz = Z - pos.Z; return Math.Sqrt(dx * dx + dz * dz); }
        public double HorDistanceTo(EntityPos pos) => HorDistanceTo(pos.XYZ);
        public bool InRangeOf(EntityPos pos, int squareDistance) => SquareDistanceTo(pos) <= squareDistance;
        public bool InRangeOf(Vec3d pos, float squareDistance) => SquareDistanceTo(pos) <= squareDistance;
        public Vec3f GetViewVector() => GetViewVector(Pitch, Yaw);
        public static Vec3f GetViewVector(float pitch, float yaw)
        {
            float cosPitch = (float)Math.Cos(pitch);
            return new Vec3f(-cosPitch * (float)Math.Sin(yaw), (float)Math.Sin(pitch), -cosPitch * (float)Math.Cos(yaw));
        }
        public override string ToString() => $"XYZ: {X}/{Y}/{Z}, YPR {Yaw}/{Pitch}/{Roll}";
    }
}
