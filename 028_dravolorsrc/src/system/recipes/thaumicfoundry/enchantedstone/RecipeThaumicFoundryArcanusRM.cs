/*
 * Defines the arcanus recipe with constants set in the constructor: tier 1, charge cost 4, time
 * 300, three ingredient slots and one item output. Its product is an ingredient in the staff,
 * runic scroll, oculus core, oculus pedestal, sanctum and spellforge recipes in this set.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.enchantedstone
{
    public class RecipeThaumicFoundryArcanusRM : ThaumicFoundryRecipes
    {
        public RecipeThaumicFoundryArcanusRM() : base(EThaumicFoundryRecipes.arcanusnormal.ToString())
        {
            this.RunestoneTier = 1;
            this.ChargeCost = 4;
            this.TotalTimeToCompleteRecipe = 300;
            // Only slots 1 to 3 are filled: slot 2 takes a single rustic compound, and slot 3
            // needs 4 essence ash.
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:wildcard-elementalcrystalssmall"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:rusticcompound"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:essenceashtier1-neutral"));
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 2);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 1);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 4);
            this.OutputItemId = "dravolor:arcanus-normal";
            this.OutputBlockId = null;
            this.OutputAmount = 1;
        }
    }
}
