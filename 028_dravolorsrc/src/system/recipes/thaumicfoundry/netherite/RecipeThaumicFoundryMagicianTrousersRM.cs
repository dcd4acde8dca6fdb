using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.netherite
{
    /// <summary>
    /// Recipe for the tier 2 leg armor, using six slots. The ash total is 24 × 3 = 72, between the
    /// hat's 48 and the robe's 96.
    /// </summary>
    public class RecipeThaumicFoundryMagicianTrousersRM : ThaumicFoundryRecipes
    {
        /// <summary>
        /// The enum name string serves as this recipe's key in the base class.
        /// </summary>
        public RecipeThaumicFoundryMagicianTrousersRM() : base(EThaumicFoundryRecipes.armorlegsbasicplaintier2.ToString())
        {
            RunestoneTier = 1; //govern required runestone capability.
            ChargeCost = 35; //Runestone charge cost.

            // 300 minutes is about 0.21 of a day cycle.
            TotalTimeToCompleteRecipe = 300; //Time to complete recipe (in minutes) 1 day/day cycle = 1440 minutes.

            //Adding in Ingredient items, ingredient slot is fixed with 9 slots
            //but uses castable string instead, so that any string can be casted
            //up to the 9 fixed available slots.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                new AssetLocation("dravolor:mageweave-none-normal-down"));
            // Each ash variant is its own slot and is counted against the amount under the same
            // key.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                new AssetLocation("dravolor:essenceashtier1-neutral"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                new AssetLocation("dravolor:essenceashtier1-light"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(),
                new AssetLocation("dravolor:essenceashtier1-dark"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(),
                new AssetLocation("dravolor:runicscroll-tier2"));
            // Slot 6 pairs with an amount of 2, where the hat needs only 1 of this wildcard.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(),
                new AssetLocation("dravolor:wildcard-elementalcrystalslarge"));
            //Adding in Ingredient Items's quantity, also fixed with 9 slots.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                8);
            // The amounts use the same slot keys as the items. Slots 2 to 4 take 24 each.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                24);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                24);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(),
                24);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(),
                2);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(),
                2);
            // The output is an item, so the block id is null.
            OutputItemId = "dravolor:armorlegs-basic-plain-tier2";
            OutputBlockId = null;
            OutputAmount = 1;
        }
    }
}
