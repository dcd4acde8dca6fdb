// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>An ingredient of a recipe: an item or block code (wildcards allowed) and a quantity.</summary>
    public class CraftingRecipeIngredient
    {
        public EnumItemClass Type;
        public AssetLocation Code;
        public int Quantity = 1;
    }
}
