// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>An anvil recipe: the ingredient it is worked from and what it gives.</summary>
    public class SmithingRecipe
    {
        public int RecipeId;
        public CraftingRecipeIngredient Ingredient;
        public JsonItemStack Output;
    }
}
