// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.GameContent
{
    /// <summary>The chosen skin part variants, in order; also looked up by part code.</summary>
    public class AppliedSkinPartList : List<AppliedSkinnablePartVariant>
    {
        /// <summary>The part codes, in order.</summary>
        public List<string> Keys => ConvertAll(p => p.PartCode);

        public bool TryGetValue(string partCode, out string variantCode)
        {
            variantCode = Find(p => p.PartCode == partCode)?.Code;
            return variantCode != null;
        }
    }
}
