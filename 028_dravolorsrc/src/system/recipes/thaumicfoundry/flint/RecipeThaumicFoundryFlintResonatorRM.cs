using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.flint
{
    /// <summary>
    /// Recipe for the normal resonator, using three slots.
    /// </summary>
    public class RecipeThaumicFoundryFlintResonatorRM : ThaumicFoundryRecipes
    {
        /// <summary>
        /// The enum name string acts as the recipe key in the base class.
        /// </summary>
        public RecipeThaumicFoundryFlintResonatorRM() : base(EThaumicFoundryRecipes.toolresonatornormal.ToString())
        {
            RunestoneTier = 1; //govern required runestone capability.
            ChargeCost = 4; //Runestone charge cost.

            // 300 minutes is roughly five in-game hours.
            TotalTimeToCompleteRecipe = 300; //Time to complete recipe (in minutes) 1 day/day cycle = 1440 minutes.

            //Adding in Ingredient items, ingredient slot is fixed with 9 slots
            //but uses castable string instead, so that any string can be casted
            //up to the 9 fixed available slots.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                new AssetLocation("game:stick"));
            // Each item pairs with the amount under the same slot key.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                new AssetLocation("dravolor:primordialfragment"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
            //Adding in Ingredient Items's quantity, also fixed with 9 slots.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                1);
            // Slot 2 needs 2 primordial fragments.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                2);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                1);
            // The output is an item; the block id is null.
            OutputItemId = "dravolor:toolresonator-normal";
            OutputBlockId = null;
            OutputAmount = 1;
        }
    }
}
