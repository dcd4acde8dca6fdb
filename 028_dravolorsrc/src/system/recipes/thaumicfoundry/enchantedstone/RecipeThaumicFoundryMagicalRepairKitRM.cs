/*
 * Defines the magical repair kit recipe through constants set in the constructor: tier 1, charge
 * cost 10, time 300, three ingredients and one item output.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.enchantedstone
{
    public class RecipeThaumicFoundryMagicalRepairKitRM : ThaumicFoundryRecipes
    {
        public RecipeThaumicFoundryMagicalRepairKitRM() : base(EThaumicFoundryRecipes.magicalrepairkit.ToString())
        {
            this.RunestoneTier = 1;
            this.ChargeCost = 10;
            this.TotalTimeToCompleteRecipe = 300;
            // Slot 1 takes a single enchanted stone, slot 2 takes two magic tallow wax and slot 3
            // takes six shifting fibers; the wax and fibers are also the two inputs of the mage
            // candle recipe.
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:enchantedstone"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:magictallowwax"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:shiftingfibers"));
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 1);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 2);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 6);
            this.OutputItemId = "dravolor:magicalrepairkit";
            this.OutputBlockId = null;
            this.OutputAmount = 1;
        }
    }
}
