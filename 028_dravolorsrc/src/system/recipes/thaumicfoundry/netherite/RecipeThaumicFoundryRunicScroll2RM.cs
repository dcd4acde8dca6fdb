using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.netherite
{
    /// <summary>
    /// Recipe for the tier 2 runic scroll, which the bag and the three armor recipes each consume 2
    /// of.
    /// </summary>
    public class RecipeThaumicFoundryRunicScroll2RM : ThaumicFoundryRecipes
    {
        /// <summary>
        /// The enum member's name is the recipe key in the base class.
        /// </summary>
        public RecipeThaumicFoundryRunicScroll2RM() : base(EThaumicFoundryRecipes.runicscrolltier2.ToString())
        {
            RunestoneTier = 1; //govern required runestone capability.
            ChargeCost = 20; //Runestone charge cost.

            // 300 of 1440 minutes is about five in-game hours.
            TotalTimeToCompleteRecipe = 300; //Time to complete recipe (in minutes) 1 day/day cycle = 1440 minutes.

            //Adding in Ingredient items, ingredient slot is fixed with 9 slots
            //but uses castable string instead, so that any string can be casted
            //up to the 9 fixed available slots.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                new AssetLocation("game:paper-parchment"));
            // Only slots 1 to 3 are used. Each item is paired with its amount by slot key.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                new AssetLocation("dravolor:rusticcompound"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                new AssetLocation("dravolor:etherium-normal"));
            //Adding in Ingredient Items's quantity, also fixed with 9 slots.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                2);
            // Amounts: 2 parchment, 1 rustic compound, 3 etherium.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                1);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                3);
            // The output is an item, so the block id is null.
            OutputItemId = "dravolor:runicscroll-tier2";
            OutputBlockId = null;
            OutputAmount = 1;
        }
    }
}
