/*
 * Defines the archmage trousers recipe in its constructor: eight ingredient slots with an amount
 * for each slot name, charge cost 75, time 300 and one item output. The hat and robe recipes below
 * list the same slot items and differ in amounts and cost. This one sits between them, with 48 of
 * each essence ash against the hat's 32 and the robe's 64.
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

public class RecipeThaumicFoundryArchmageTrousersRM : ThaumicFoundryRecipes
{
    public RecipeThaumicFoundryArchmageTrousersRM() : base(EThaumicFoundryRecipes.armorlegsbasicplaintier3.ToString())
    {
        RunestoneTier = 1;
        ChargeCost = 75;
        TotalTimeToCompleteRecipe = 300;

        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:mageweave-none-normal-down"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:essenceashtier1-neutral"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:essenceashtier1-light"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:essenceashtier1-dark"));
        // Slots 2 to 4 take the neutral, light and dark variants of one ash item, each in its own
        // slot with its own count.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation("dravolor:soulshard-normal"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), new AssetLocation("dravolor:runicscroll-tier2"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), new AssetLocation("dravolor:artifactcore-normal"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), new AssetLocation("dravolor:wildcard-elementalcrystalslarge"));

        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 8);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 48);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 48);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 48);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 2);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), 2);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), 1);
        // Summed, the eight amounts come to 8 + 48 × 3 + 2 + 2 + 1 + 3 = 160 items for one output.
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), 3);

        OutputItemId = "dravolor:armorlegs-basic-plain-tier3";
        OutputBlockId = null;
        OutputAmount = 1;
    }
}
