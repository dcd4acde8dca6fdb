/*
 * Defines the enshrouding focus recipe by setting inherited fields in its constructor: runestone
 * tier 1, charge cost 7, time 300, three ingredient slots with matching amounts, and one item as
 * output.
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

public class RecipeThaumicFoundryFocusOfEnshroudingRM : ThaumicFoundryRecipes
{
    public RecipeThaumicFoundryFocusOfEnshroudingRM() : base(EThaumicFoundryRecipes.toolfocusbasicenshrouding.ToString())
    {
        RunestoneTier = 1;
        ChargeCost = 7;
        TotalTimeToCompleteRecipe = 300;

        // Each IngredientItems key must match a key added to IngredientAmounts below. Here slot 1
        // needs 2, slot 2 needs 4 and slot 3 needs 1, which is seven items in all.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:enchantedstone"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:shiftingfibers"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:wildcard-elementalcrystalssmall"));

        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 2);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 4);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 1);

        OutputItemId = "dravolor:toolfocus-basic-enshrouding";
        OutputBlockId = null;
        OutputAmount = 1;
    }
}
