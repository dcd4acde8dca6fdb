// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    /// <summary>A land claim: the boxes it covers.</summary>
    public class LandClaim
    {
        public List<Cuboidi> Areas = new List<Cuboidi>();
        public string Description;
        public string OwnedByPlayerUid;
        public bool AllowTraverseEveryone;
    }
}
