// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    public class Cuboidd
    {
        /// <summary>Whether the boxes overlap or touch.</summary>
        public bool IntersectsOrTouches(Cuboidd o) => Intersects(o, true);
        public double X1, Y1, Z1, X2, Y2, Z2;

        public Cuboidd() { }
        public Cuboidd(double x1, double y1, double z1, double x2, double y2, double z2) { X1 = x1; Y1 = y1; Z1 = z1; X2 = x2; Y2 = y2; Z2 = z2; }
        /// <summary>Moves the box by the offset (in place) and returns it.</summary>
        public Cuboidd Translate(double posX, double posY, double posZ)
        {
            X1 += posX; Y1 += posY; Z1 += posZ; X2 += posX; Y2 += posY; Z2 += posZ;
            return this;
        }

        /// <summary>Distance from the point to the nearest point of the box (0 inside).</summary>
        public double ShortestDistanceFrom(Vec3d vec)
        {
            double dx = System.Math.Max(0, System.Math.Max(X1 - vec.X, vec.X - X2)), dy = System.Math.Max(0, System.Math.Max(Y1 - vec.Y, vec.Y - Y2)), dz = System.Math.Max(0, System.Math.Max(Z1 - vec.Z, vec.Z - Z2));
            return System.Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>Signed vertical distance from y to the box: negative below, positive above, 0 within.</summary>
        public double ShortestVerticalDistanceFrom(double y) => y < Y1 ? y - Y1 : y > Y2 ? y - Y2 : 0;

        /// <summary>Overlap of two boxes; touching faces count only when alsoTouch is set.</summary>
        public bool Intersects(Cuboidd o, bool alsoTouch)
            => alsoTouch
                ? X1 <= o.X2 && o.X1 <= X2 && Y1 <= o.Y2 && o.Y1 <= Y2 && Z1 <= o.Z2 && o.Z1 <= Z2
                : X1 < o.X2 && o.X1 < X2 && Y1 < o.Y2 && o.Y1 < Y2 && Z1 < o.Z2 && o.Z1 < Z2;
    }
}
