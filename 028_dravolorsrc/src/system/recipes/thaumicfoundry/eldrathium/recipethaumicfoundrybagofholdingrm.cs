/*
 * Defines the bag of holding recipe in its constructor: five ingredient slots with matching
 * amounts, charge cost 100, time 300 and one item output. Slot 1 takes a mageweave bag item, so
 * one bag goes in and a different bag item comes out.
 */
using ProtoBuf;
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.system.recipes.thaumicfoundry.eldrathium;

public class RecipeThaumicFoundryBagOfHoldingRM : ThaumicFoundryRecipes
{
    public RecipeThaumicFoundryBagOfHoldingRM() : base(EThaumicFoundryRecipes.inventorybagbagofholding.ToString())
    {
        RunestoneTier = 1;
        // At 100, this is the highest charge cost among the recipes in this document.
        ChargeCost = 100;
        TotalTimeToCompleteRecipe = 300;

        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:inventorybag-mageweavebag"));
        // The tier-3 scroll is produced by the runic scroll recipe at the end of this document.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:runicscroll-tier3"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:soulshard-normal"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:wildcard-elementalcrystalslarge"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation("dravolor:crystallizedmemories"));

        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 2);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 8);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 4);
        // The amounts sum to 1 + 2 + 8 + 4 + 2 = 17 items.
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 2);

        OutputItemId = "dravolor:inventorybag-bagofholding";
        OutputBlockId = null;
        OutputAmount = 1;
    }
}
