/*
 * Declares the oculus core recipe with constants assigned in the constructor: tier 1, charge cost
 * 9, time 300, five ingredient slots and a block as output. It shares its ingredient list and
 * charge cost with the oculus pedestal recipe but needs more of the first three inputs.
 */
using Newtonsoft.Json;
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.enchantedstone
{
    public class RecipeThaumicFoundryOculusCoreRM : ThaumicFoundryRecipes
    {
        public RecipeThaumicFoundryOculusCoreRM() : base(EThaumicFoundryRecipes.magicstationoculusnormalcorenorth.ToString())
        {
            this.RunestoneTier = 1;
            this.ChargeCost = 9;
            this.TotalTimeToCompleteRecipe = 300;
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:enchantedstone"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:essenceashtier1-neutral"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:rusticcompound"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:arcanus-normal"));
            // Five slots are filled here, while most recipes in this set use four or fewer; every
            // slot key still gets a matching amount below.
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation("dravolor:primordialfragment"));
            // The amounts are 8 stone, 16 essence ash, 4 rustic compound, 6 arcanus and 3
            // fragments; the pedestal uses 6, 12, 2, 6 and 3.
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 8);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 16);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 4);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 6);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 3);
            this.OutputItemId = null;
            this.OutputBlockId = "dravolor:magicstationoculus-normal-core-north";
            this.OutputAmount = 1;
        }
    }
}
