/*
 * Defines the archmage robe recipe in its constructor. It is the costliest of the three archmage
 * armor recipes here: its charge cost is 80 against 75 and 70, and it has the largest amount in
 * every slot except slots 6 and 7, where the three are equal. Its slot items match the hat and
 * trousers except in slot 6.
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

public class RecipeThaumicFoundryArchmageRobeRM : ThaumicFoundryRecipes
{
    public RecipeThaumicFoundryArchmageRobeRM() : base(EThaumicFoundryRecipes.armorbodybasicplaintier3.ToString())
    {
        RunestoneTier = 1;
        ChargeCost = 80;
        TotalTimeToCompleteRecipe = 300;

        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:mageweave-none-normal-down"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:essenceashtier1-neutral"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:essenceashtier1-light"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:essenceashtier1-dark"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation("dravolor:soulshard-normal"));
        // The tier-3 scroll comes from the runic scroll recipe at the end of this document, which
        // itself needs 3 chimerite, so the robe depends on that chain of recipes.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), new AssetLocation("dravolor:runicscroll-tier3"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), new AssetLocation("dravolor:artifactcore-normal"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), new AssetLocation("dravolor:wildcard-elementalcrystalslarge"));

        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 10);
        // The 64 of each ash is double the hat's 32.
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 64);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 64);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 64);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 3);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), 2);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), 1);
        // The eight amounts total 10 + 64 × 3 + 3 + 2 + 1 + 8 = 216 items.
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), 8);

        OutputItemId = "dravolor:armorbody-basic-plain-tier3";
        OutputBlockId = null;
        OutputAmount = 1;
    }
}
