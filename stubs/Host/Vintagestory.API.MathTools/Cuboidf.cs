// Stand-in for the host game's API.
using System;
namespace Vintagestory.API.MathTools
{
    public class Cuboidf
    {
        /// <summary>Grows the box by d on every side.</summary>
        public Cuboidf OmniGrowBy(float d) { X1 -= d; Y1 -= d; Z1 -= d; X2 += d; Y2 += d; Z2 += d; return this; }
        public float X1, Y1, Z1, X2, Y2, Z2;

        public Cuboidf() { }
        /// <summary>The box with its corners cut to whole numbers.</summary>
        public Cuboidi ConvertToCuboidi() => new Cuboidi((int)X1, (int)Y1, (int)Z1, (int)X2, (int)Y2, (int)Z2);
        /// <summary>The whole block: 0..1 on each axis.</summary>
        public static Cuboidf Default() => new Cuboidf(0, 0, 0, 1, 1, 1);
        public Cuboidf(float x1, float y1, float z1, float x2, float y2, float z2) { X1 = x1; Y1 = y1; Z1 = z1; X2 = x2; Y2 = y2; Z2 = z2; }

        public Cuboidd ToDouble() => new Cuboidd(X1, Y1, Z1, X2, Y2, Z2);
        public float XSize => X2 - X1;
        public float YSize => Y2 - Y1;
        public float MaxY => System.Math.Max(Y1, Y2);
        public float ZSize => Z2 - Z1;
        public float Width => XSize;
        public float Length => ZSize;
        public float MidX => (X1 + X2) / 2;
        public float MidY => (Y1 + Y2) / 2;
        public float MidZ => (Z1 + Z2) / 2;

        /// <summary>X1, Y1, Z1, X2, Y2, Z2 by index 0 to 5.</summary>
        public float this[int index] => index switch { 0 => X1, 1 => Y1, 2 => Z1, 3 => X2, 4 => Y2, _ => Z2 };
        /// <summary>A box of that size at the origin, in the size's units.</summary>
        public Cuboidf(Size3f size) : this(0, 0, 0, size.Width, size.Height, size.Length) { }
        /// <summary>The box holding this box's eight corners transformed by the 4x4 matrix.</summary>
        public Cuboidf TransformedCopy(float[] matrix)
        {
            var result = new Cuboidf(float.MaxValue, float.MaxValue, float.MaxValue, float.MinValue, float.MinValue, float.MinValue);
            var p = new Vec3f();
            for (int i = 0; i < 8; i++)
            {
                Mat4f.MulWithVec3_Position(matrix, (i & 1) == 0 ? X1 : X2, (i & 2) == 0 ? Y1 : Y2, (i & 4) == 0 ? Z1 : Z2, p);
                result.X1 = Math.Min(result.X1, p.X); result.Y1 = Math.Min(result.Y1, p.Y); result.Z1 = Math.Min(result.Z1, p.Z);
                result.X2 = Math.Max(result.X2, p.X); result.Y2 = Math.Max(result.Y2, p.Y); result.Z2 = Math.Max(result.Z2, p.Z);
            }
            return result;
        }
        /// <summary>The point lies inside or on the box.</summary>
        public bool Contains(double x, double y, double z) => x >= X1 && x <= X2 && y >= Y1 && y <= Y2 && z >= Z1 && z <= Z2;
        /// <summary>The boxes overlap, this one moved by the offset; touching faces don't count.</summary>
        public bool Intersects(Cuboidf other, double offsetX, double offsetY, double offsetZ)
            => X2 + offsetX > other.X1 && X1 + offsetX < other.X2 && Y2 + offsetY > other.Y1 && Y1 + offsetY < other.Y2 && Z2 + offsetZ > other.Z1 && Z1 + offsetZ < other.Z2;
        public Cuboidf Clone() => (Cuboidf)MemberwiseClone();
        /// <summary>Moves the box by the given amounts, in place.</summary>
        public Cuboidf Offset(float dx, float dy, float dz) { X1 += dx; X2 += dx; Y1 += dy; Y2 += dy; Z1 += dz; Z2 += dz; return this; }

        /// <summary>The box holding this box's corners turned by the angles (degrees, X then Y then Z) about the origin.</summary>
        public Cuboidf RotatedCopy(float degX, float degY, float degZ, Vec3d origin)
        {
            double ax = degX * Math.PI / 180, ay = degY * Math.PI / 180, az = degZ * Math.PI / 180;
            var result = new Cuboidf(float.MaxValue, float.MaxValue, float.MaxValue, float.MinValue, float.MinValue, float.MinValue);
            foreach (var x in new[] { X1, X2 })
                foreach (var y in new[] { Y1, Y2 })
                    foreach (var z in new[] { Z1, Z2 })
                    {
                        double px = x - origin.X, py = y - origin.Y, pz = z - origin.Z, t;
                        t = py * Math.Cos(ax) - pz * Math.Sin(ax); pz = py * Math.Sin(ax) + pz * Math.Cos(ax); py = t;
                        t = px * Math.Cos(ay) + pz * Math.Sin(ay); pz = -px * Math.Sin(ay) + pz * Math.Cos(ay); px = t;
                        t = px * Math.Cos(az) - py * Math.Sin(az); py = px * Math.Sin(az) + py * Math.Cos(az); px = t;
                        float fx = (float)Math.Round(px + origin.X, 5), fy = (float)Math.Round(py + origin.Y, 5), fz = (float)Math.Round(pz + origin.Z, 5);
                        result.X1 = Math.Min(result.X1, fx); result.Y1 = Math.Min(result.Y1, fy); result.Z1 = Math.Min(result.Z1, fz);
                        result.X2 = Math.Max(result.X2, fx); result.Y2 = Math.Max(result.Y2, fy); result.Z2 = Math.Max(result.Z2, fz);
                    }
            return result;
        }

        /// <summary>A copy grown by d on every side but the bottom.</summary>
        public Cuboidf OmniNotDownGrowBy(float d) => new Cuboidf(X1 - d, Y1, Z1 - d, X2 + d, Y2 + d, Z2 + d);
    }
}
