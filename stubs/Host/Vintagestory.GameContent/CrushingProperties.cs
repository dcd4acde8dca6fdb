// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>What a collectible gives when crushed (pulverizer, hammer) and how hard it is.</summary>
    public class CrushingProperties
    {
        public JsonItemStack CrushedStack;
        public NatFloat Quantity = new NatFloat(1, 0, EnumDistribution.UNIFORM);
        public int HardnessTier = 1;
    }
}
