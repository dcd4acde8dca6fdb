/*
 * Makes a runestone-tier-1 foundry recipe under the metalbiteldrathium key. It costs 12 charge and
 * a total time of 300. Three slots take 1 obsidian, 1 rustic compound and 3 primordial fragments,
 * and one run gives 5 eldrathium metal bits.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.netherite
{
    public class RecipeThaumicFoundryEldrathiumBitsRM : ThaumicFoundryRecipes
    {
        public RecipeThaumicFoundryEldrathiumBitsRM() : base(EThaumicFoundryRecipes.metalbiteldrathium.ToString())
        {
            this.RunestoneTier = 1;
            this.ChargeCost = 12;

            this.TotalTimeToCompleteRecipe = 300;

            // Slots are keyed by the enum's name string, and IngredientAmounts below uses the same
            // keys, so each item lines up with its count by slot.
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("game:stone-obsidian"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation(DravoLor.MODID + ":rusticcompound"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation(DravoLor.MODID + ":primordialfragment"));

            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 1);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 1);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 3);

            // The output is an item, so the block id stays null and exactly one output id is set.
            this.OutputItemId = "game:metalbit-eldrathium";
            this.OutputBlockId = null;
            this.OutputAmount = 5;
        }
    }
}
