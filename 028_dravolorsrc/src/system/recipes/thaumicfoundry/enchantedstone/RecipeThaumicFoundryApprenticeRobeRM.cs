/*
 * Defines the robe recipe by assigning constant inputs and outputs to inherited members in the
 * constructor: tier 1, charge cost 10, time 300, four ingredient slots and one item output. It
 * uses the same four ingredients as the hat and trousers recipes, with the largest counts of the
 * three.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.enchantedstone
{
    public class RecipeThaumicFoundryApprenticeRobeRM : ThaumicFoundryRecipes
    {
        public RecipeThaumicFoundryApprenticeRobeRM() : base(EThaumicFoundryRecipes.armorbodybasicplaintier1.ToString())
        {
            this.RunestoneTier = 1;
            this.ChargeCost = 10;
            this.TotalTimeToCompleteRecipe = 300;
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:mageweave-none-normal-down"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:essenceashtier1-neutral"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:runicscroll-tier1"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:wildcard-elementalcrystalssmall"));
            // The counts are 10 mageweave, 16 essence ash, 2 runic scrolls and 5 small crystals;
            // trousers use 8, 12, 2 and 4.
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 10);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 16);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 2);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 5);
            this.OutputItemId = "dravolor:armorbody-basic-plain-tier1";
            // The block output stays null because this recipe yields an item.
            this.OutputBlockId = null;
            this.OutputAmount = 1;
        }
    }
}
