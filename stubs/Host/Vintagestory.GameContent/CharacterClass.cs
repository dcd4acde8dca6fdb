// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.GameContent
{
    /// <summary>A character class: its code and the codes of its traits.</summary>
    public class CharacterClass
    {
        public string Code;
        public List<string> Traits = new List<string>();
    }
}
