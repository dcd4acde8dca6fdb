/*
 * Defines a Thaumic Foundry recipe whose output is a block. The constructor passes the recipe key
 * to the base class, sets the tier, cost and time, and then fills five ingredient slots.
 * Ingredient items and their counts are kept in two collections keyed by the same slot-name
 * strings. Every value is a literal, set once when the object is constructed.
 */
namespace dravolor.src.system.recipes.thaumicfoundry.astralith;

using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

public class RecipeThaumicFoundryRiftweaverRM : ThaumicFoundryRecipes
{
    public RecipeThaumicFoundryRiftweaverRM() : base(EThaumicFoundryRecipes.magicstationriftweaverinertnorth.ToString())
    {
        
        RunestoneTier = 1;
        ChargeCost = 10;
        TotalTimeToCompleteRecipe = 300;

        // Slots 1 and 2 take the same items as slots 1 and 2 of the magitrix recipe, but this
        // recipe has fewer slots overall.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:astralith"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:rusticcompound"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:riftcharge"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:etherium-normal"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation("dravolor:primordialfragment"));

        // Counts add up to 8+2+1+4+6 = 21 items across the five slots.
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 8);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 2);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 4);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 6);

        // The output is a block, so the item id stays null.
        OutputItemId = null;
        OutputBlockId = "dravolor:magicstationriftweaver-inert-north";
        OutputAmount = 1;
    }
}
