/*
 * Constructor-only Thaumic Foundry recipe with four ingredient slots that produces one dravolor
 * keystone tool as an item rather than a block.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.netherite
{
    public class RecipeThaumicFoundryGatewayKeystoneRM : ThaumicFoundryRecipes
    {
        public RecipeThaumicFoundryGatewayKeystoneRM() : base(EThaumicFoundryRecipes.toolkeystonegateway.ToString())
        {
            RunestoneTier = 1;
            ChargeCost = 14;
            TotalTimeToCompleteRecipe = 300;
            // Each slot name is added to both maps so that item and count pair up: slot 1 takes
            // one obsidian, slot 2 two rustic compound, slot 3 thirty-two neutral essence ash and
            // slot 4 one primordial fragment.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("stone-obsidian"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:rusticcompound"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:essenceashtier1-neutral"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:primordialfragment"));
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 1);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 2);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 32);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 1);

            OutputItemId = "dravolor:toolkeystone-gateway";
            // The block id is null because the output is the item named above.
            OutputBlockId = null;
            OutputAmount = 1;
        }
    }
}
