/*
 * Defines a Thaumic Foundry recipe that produces an item from four ingredients. Two of those
 * ingredients come from the base game's asset domain and two from the "dravolor" domain. The
 * constructor passes the recipe key to the base class, sets the tier, cost and time, and then
 * pairs each slot's item with its count through shared slot-name keys.
 */
namespace dravolor.src.system.recipes.thaumicfoundry.astralith;

using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

public class RecipeThaumicFoundryTemporalResonatorRM : ThaumicFoundryRecipes
{
    public RecipeThaumicFoundryTemporalResonatorRM() : base(EThaumicFoundryRecipes.toolresonatortemporal.ToString())
    {
        
        RunestoneTier = 1;
        ChargeCost = 12;
        TotalTimeToCompleteRecipe = 300;

        // Slots 1 and 4 use "game:" asset locations, and slots 2 and 3 use "dravolor:" ones.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("game:stick"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:primordialfragment"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("game:gear-temporal"));

        // Counts add up to 1+2+1+1 = 5 items. Only slot 2 needs more than one.
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 2);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 1);

        // The output is an item, so the block id stays null.
        OutputItemId = "dravolor:toolresonator-temporal";
        OutputBlockId = null;
        OutputAmount = 1;
    }
}
