using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.netherite
{
    /// <summary>
    /// Recipe for the mage armor shape transmog stone. Its ingredients and amounts match the staff
    /// shape recipe; only the key and output differ.
    /// </summary>
    public class RecipeThaumicFoundryTransmogstoneMagearmorShapeRM : ThaumicFoundryRecipes
    {
        /// <summary>
        /// The enum name passed to the base class is the only key that separates this recipe from
        /// the staff shape one.
        /// </summary>
        public RecipeThaumicFoundryTransmogstoneMagearmorShapeRM() : base(EThaumicFoundryRecipes.tooltransmogstonemagearmorshape.ToString())
        {
            RunestoneTier = 1; //govern required runestone capability.
            ChargeCost = 12; //Runestone charge cost.

            // 300 minutes is about five in-game hours.
            TotalTimeToCompleteRecipe = 300; //Time to complete recipe (in minutes) 1 day/day cycle = 1440 minutes.

            //Adding in Ingredient items, ingredient slot is fixed with 9 slots
            //but uses castable string instead, so that any string can be casted
            //up to the 9 fixed available slots.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                new AssetLocation("dravolor:artifactcore-normal"));
            // Slot 2 pairs with an amount of 4 under the same key.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                new AssetLocation("dravolor:wildcard-elementalcrystalslarge"));
            //Adding in Ingredient Items's quantity, also fixed with 9 slots.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                2);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                4);
            // The output is an item, so the block id is null.
            OutputItemId = "dravolor:tooltransmogstone-magearmorshape";
            OutputBlockId = null;
            OutputAmount = 1;
        }
    }
}
