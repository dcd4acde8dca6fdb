/*
 * Constructor-only Thaumic Foundry recipe that turns three ingredient slots into a single block,
 * setting tier, charge cost and time on the inherited fields.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.netherite
{
    public class RecipeThaumicFoundryEnchantedChalixTier1RM : ThaumicFoundryRecipes
    {
        public RecipeThaumicFoundryEnchantedChalixTier1RM()
            : base(EThaumicFoundryRecipes.enchantedchalixtier1.ToString())
        {
            RunestoneTier = 1;
            ChargeCost = 15;
            TotalTimeToCompleteRecipe = 300;

            // Item names and counts share slot keys: slot 1 pairs eldrathium nails and strips with
            // 1, slot 2 rustic compound with 2, and slot 3 etherium with 4.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("game:metalnailsandstrips-eldrathium"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:rusticcompound"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:etherium-normal"));

            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 1);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 2);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 4);

            // Output block
            OutputItemId = null;
            OutputBlockId = "dravolor:enchantedchalix-tier1";
            OutputAmount = 1;
        }
    }
}
