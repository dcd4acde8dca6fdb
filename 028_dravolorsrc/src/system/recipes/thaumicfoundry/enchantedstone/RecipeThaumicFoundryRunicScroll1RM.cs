/*
 * Defines the tier 1 runic scroll recipe with constants set in the constructor: runestone tier 1,
 * charge cost 8, time 300, three ingredients and one item output.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.enchantedstone
{
    public class RecipeThaumicFoundryRunicScroll1RM : ThaumicFoundryRecipes
    {
        public RecipeThaumicFoundryRunicScroll1RM() : base(EThaumicFoundryRecipes.runicscrolltier1.ToString())
        {
            this.RunestoneTier = 1;
            this.ChargeCost = 8;
            this.TotalTimeToCompleteRecipe = 300;
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("game:paper-parchment"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:rusticcompound"));
            // Arcanus comes from the arcanus recipe in this set, and the scroll produced here
            // feeds the hat, robe, trousers and spellforge recipes.
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:arcanus-normal"));
            // The amounts are 2 parchment, 1 rustic compound and 3 arcanus.
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 2);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 1);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 3);
            this.OutputItemId = "dravolor:runicscroll-tier1";
            this.OutputBlockId = null;
            this.OutputAmount = 1;
        }
    }
}
