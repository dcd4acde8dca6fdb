using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.netherite
{
    /// <summary>
    /// Recipe for the staff shape transmog stone. It uses the same inputs as the mage armor shape
    /// recipe.
    /// </summary>
    public class RecipeThaumicFoundryTransmogstoneStaffShapeRM : ThaumicFoundryRecipes
    {
        /// <summary>
        /// The enum name string keeps this recipe apart from the mage armor shape recipe, which has
        /// identical inputs.
        /// </summary>
        public RecipeThaumicFoundryTransmogstoneStaffShapeRM() : base(EThaumicFoundryRecipes.tooltransmogstonestaffshape.ToString())
        {
            RunestoneTier = 1; //govern required runestone capability.
            ChargeCost = 12; //Runestone charge cost.

            // 300 minutes out of a 1440-minute cycle.
            TotalTimeToCompleteRecipe = 300; //Time to complete recipe (in minutes) 1 day/day cycle = 1440 minutes.

            //Adding in Ingredient items, ingredient slot is fixed with 9 slots
            //but uses castable string instead, so that any string can be casted
            //up to the 9 fixed available slots.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                new AssetLocation("dravolor:artifactcore-normal"));
            // Each item is paired with the amount stored under the same slot key.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                new AssetLocation("dravolor:wildcard-elementalcrystalslarge"));
            //Adding in Ingredient Items's quantity, also fixed with 9 slots.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                2);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                4);
            // The output is an item; the block id is null.
            OutputItemId = "dravolor:tooltransmogstone-staffshape";
            OutputBlockId = null;
            OutputAmount = 1;
        }
    }
}
