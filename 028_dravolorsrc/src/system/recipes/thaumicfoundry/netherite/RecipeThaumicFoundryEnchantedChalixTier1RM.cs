/*
 * Makes a runestone-tier-1 foundry recipe under the enchantedchalixtier1 key. It costs 15 charge
 * and a total time of 300. It turns 1 eldrathium nails-and-strips, 2 rustic compound and 4
 * etherium into one tier-1 enchanted chalix. That output is a block, not an item.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.netherite
{
    public class RecipeThaumicFoundryEnchantedChalixTier1RM : ThaumicFoundryRecipes
    {
        public RecipeThaumicFoundryEnchantedChalixTier1RM() : base(EThaumicFoundryRecipes.enchantedchalixtier1.ToString())
        {
            this.RunestoneTier = 1;
            this.ChargeCost = 15;

            this.TotalTimeToCompleteRecipe = 300;

            // Each slot key is the enum name string, and the same three keys are reused in
            // IngredientAmounts so every ingredient has a matching count.
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("game:metalnailsandstrips-eldrathium"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation(DravoLor.MODID + ":rusticcompound"));
            this.IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation(DravoLor.MODID + ":etherium-normal"));

            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 1);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 2);
            this.IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 4);

            // Unlike the eldrathium-bits recipe, this one outputs a block: the item id is null and
            // only OutputBlockId is set.
            this.OutputItemId = null;
            this.OutputBlockId = DravoLor.MODID + ":" + "enchantedchalix-tier1";
            this.OutputAmount = 1;
        }
    }
}
