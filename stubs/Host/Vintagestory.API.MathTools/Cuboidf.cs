// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    public class Cuboidf
    {
        public float X1, Y1, Z1, X2, Y2, Z2;

        public Cuboidf() { }
        public Cuboidf(float x1, float y1, float z1, float x2, float y2, float z2) { X1 = x1; Y1 = y1; Z1 = z1; X2 = x2; Y2 = y2; Z2 = z2; }

        public float XSize => X2 - X1;
        public float YSize => Y2 - Y1;
        public float ZSize => Z2 - Z1;

        public Cuboidf Clone() => (Cuboidf)MemberwiseClone();

        /// <summary>A copy grown by d on every side but the bottom.</summary>
        public Cuboidf OmniNotDownGrowBy(float d) => new Cuboidf(X1 - d, Y1, Z1 - d, X2 + d, Y2 + d, Z2 + d);
    }
}
