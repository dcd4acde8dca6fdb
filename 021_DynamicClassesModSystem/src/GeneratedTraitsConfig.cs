/*
 * Holds generated trait settings; unlike DynamicTraitsConfig, Enable defaults to false, while the
 * lists likewise start empty.
 */
using System.Collections.Generic;

namespace DynamicClassesModSystem
{
    public class GeneratedTraitsConfig
    {
        public bool Enable { get; set; }
        public List<string> DisabledCodes { get; set; } = new List<string>();

        public List<DynamicTraitDef> Traits { get; set; } = new List<DynamicTraitDef>();
        public List<DynamicTraitGroup> TraitGroups { get; set; } = new List<DynamicTraitGroup>();
    }
}
