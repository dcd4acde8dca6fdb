/*
 * Defines one Thaumic Foundry recipe by filling inherited recipe fields in its constructor: a
 * runestone tier, a charge cost, a completion time, three ingredient slots and an item output of
 * five.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.netherite
{
    public class RecipeThaumicFoundryEldrathiumBitsRM : ThaumicFoundryRecipes
    {
        public RecipeThaumicFoundryEldrathiumBitsRM() : base(EThaumicFoundryRecipes.metalbiteldrathium.ToString())
        {
            RunestoneTier = 1;
            ChargeCost = 12;
            TotalTimeToCompleteRecipe = 300;
            // Each slot key goes into both IngredientItems and IngredientAmounts, so slot 1 pairs
            // stone-obsidian with a count of 1. A location with no domain prefix falls to the game
            // domain.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("stone-obsidian"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:rusticcompound"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:primordialfragment"));
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 1);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 1);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 3);

            OutputItemId = "game:metalbit-eldrathium";
            OutputBlockId = null;
            OutputAmount = 5;
        }
    }
}
