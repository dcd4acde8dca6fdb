/*
 * Holds trait settings as plain settable properties, whose defaults apply whenever a value isn't
 * assigned.
 */
using System.Collections.Generic;

namespace DynamicClassesModSystem
{
    public class DynamicTraitsConfig
    {
        /// <summary>
        /// With no initializers, these three start as false and zero.
        /// </summary>
        public bool BlockSameGroupIncompat { get; set; }
        public int SameGroupPosPointsPenality { get; set; }
        public int SameGroupNegPointsPenality { get; set; }

        public bool Enable { get; set; } = true;

        /// <summary>
        /// Lists start empty rather than null.
        /// </summary>
        public List<string> DisabledCodes { get; set; } = new List<string>();
        public bool BlockOppositeOnSameAttribute { get; set; } = true;
        public int StartingPoints { get; set; } = 30;

        public List<DynamicTraitDef> Traits { get; set; } = new List<DynamicTraitDef>();
        public List<DynamicTraitGroup> TraitGroups { get; set; } = new List<DynamicTraitGroup>();
    }
}
