/*
 * Defines one foundry recipe by setting inherited fields in its constructor: tier, charge cost,
 * time, and three ingredient slots paired with amounts. Its item output, dravolor:etherium-normal,
 * is consumed by the magician staff recipe further down.
 */
using ProtoBuf;
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.system.recipes.thaumicfoundry.astralith;

public class RecipeThaumicFoundryEtheriumRM : ThaumicFoundryRecipes
{
    public RecipeThaumicFoundryEtheriumRM() : base(EThaumicFoundryRecipes.etheriumnormal.ToString())
    {
        RunestoneTier = 1;
        ChargeCost = 12;
        TotalTimeToCompleteRecipe = 300;

        // Slot keys are enum member names taken from ToString. IngredientAmounts reuses each key,
        // so an item and its count pair up by slot name.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:wildcard-elementalcrystalslarge"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:rusticcompound"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:essenceashtier1-light"));

        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 2);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 6);

        // Only the item id is set for the output; the block id stays null.
        OutputItemId = "dravolor:etherium-normal";
        OutputBlockId = null;
        OutputAmount = 1;
    }
}
