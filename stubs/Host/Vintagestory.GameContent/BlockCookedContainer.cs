// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A pot of a cooked meal: the stack keeps the ingredients, the recipe's code and the servings.</summary>
    public class BlockCookedContainer : BlockCookedContainerBase, IBlockMealContainer
    {
        public void SetContents(string recipeCode, ItemStack containerStack, ItemStack[] stacks, float quantityServings = 1)
        {
            SetContents(containerStack, stacks);
            containerStack.Attributes.SetString("recipeCode", recipeCode);
            containerStack.Attributes.SetFloat("quantityServings", quantityServings);
        }

        public string GetRecipeCode(IWorldAccessor world, ItemStack containerStack) => containerStack?.Attributes?.GetString("recipeCode");
        public float GetQuantityServings(IWorldAccessor world, ItemStack containerStack) => containerStack?.Attributes?.GetFloat("quantityServings") ?? 0;
        /// <summary>The registered cooking recipe of the stack's recipe code, or null.</summary>
        public CookingRecipe GetCookingRecipe(IWorldAccessor world, ItemStack containerStack)
        {
            string code = GetRecipeCode(world, containerStack);
            return code == null ? null : world.Api.GetCookingRecipes().Find(r => r.Code == code);
        }
    }
}
