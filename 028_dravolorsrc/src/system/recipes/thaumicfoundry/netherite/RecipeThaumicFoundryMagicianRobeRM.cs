using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.netherite
{
    /// <summary>
    /// Recipe for the tier 2 body armor, using seven slots. It takes the most ash of the three
    /// armor pieces: 32 × 3 = 96.
    /// </summary>
    public class RecipeThaumicFoundryMagicianRobeRM : ThaumicFoundryRecipes
    {
        /// <summary>
        /// The enum member's name is the key handed to the base class.
        /// </summary>
        public RecipeThaumicFoundryMagicianRobeRM() : base(EThaumicFoundryRecipes.armorbodybasicplaintier2.ToString())
        {
            RunestoneTier = 1; //govern required runestone capability.
            ChargeCost = 40; //Runestone charge cost.

            // 300 minutes out of 1440 is about five in-game hours.
            TotalTimeToCompleteRecipe = 300; //Time to complete recipe (in minutes) 1 day/day cycle = 1440 minutes.

            //Adding in Ingredient items, ingredient slot is fixed with 9 slots
            //but uses castable string instead, so that any string can be casted
            //up to the 9 fixed available slots.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                new AssetLocation("dravolor:mageweave-none-normal-down"));
            // The three ash variants are separate slots with separate amounts, so they cannot
            // substitute for one another.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                new AssetLocation("dravolor:essenceashtier1-neutral"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                new AssetLocation("dravolor:essenceashtier1-light"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(),
                new AssetLocation("dravolor:essenceashtier1-dark"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(),
                new AssetLocation("dravolor:runicscroll-tier2"));
            // The artifact core in slot 6 is what sets this recipe apart from the hat and
            // trousers, which have no such slot.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(),
                new AssetLocation("dravolor:artifactcore-normal"));
            // Slot 7 holds the large crystal wildcard, with 4 of them required below.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(),
                new AssetLocation("dravolor:wildcard-elementalcrystalslarge"));
            //Adding in Ingredient Items's quantity, also fixed with 9 slots.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                10);
            // Amounts are matched to items by slot key. Slots 2 to 4 take 32 each.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                32);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                32);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(),
                32);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(),
                2);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(),
                1);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(),
                4);
            // The output is an item; the block id is null.
            OutputItemId = "dravolor:armorbody-basic-plain-tier2";
            OutputBlockId = null;
            OutputAmount = 1;
        }
    }
}
