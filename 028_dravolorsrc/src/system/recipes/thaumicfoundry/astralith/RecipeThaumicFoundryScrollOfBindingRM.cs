/*
 * Defines a small Thaumic Foundry recipe with three ingredients and an item as its output. The
 * constructor passes the recipe key to the base class, sets the tier, cost and time, and then
 * pairs each slot's item with its count through shared slot-name keys.
 */
namespace dravolor.src.system.recipes.thaumicfoundry.astralith;

using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

public class RecipeThaumicFoundryScrollOfBindingRM : ThaumicFoundryRecipes
{
    public RecipeThaumicFoundryScrollOfBindingRM() : base(EThaumicFoundryRecipes.toolscrollofbinding.ToString())
    {
        RunestoneTier = 1;
        // Charge cost 8 is the lowest of the recipes in this folder.
        ChargeCost = 8;
        TotalTimeToCompleteRecipe = 300;

        // The "game:" domain points to a base-game asset, while the other two ingredients use the
        // "dravolor:" domain.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("game:paper-parchment"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:essenceashtier1-neutral"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:primordialfragment"));

        // Counts add up to 2+4+2 = 8 items.
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 2);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 4);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 2);

        // The output is an item, so the block id stays null.
        OutputItemId = "dravolor:toolscrollofbinding";
        OutputBlockId = null;
        OutputAmount = 1;
    }
}
