/*
 * Defines a Thaumic Foundry recipe that produces a block from four ingredients. The ingredient
 * layout is shared with the other utility-block recipes in this folder. Those recipes differ only
 * in which mana torch variant slot 2 takes, in the recipe key and in the output block. The
 * constructor passes the key to the base class, sets the tier, cost and time, and then pairs each
 * slot's item with its count through shared slot-name keys.
 */
namespace dravolor.src.system.recipes.thaumicfoundry.astralith;

using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

public class RecipeThaumicFoundryUtilityBlockStabilityStabilizerRM : ThaumicFoundryRecipes
{
    public RecipeThaumicFoundryUtilityBlockStabilityStabilizerRM() : base(EThaumicFoundryRecipes.utilityblockstabilitystabilizeroffnorth.ToString())
    {
        
        RunestoneTier = 1;
        ChargeCost = 14;
        TotalTimeToCompleteRecipe = 300;

        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:utilityframe-burned"));
        // Slot 2 takes the light torch variant. The anti-magic generator, magic bridge and magic
        // ward recipes take the neutral variant instead.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:manatorch-light-lit-up"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:riftcharge"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:enchantedstone-chiseled-none"));

        // Counts add up to 1+3+2+1 = 7 items.
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 3);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 2);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 1);

        // The output is a block, so the item id stays null.
        OutputItemId = null;
        OutputBlockId = "dravolor:utilityblockstabilitystabilizer-off-north";
        OutputAmount = 1;
    }
}
