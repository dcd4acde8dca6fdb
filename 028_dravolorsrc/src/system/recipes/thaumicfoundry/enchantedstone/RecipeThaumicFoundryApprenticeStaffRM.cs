/*
 * Builds the staff recipe from constants set in the constructor: tier 1, charge cost 7, time 300,
 * four ingredient slots that each need exactly 1 unit, and one item output. Unlike the clothing
 * recipes, it starts from a base game wooden club.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.enchantedstone
{
    public class RecipeThaumicFoundryApprenticeStaffRM : ThaumicFoundryRecipes
    {
        public RecipeThaumicFoundryApprenticeStaffRM() : base(EThaumicFoundryRecipes.toolspellcastingapprenticestaffcrudeplain.ToString())
        {
            this.RunestoneTier = 1;
            this.ChargeCost = 7;
            this.TotalTimeToCompleteRecipe = 300;
            // The "game:" prefix places this asset location in the base game domain, while the
            // "dravolor:" entries use the mod's own domain.
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("game:club-generic-wood"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:rusticcompound"));
            // The arcanus taken here is the item output of the arcanus recipe in this set, so this
            // recipe depends on that recipe's product.
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:arcanus-normal"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:mageweave-none-normal-down"));
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 1);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 1);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 1);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 1);
            this.OutputItemId = "dravolor:toolspellcasting-apprentice-staffcrude-plain";
            this.OutputBlockId = null;
            this.OutputAmount = 1;
        }
    }

}
