/*
 * Pairs one block type string with the positions it must fill in a ritual pattern. The array is
 * stored by reference, not copied.
 */
using Vintagestory.API.MathTools;

namespace dravolor.src.system.rituals
{
    public class RitualPatternPartRM
    {
        public Vec3i[] Positions { get; set; }
        public string BlockType { get; set; }

        public RitualPatternPartRM(Vec3i[] positionsIn, string blockTypeIn)
        {
            Positions = positionsIn;
            BlockType = blockTypeIn;
        }
    }
}
