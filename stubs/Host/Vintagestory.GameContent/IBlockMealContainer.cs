// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A container stack that holds a meal: its contents, recipe and servings.</summary>
    public interface IBlockMealContainer
    {
        ItemStack[] GetNonEmptyContents(IWorldAccessor world, ItemStack itemstack);
        string GetRecipeCode(IWorldAccessor world, ItemStack containerStack);
        float GetQuantityServings(IWorldAccessor world, ItemStack containerStack);
        void SetContents(string recipeCode, ItemStack containerStack, ItemStack[] stacks, float quantityServings = 1);
        void SetQuantityServings(IWorldAccessor world, ItemStack containerStack, float quantityServings) => containerStack.Attributes.SetFloat("quantityServings", quantityServings);
        ItemStack[] GetContents(IWorldAccessor world, ItemStack itemstack) => GetNonEmptyContents(world, itemstack);
        CookingRecipe GetCookingRecipe(IWorldAccessor world, ItemStack containerStack)
        {
            string code = GetRecipeCode(world, containerStack);
            return code == null ? null : world.Api.GetCookingRecipes().Find(r => r.Code == code);
        }
    }
}
