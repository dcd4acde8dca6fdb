/*
 * Fills one fixed thaumic foundry recipe in its constructor with the same tier, charge cost 15,
 * time 300 and ingredient list as the neck accessory recipe. It differs from that recipe only in
 * its recipe key and output item, and every value is a plain constant written to an inherited
 * member.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.enchantedstone
{
    public class RecipeThaumicFoundryAccessoryWaistRM : ThaumicFoundryRecipes
    {
        public RecipeThaumicFoundryAccessoryWaistRM() : base(EThaumicFoundryRecipes.armorwaisttier1eldrathiumgeneric.ToString())
        {
            this.RunestoneTier = 1;
            this.ChargeCost = 15;
            this.TotalTimeToCompleteRecipe = 300;
            // Each ingredient and its count are stored under the same slot-name key in two
            // collections, so slot 1 pairs the silver ingot with 1 and slot 2 pairs the essence
            // ash with 6.
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("game:ingot-silver"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:essenceashtier1-neutral"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("game:gear-temporal"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:wildcard-elementalcrystalssmall"));
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 1);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 6);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 1);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 4);
            this.OutputItemId = "dravolor:armorwaist-tier1-eldrathium-generic";
            this.OutputBlockId = null;
            this.OutputAmount = 1;
        }
    }
}
