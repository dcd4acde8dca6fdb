using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.netherite
{
    /// <summary>
    /// Recipe for the tier 2 head armor, using six slots. The three essence ash slots take 16 each,
    /// so 48 ash in total.
    /// </summary>
    public class RecipeThaumicFoundryMagicianHatRM : ThaumicFoundryRecipes
    {
        /// <summary>
        /// The enum name string is the recipe key passed to the base class.
        /// </summary>
        public RecipeThaumicFoundryMagicianHatRM() : base(EThaumicFoundryRecipes.armorheadbasicplaintier2.ToString())
        {
            RunestoneTier = 1; //govern required runestone capability.
            ChargeCost = 30; //Runestone charge cost.

            // 300 minutes is about 0.21 of a 1440-minute day cycle.
            TotalTimeToCompleteRecipe = 300; //Time to complete recipe (in minutes) 1 day/day cycle = 1440 minutes.

            //Adding in Ingredient items, ingredient slot is fixed with 9 slots
            //but uses castable string instead, so that any string can be casted
            //up to the 9 fixed available slots.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                new AssetLocation("dravolor:mageweave-none-normal-down"));
            // The neutral, light and dark ash each sit in their own slot, so each one is counted
            // separately against its own amount.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                new AssetLocation("dravolor:essenceashtier1-neutral"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                new AssetLocation("dravolor:essenceashtier1-light"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(),
                new AssetLocation("dravolor:essenceashtier1-dark"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(),
                new AssetLocation("dravolor:runicscroll-tier2"));
            // Slot 6 is the last slot used. Slots 7 to 9 have neither item nor amount.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(),
                new AssetLocation("dravolor:wildcard-elementalcrystalslarge"));
            //Adding in Ingredient Items's quantity, also fixed with 9 slots.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                6);
            // These amounts must use the same slot keys as the items above. Slots 2 to 4 take 16
            // each.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                16);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                16);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(),
                16);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(),
                2);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(),
                1);
            // The output is an item, so the block id stays null.
            OutputItemId = "dravolor:armorhead-basic-plain-tier2";
            OutputBlockId = null;
            OutputAmount = 1;
        }
    }
}
