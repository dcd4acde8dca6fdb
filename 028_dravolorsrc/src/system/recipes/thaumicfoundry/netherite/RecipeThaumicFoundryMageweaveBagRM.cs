using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.netherite
{
    /// <summary>
    /// Recipe for the mageweave bag item, filling slots 1 to 5.
    /// </summary>
    public class RecipeThaumicFoundryMageweaveBagRM : ThaumicFoundryRecipes
    {
        /// <summary>
        /// The base class is keyed by the enum name string, so keep it stable if recipes are looked
        /// up by it.
        /// </summary>
        public RecipeThaumicFoundryMageweaveBagRM() : base(EThaumicFoundryRecipes.inventorybagmageweavebag.ToString())
        {
            RunestoneTier = 1; //govern required runestone capability.
            ChargeCost = 18; //Runestone charge cost.

            // 300 minutes out of a 1440-minute cycle is about 5 in-game hours.
            TotalTimeToCompleteRecipe = 300; //Time to complete recipe (in minutes) 1 day/day cycle = 1440 minutes.

            //Adding in Ingredient items, ingredient slot is fixed with 9 slots
            //but uses castable string instead, so that any string can be casted
            //up to the 9 fixed available slots.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                new AssetLocation("dravolor:mageweave-none-normal-down"));
            // Each item here has an amount below under the same slot key. A slot with an item but
            // no amount, or an amount but no item, breaks that pairing.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                new AssetLocation("dravolor:runicscroll-tier2"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                new AssetLocation("dravolor:riftcharge"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(),
                new AssetLocation("dravolor:artifactcore-normal"));
            // The small crystal wildcard in slot 5 pairs with the amount of 4 below.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(),
                new AssetLocation("dravolor:wildcard-elementalcrystalssmall"));
            //Adding in Ingredient Items's quantity, also fixed with 9 slots.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                6);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                2);
            // Slot 3 needs 8 rift charges, the same count as in the lacrima recipe.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                8);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(),
                1);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(),
                4);
            // The product is an item, so the block id is null.
            OutputItemId = "dravolor:inventorybag-mageweavebag";
            OutputBlockId = null;
            OutputAmount = 1;
        }
    }
}
