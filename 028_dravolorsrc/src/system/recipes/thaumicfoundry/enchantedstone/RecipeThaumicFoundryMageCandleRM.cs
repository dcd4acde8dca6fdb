/*
 * Configures the mage candle recipe in its constructor: tier 1, charge cost 5, time 300, two
 * ingredients, and a block rather than an item as output.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.enchantedstone
{
    public class RecipeThaumicFoundryMageCandleRM : ThaumicFoundryRecipes
    {
        public RecipeThaumicFoundryMageCandleRM() : base(EThaumicFoundryRecipes.magecandleritualup.ToString())
        {
            this.RunestoneTier = 1;
            this.ChargeCost = 5;
            this.TotalTimeToCompleteRecipe = 300;
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:magictallowwax"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:shiftingfibers"));
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 2);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 4);
            // The item output stays null because this recipe yields a block, and one run yields 4
            // of it; the sanctum recipe consumes 3 of this same block id.
            this.OutputItemId = null;
            this.OutputBlockId = "dravolor:magecandle-ritual-inert-up";
            this.OutputAmount = 4;
        }
    }
}
