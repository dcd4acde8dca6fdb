using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.netherite
{
    /// <summary>
    /// Recipe for the inert essence lacrima item, using slots 1 to 5 with five amounts under
    /// matching keys.
    /// </summary>
    public class RecipeThaumicFoundryInertEssenceLacrimaRM : ThaumicFoundryRecipes
    {
        /// <summary>
        /// The enum member's name becomes the recipe key in the base class, so it has to stay
        /// stable for this recipe to be found.
        /// </summary>
        public RecipeThaumicFoundryInertEssenceLacrimaRM() : base(EThaumicFoundryRecipes.essencelacrimainert.ToString())
        {
            RunestoneTier = 1; //govern required runestone capability.
            ChargeCost = 20; //Runestone charge cost.

            // 300 minutes is 300/1440, or about 0.21 of a day cycle.
            TotalTimeToCompleteRecipe = 300; //Time to complete recipe (in minutes) 1 day/day cycle = 1440 minutes.

            //Adding in Ingredient items, ingredient slot is fixed with 9 slots
            //but uses castable string instead, so that any string can be casted
            //up to the 9 fixed available slots.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                new AssetLocation("game:glass-plain"));
            // The slot keys come from the enum's ToString, so an item and its amount only pair up
            // when both use the same enum member.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                new AssetLocation("game:ingot-lead"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                new AssetLocation("dravolor:riftcharge"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(),
                new AssetLocation("dravolor:wildcard-elementalcrystalslarge"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(),
                new AssetLocation("dravolor:crystallizedmemories"));
            //Adding in Ingredient Items's quantity, also fixed with 9 slots.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                1);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                1);
            // Rift charge is the largest cost at 8. The other four slots need 1 or 2 each.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                8);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(),
                2);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(),
                1);
            // This output is an item, so the block id below is null. Only one of the two is
            // filled.
            OutputItemId = "dravolor:essencelacrimainert";
            OutputBlockId = null;
            OutputAmount = 1;
        }
    }
}
