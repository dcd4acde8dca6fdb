// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.GameContent
{
    /// <summary>A character trait: its code, whether it is good or bad, and the stats it changes.</summary>
    public class Trait
    {
        public string Code;
        public EnumTraitType Type;
        public Dictionary<string, double> Attributes;
    }

    public enum EnumTraitType { Positive, Mixed, Negative }
}
