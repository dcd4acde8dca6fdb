// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    public class Cuboidd
    {
        public double X1, Y1, Z1, X2, Y2, Z2;

        public Cuboidd() { }
        public Cuboidd(double x1, double y1, double z1, double x2, double y2, double z2) { X1 = x1; Y1 = y1; Z1 = z1; X2 = x2; Y2 = y2; Z2 = z2; }
        /// <summary>Moves the box by the offset (in place) and returns it.</summary>
        public Cuboidd Translate(double posX, double posY, double posZ)
        {
            X1 += posX; Y1 += posY; Z1 += posZ; X2 += posX; Y2 += posY; Z2 += posZ;
            return this;
        }

        /// <summary>Overlap of two boxes; touching faces count only when alsoTouch is set.</summary>
        public bool Intersects(Cuboidd o, bool alsoTouch)
            => alsoTouch
                ? X1 <= o.X2 && o.X1 <= X2 && Y1 <= o.Y2 && o.Y1 <= Y2 && Z1 <= o.Z2 && o.Z1 <= Z2
                : X1 < o.X2 && o.X1 < X2 && Y1 < o.Y2 && o.Y1 < Y2 && Z1 < o.Z2 && o.Z1 < Z2;
    }
}
