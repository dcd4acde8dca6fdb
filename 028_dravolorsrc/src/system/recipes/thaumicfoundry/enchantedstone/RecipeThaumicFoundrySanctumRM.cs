/*
 * Configures the sanctum recipe through constants in the constructor: tier 1, charge cost 10, time
 * 300, seven ingredient slots and a block output. Seven slots is the most of any recipe in this
 * set. Several of its inputs, such as the candle block and arcanus, are products of other recipes
 * here, so it sits at the end of a chain of foundry crafts.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.enchantedstone
{
    public class RecipeThaumicFoundrySanctumRM : ThaumicFoundryRecipes
    {
        public RecipeThaumicFoundrySanctumRM() : base(EThaumicFoundryRecipes.magicstationsanctumnormalnorth.ToString())
        {
            this.RunestoneTier = 1;
            this.ChargeCost = 10;
            this.TotalTimeToCompleteRecipe = 300;
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:enchantedstone"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:essenceashtier1-neutral"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:rusticcompound"));
            // This asset location names the same block that the mage candle recipe outputs; one
            // candle run makes 4, and this slot takes 3.
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:magecandle-ritual-inert-up"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation("dravolor:arcanus-normal"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), new AssetLocation("dravolor:crystallizedmemories"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), new AssetLocation("dravolor:primordialfragment"));
            // The amounts are 6, 12, 2, 3, 6, 1 and 4 for slots 1 through 7, each under the same
            // slot name as its item above.
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 6);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 12);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 2);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 3);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 6);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), 1);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), 4);
            this.OutputItemId = null;
            this.OutputBlockId = "dravolor:magicstationsanctum-normal-north";
            this.OutputAmount = 1;
        }
    }
}
