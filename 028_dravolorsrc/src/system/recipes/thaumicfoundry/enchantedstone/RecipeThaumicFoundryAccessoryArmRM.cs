using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.enchantedstone
{
    /// <summary>
    /// Recipe for the tier 1 arm accessory, using four slots.
    /// </summary>
    public class RecipeThaumicFoundryAccessoryArmRM : ThaumicFoundryRecipes
    {
        /// <summary>
        /// The enum name string is passed to the base class as the recipe key.
        /// </summary>
        public RecipeThaumicFoundryAccessoryArmRM() : base(EThaumicFoundryRecipes.armorarmtier1eldrathiumgeneric.ToString())
        {
            RunestoneTier = 1; //govern required runestone capability.
            ChargeCost = 15; //Runestone charge cost.

            // 300 of 1440 minutes is about five in-game hours.
            TotalTimeToCompleteRecipe = 300; //Time to complete recipe (in minutes) 1 day/day cycle = 1440 minutes.

            //Adding in Ingredient items, ingredient slot is fixed with 9 slots
            //but uses castable string instead, so that any string can be casted
            //up to the 9 fixed available slots.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                new AssetLocation("game:ingot-silver"));
            // Slot 2 takes 6 neutral ash. Only the neutral variant is listed here.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                new AssetLocation("dravolor:essenceashtier1-neutral"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                new AssetLocation("game:gear-temporal"));
            // The small crystal wildcard in slot 4 pairs with the amount of 4 below.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(),
                new AssetLocation("dravolor:wildcard-elementalcrystalssmall"));
            //Adding in Ingredient Items's quantity, also fixed with 9 slots.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                1);
            // Amounts are matched to items by slot key, not by position.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                6);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                1);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(),
                4);
            // The output is an item; the block id is null.
            OutputItemId = "dravolor:armorarm-tier1-eldrathium-generic";
            OutputBlockId = null;
            OutputAmount = 1;
        }
    }
}
