// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.GameContent
{
    /// <summary>The support beams with an end in one chunk.</summary>
    public class SupportBeamsData
    {
        public HashSet<StartEnd> Beams = new HashSet<StartEnd>();
    }
}
