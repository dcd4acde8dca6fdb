/*
 * Defines a Thaumic Foundry recipe whose output is the tier-2 form of an item that it also takes,
 * in its tier-1 form, as an ingredient. The constructor passes the recipe key to the base class,
 * then sets the tier, cost and time. It then fills nine ingredient slots in two collections, one
 * for items and one for amounts, both keyed by the same slot-name strings. Every value is a
 * literal, set once when the object is constructed.
 */
namespace dravolor.src.system.recipes.thaumicfoundry.astralith;

using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

public class RecipeThaumicFoundryManaLacrimaTier2RM : ThaumicFoundryRecipes
{
    public RecipeThaumicFoundryManaLacrimaTier2RM() : base(EThaumicFoundryRecipes.toolmanalacrimatier2.ToString())
    {

        // Charge cost 16 sits between the 14 of the utility-block recipes and the 20 of the
        // magitrix recipe in this folder.
        RunestoneTier = 1;
        ChargeCost = 16;
        TotalTimeToCompleteRecipe = 300;

        // Slot 1 takes the tier-1 tool, and the output named below is the tier-2 version of that
        // same tool.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:toolmanalacrima-tier1"));
        // Slots 2 to 7 each take a different small elemental crystal, and each needs 4 of it.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:elementalcrystals-fire-small-up"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:elementalcrystals-wind-small-up"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:elementalcrystals-lightning-small-up"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation("dravolor:elementalcrystals-frost-small-up"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), new AssetLocation("dravolor:elementalcrystals-nature-small-up"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), new AssetLocation("dravolor:elementalcrystals-arcane-small-up"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), new AssetLocation("dravolor:runicscroll-tier2"));
        // Slot 9 is used only by this recipe among those in the folder. Every other recipe here
        // stops at slot 8 or earlier.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot9.ToString(), new AssetLocation("dravolor:crystallizedmemories"));
    
        // Counts add up to 1 + 6×4 + 1 + 4 = 30 items across the nine slots.
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 4);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 4);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 4);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 4);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), 4);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), 4);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot9.ToString(), 4);

        // The output is an item, so the block id stays null.
        OutputItemId = "dravolor:toolmanalacrima-tier2";
        OutputBlockId = null;
        OutputAmount = 1;
    }
}
