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

        /// <summary>Whether any of the claim's boxes overlaps the given box.</summary>
        public bool Intersects(Cuboidi area) => Areas.Exists(a => a.Intersects(area));
    }
}
