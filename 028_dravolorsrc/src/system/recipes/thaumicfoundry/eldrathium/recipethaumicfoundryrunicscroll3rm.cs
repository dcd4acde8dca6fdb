/*
 * Defines the tier-3 runic scroll recipe in its constructor: four ingredient slots with matching
 * amounts, charge cost 35, time 300 and one item output. Its output feeds two other recipes here,
 * the archmage robe and the bag of holding, which each need 2.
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

public class RecipeThaumicFoundryRunicScroll3RM : ThaumicFoundryRecipes
{
    public RecipeThaumicFoundryRunicScroll3RM() : base(EThaumicFoundryRecipes.runicscrolltier3.ToString())
    {
        RunestoneTier = 1;
        ChargeCost = 35;
        TotalTimeToCompleteRecipe = 300;

        // Parchment comes from the base game's game: domain, and the chimerite in slot 3 comes
        // from the chimerite recipe in this document.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("game:paper-parchment"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:rusticcompound"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:chimerite-normal"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:soulshard-normal"));

        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 2);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 3);
        // The amounts total 2 + 1 + 3 + 1 = 7 items.
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 1);

        OutputItemId = "dravolor:runicscroll-tier3";
        OutputBlockId = null;
        OutputAmount = 1;
    }
}
