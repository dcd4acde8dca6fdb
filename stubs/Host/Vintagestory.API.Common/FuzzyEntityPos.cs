// Stand-in for the host game's API.
using Vintagestory.API.Common.Entities;

namespace Vintagestory.API.Common
{
    /// <summary>A spawn position: a point, a radius to spread over and how often it may still be used.</summary>
    public class FuzzyEntityPos : EntityPos
    {
        public int Radius;
        public int UsesLeft;
        public FuzzyEntityPos() { }
        public FuzzyEntityPos(double x, double y, double z) : base(x, y, z) { }
    }
}
