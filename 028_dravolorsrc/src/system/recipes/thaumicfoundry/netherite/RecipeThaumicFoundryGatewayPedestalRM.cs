using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.netherite
{
    /// <summary>
    /// Recipe for the gateway pedestal block. Only the four slot keys that are added take part;
    /// slots 5 to 9 stay unset.
    /// </summary>
    public class RecipeThaumicFoundryGatewayPedestalRM : ThaumicFoundryRecipes
    {
        /// <summary>
        /// The base class receives the enum member's name as a string, so renaming that member
        /// changes the key this recipe is registered under.
        /// </summary>
        public RecipeThaumicFoundryGatewayPedestalRM() : base(EThaumicFoundryRecipes.magicstationgatewaynormalpedestalnorth.ToString())
        {
            RunestoneTier = 1; //govern required runestone capability.
            ChargeCost = 18; //Runestone charge cost.

            // 300 of 1440 minutes is about 0.21 of a day cycle, roughly five in-game hours.
            TotalTimeToCompleteRecipe = 300; //Time to complete recipe (in minutes) 1 day/day cycle = 1440 minutes.

            //Adding in Ingredient items, ingredient slot is fixed with 9 slots
            //but uses castable string instead, so that any string can be casted
            //up to the 9 fixed available slots.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                new AssetLocation("game:ingot-eldrathium"));
            // Each item key needs an amount under the same slot key further down, because items
            // and amounts are paired only by that string.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                new AssetLocation("game:stone-obsidian"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                new AssetLocation("dravolor:rusticcompound"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(),
                new AssetLocation("dravolor:wildcard-elementalcrystalslarge"));
            //Adding in Ingredient Items's quantity, also fixed with 9 slots.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(),
                2);
            // Slot 2 needs 4 obsidian. Its amount is matched to the item through the slot key, not
            // through the order of the Add calls.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(),
                4);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(),
                2);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(),
                3);
            // The product is a block, so the item id is left null and the block id below is set
            // instead. Only one of the two is set here.
            OutputItemId = null;
            OutputBlockId = "dravolor:magicstationgateway-normal-pedestal-north";
            OutputAmount = 1;

        }
    }
}
