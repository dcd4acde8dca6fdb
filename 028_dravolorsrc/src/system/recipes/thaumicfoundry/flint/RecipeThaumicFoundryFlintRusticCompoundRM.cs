using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.flint
{
    /// <summary>
    /// Recipe for rustic compound, which the netherite chalk, scroll and pedestal recipes consume.
    /// </summary>
    public class RecipeThaumicFoundryFlintRusticCompoundRM : ThaumicFoundryRecipes
    {
        /// <summary>
        /// The enum member's name becomes the recipe key in the base class.
        /// </summary>
        public RecipeThaumicFoundryFlintRusticCompoundRM() : base(EThaumicFoundryRecipes.rusticcompound.ToString())
        {
            RunestoneTier = 1; //govern required runestone capability.
            ChargeCost = 2; //Runestone charge cost.

            // 300 minutes is about 0.21 of a 1440-minute cycle.
            TotalTimeToCompleteRecipe = 300; //Time to complete recipe (in minutes) 1 day/day cycle = 1440 minutes.

            //Adding in Ingredient items, ingredient slot is fixed with 9 slots
            //but uses castable string instead, so that any string can be casted
            //up to the 9 fixed available slots.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                new AssetLocation("dravolor:rustydust"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                new AssetLocation("dravolor:shiftingfibers"));
            // Slot 3 takes a single rot, paired with its amount by slot key.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                new AssetLocation("game:rot"));
            //Adding in Ingredient Items's quantity, also fixed with 9 slots.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                2);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                2);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                1);
            // The output is an item, so the block id is null.
            OutputItemId = "dravolor:rusticcompound";
            OutputBlockId = null;
            OutputAmount = 1;
        }
    }
}
