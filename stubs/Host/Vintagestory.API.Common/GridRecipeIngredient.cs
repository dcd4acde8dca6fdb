// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>An ingredient of a grid recipe, under its pattern letter.</summary>
    public class GridRecipeIngredient : CraftingRecipeIngredient
    {
        public string PatternCode;
    }
}
