/*
 * Sets the oculus pedestal recipe as fixed values in its constructor: tier 1, charge cost 9, time
 * 300, five ingredient slots and a block output. Its inputs are those of the oculus core recipe,
 * with smaller counts for the first three.
 */
using Newtonsoft.Json;
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.enchantedstone
{
    public class RecipeThaumicFoundryOculusPedestalRM : ThaumicFoundryRecipes
    {
        public RecipeThaumicFoundryOculusPedestalRM() : base(EThaumicFoundryRecipes.magicstationoculusnormalpedestalnorth.ToString())
        {
            this.RunestoneTier = 1;
            this.ChargeCost = 9;
            this.TotalTimeToCompleteRecipe = 300;
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:enchantedstone"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:essenceashtier1-neutral"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:rusticcompound"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:arcanus-normal"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation("dravolor:primordialfragment"));
            // The counts here are 6 stone, 12 essence ash, 2 rustic compound, 6 arcanus and 3
            // fragments; the core takes 8, 16, 4, 6 and 3.
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 6);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 12);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 2);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 6);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 3);
            // The item output is null, so the block id, which ends in north, carries the single
            // result.
            this.OutputItemId = null;
            this.OutputBlockId = "dravolor:magicstationoculus-normal-pedestal-north";
            this.OutputAmount = 1;
        }
    }
}
