// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A barrel recipe: once sealed for SealHours the barrel's contents become the output.</summary>
    public class BarrelRecipe
    {
        public string Code;
        public double SealHours;
        /// <summary>The output; its ResolvedItemStack replaces the barrel's contents.</summary>
        public CraftingRecipeIngredient Output;
    }
}
