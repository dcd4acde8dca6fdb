/*
 * Defines the crude magician staff recipe in its constructor: five ingredient slots, each paired
 * by slot name with an amount, plus tier, charge cost, time and a single item output. It builds on
 * the etherium recipe at the top of this document, since slot 3 takes that recipe's output.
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

public class RecipeThaumicFoundryMagicianStaffRM : ThaumicFoundryRecipes
{
    public RecipeThaumicFoundryMagicianStaffRM() : base(EThaumicFoundryRecipes.toolspellcastingmagicianstaffcrudeplain.ToString())
    {
        RunestoneTier = 1;
        ChargeCost = 14;
        TotalTimeToCompleteRecipe = 300;

        // The game: domain points at a base-game asset, while the other slots use the dravolor:
        // domain.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("game:club-generic-wood"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:rusticcompound"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:etherium-normal"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:mageweave-none-normal-down"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation("dravolor:primordialfragment"));

        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 1);
        // Slot 5 is the only slot that needs more than one item; the five amounts sum to 6.
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 2);

        OutputItemId = "dravolor:toolspellcasting-magician-staffcrude-plain";
        OutputBlockId = null;
        OutputAmount = 1;
    }
}
