/*
 * Sets up the blank grimoire recipe as fixed values assigned in the constructor: tier 1, charge
 * cost 8, time 300, three ingredients and one item output.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.enchantedstone
{
    public class RecipeThaumicFoundryBlankGrimoireNormalRM : ThaumicFoundryRecipes
    {
        public RecipeThaumicFoundryBlankGrimoireNormalRM() : base(EThaumicFoundryRecipes.grimoireblanknormal.ToString())
        {
            this.RunestoneTier = 1;
            this.ChargeCost = 8;
            this.TotalTimeToCompleteRecipe = 300;
            // Two of the inputs come from the base game domain and one from the mod's domain, each
            // written as a domain-prefixed asset location.
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("game:leather-normal-plain"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("game:paper-parchment"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:primordialfragment"));
            // The amounts are 2 leather, 8 parchment and 4 primordial fragments, stored under the
            // same slot keys as the items.
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 2);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 8);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 4);
            this.OutputItemId = "dravolor:grimoireblank-normal";
            this.OutputBlockId = null;
            this.OutputAmount = 1;
        }
    }
}
