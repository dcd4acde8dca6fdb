/*
 * Pairs one block type string with the positions it must fill in a ritual pattern. The positions
 * are copied into a list, which the pattern tables also fill through an object initializer.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.rituals
{
    public class RitualPatternPartRM
    {
        public List<Vec3i> Positions { get; set; }
        public string BlockType { get; set; }
        /// <summary>The block a "recipeinput" part counts in the ritual area.</summary>
        public Block RequiredBlock { get; set; }

        public RitualPatternPartRM() { }

        public RitualPatternPartRM(Vec3i[] positionsIn, string blockTypeIn)
        {
            Positions = new List<Vec3i>(positionsIn);
            BlockType = blockTypeIn;
        }
    }
}
