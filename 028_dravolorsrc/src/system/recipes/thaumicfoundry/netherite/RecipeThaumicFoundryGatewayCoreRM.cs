/*
 * Builds a nine-slot Thaumic Foundry recipe that yields one block, with every value set once in
 * the constructor on fields inherited from ThaumicFoundryRecipes.
 */
using Vintagestory.API.Common;
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;

namespace dravolor.src.system.recipes.thaumicfoundry.netherite
{
    public class RecipeThaumicFoundryGatewayCoreRM : ThaumicFoundryRecipes
    {
        /// <summary>
        /// The recipe key comes from the enum name, and it matches the north-facing core block
        /// named as the output below.
        /// </summary>
        public RecipeThaumicFoundryGatewayCoreRM() : base(EThaumicFoundryRecipes.magicstationgatewaynormalcorenorth.ToString())
        {
            RunestoneTier = 1;
            ChargeCost = 20;
            TotalTimeToCompleteRecipe = 300;

            // Slots 1 to 9 in IngredientItems must line up with the same keys in
            // IngredientAmounts. ingot-eldrathium, stone-obsidian and gear-temporal carry no
            // domain, so they resolve to game assets, and the rest resolve to dravolor ones.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("ingot-eldrathium"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("stone-obsidian"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:rusticcompound"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:essenceashtier1-neutral"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation("dravolor:essenceashtier1-light"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), new AssetLocation("dravolor:essenceashtier1-dark"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), new AssetLocation("dravolor:wildcard-elementalcrystalslarge"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), new AssetLocation("dravolor:artifactcore-normal"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot9.ToString(), new AssetLocation("gear-temporal"));

            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 2);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 1);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 2);
            // The neutral, light and dark essence ash each need a full 32, so slots 4 to 6 alone
            // take 96 items. Every other slot asks for 1 or 2.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 32);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 32);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), 32);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), 1);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), 1);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot9.ToString(), 1);

            // A null item id marks this recipe as a block output.
            OutputItemId = null;
            OutputBlockId = "dravolor:magicstationgateway-normal-core-north";
            OutputAmount = 1;
        }
    }
}
