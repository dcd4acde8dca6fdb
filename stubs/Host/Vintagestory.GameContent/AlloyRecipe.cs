// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A crucible alloy: its ingredient ratios and output.</summary>
    public class AlloyRecipe
    {
        public JsonItemStack Output;
    }
}
