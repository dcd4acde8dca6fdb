using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.flint
{
    /// <summary>
    /// Recipe for the riftbloom rift anchor block. Its inputs are identical to the rust crystal
    /// anchor recipe.
    /// </summary>
    public class RecipeThaumicFoundryFlintRiftAnchorRiftbloomRM : ThaumicFoundryRecipes
    {
        /// <summary>
        /// The enum name is the only key that separates this recipe from the rust crystal anchor,
        /// whose inputs are the same.
        /// </summary>
        public RecipeThaumicFoundryFlintRiftAnchorRiftbloomRM() : base(EThaumicFoundryRecipes.riftanchorriftbloomrustfree.ToString())
        {
            RunestoneTier = 1; //govern required runestone capability.
            ChargeCost = 1; //Runestone charge cost.

            // 300 of 1440 minutes, about 0.21 of a day.
            TotalTimeToCompleteRecipe = 300; //Time to complete recipe (in minutes) 1 day/day cycle = 1440 minutes.

            //Adding in Ingredient items, ingredient slot is fixed with 9 slots
            //but uses castable string instead, so that any string can be casted
            //up to the 9 fixed available slots.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                new AssetLocation("dravolor:rustydust"));
            // Only two slots are used, 2 of each item.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                new AssetLocation("dravolor:shiftingfibers"));
            //Adding in Ingredient Items's quantity, also fixed with 9 slots.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                2);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                2);
            // The output is a block, so the item id is null and the block id is set.
            OutputItemId = null;
            OutputBlockId = "dravolor:riftanchor-riftbloom-rust-free";
            OutputAmount = 1;
        }
    }
}
