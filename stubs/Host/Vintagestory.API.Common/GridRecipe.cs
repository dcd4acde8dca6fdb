// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A crafting grid recipe: its resolved ingredients and its output.</summary>
    public class GridRecipe : IRecipeBase
    {
        public AssetLocation Name { get; set; }
        public GridRecipeIngredient[] ResolvedIngredients;
        public GridRecipeIngredient[] resolvedIngredients => ResolvedIngredients;
        public CraftingRecipeIngredient Output;
        /// <summary>The character trait a player needs to craft this (null: anyone).</summary>
        public string RequiresTrait;

        /// <summary>The ingredient a stack stands for: same class and a code the ingredient's (wildcard) code matches.</summary>
        public GridRecipeIngredient IngredientFor(ItemStack stack)
        {
            if (stack == null || ResolvedIngredients == null) return null;
            foreach (var ingredient in ResolvedIngredients)
            {
                if (ingredient != null && ingredient.Type == stack.Class && ingredient.Code != null && ingredient.Code.WildCardMatch(stack.Collectible?.Code)) return ingredient;
            }
            return null;
        }

        /// <summary>Uses up the grid's inputs after a craft: each filled slot's collectible consumes its ingredient (tools are damaged instead). False when a filled slot matches no ingredient; then nothing is consumed.</summary>
        public bool ConsumeInput(IPlayer byPlayer, ItemSlot[] inputSlots, int gridWidth)
        {
            foreach (var slot in inputSlots)
            {
                if (slot?.Itemstack != null && IngredientFor(slot.Itemstack) == null) return false;
            }
            foreach (var slot in inputSlots)
            {
                if (slot?.Itemstack == null) continue;
                var ingredient = IngredientFor(slot.Itemstack);
                slot.Itemstack.Collectible.OnConsumedByCrafting(inputSlots, slot, this, ingredient, byPlayer, ingredient.Quantity);
            }
            return true;
        }
    }
}
