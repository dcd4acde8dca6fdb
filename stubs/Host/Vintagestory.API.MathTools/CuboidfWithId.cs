// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    /// <summary>A box with a name, so a hit on it can be told apart from the block's other boxes.</summary>
    public class CuboidfWithId : Cuboidf
    {
        public string Id;
        public CuboidfWithId() { }
        public CuboidfWithId(double x1, double y1, double z1, double x2, double y2, double z2) : base((float)x1, (float)y1, (float)z1, (float)x2, (float)y2, (float)z2) { }
    }
}
