/*
 * Defines the crude archmage staff recipe in its constructor: five ingredient slots with matching
 * amounts, charge cost 35, time 300 and one item output. It follows the magician staff recipe slot
 * for slot with three differences. Slot 3 takes chimerite instead of etherium, slot 5 needs 4
 * fragments instead of 2, and the charge cost is 35 against 14.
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

public class RecipeThaumicFoundryArchmageStaffRM : ThaumicFoundryRecipes
{
    public RecipeThaumicFoundryArchmageStaffRM() : base(EThaumicFoundryRecipes.toolspellcastingarchmagestaffcrudeplain.ToString())
    {
        RunestoneTier = 1;
        ChargeCost = 35;
        TotalTimeToCompleteRecipe = 300;

        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("game:club-generic-wood"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:rusticcompound"));
        // Chimerite is the output of the chimerite recipe in this document.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:chimerite-normal"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:mageweave-none-normal-down"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation("dravolor:primordialfragment"));

        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 1);
        // The five amounts sum to 8 items.
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 4);

        OutputItemId = "dravolor:toolspellcasting-archmage-staffcrude-plain";
        OutputBlockId = null;
        OutputAmount = 1;
    }
}
