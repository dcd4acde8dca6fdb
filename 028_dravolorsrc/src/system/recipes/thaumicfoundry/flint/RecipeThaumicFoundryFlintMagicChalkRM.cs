using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.flint
{
    /// <summary>
    /// Recipe for the normal magic chalk, with a charge cost of 3 against 25 for the temporal
    /// chalk.
    /// </summary>
    public class RecipeThaumicFoundryFlintMagicChalkRM : ThaumicFoundryRecipes
    {
        /// <summary>
        /// The enum member's name is the recipe key passed to the base class.
        /// </summary>
        public RecipeThaumicFoundryFlintMagicChalkRM() : base(EThaumicFoundryRecipes.magicchalknormal.ToString())
        {
            RunestoneTier = 1; //govern required runestone capability.
            ChargeCost = 3; //Runestone charge cost.

            // 300 minutes is about 0.21 of a day cycle.
            TotalTimeToCompleteRecipe = 300; //Time to complete recipe (in minutes) 1 day/day cycle = 1440 minutes.

            //Adding in Ingredient items, ingredient slot is fixed with 9 slots
            //but uses castable string instead, so that any string can be casted
            //up to the 9 fixed available slots.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                new AssetLocation("game:bone"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                new AssetLocation("dravolor:rusticcompound"));
            // Uses the small crystal variant, where the temporal chalk uses the large one.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
            //Adding in Ingredient Items's quantity, also fixed with 9 slots.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                1);
            // Slot 2 takes 2 compound. It is matched to its item by slot key, not by call order.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                2);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                1);
            // The output is an item, so the block id is null.
            OutputItemId = "dravolor:magicchalk-normal";
            OutputBlockId = null;
            OutputAmount = 1;
        }
    }
}
