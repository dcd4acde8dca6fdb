/*
 * Defines the chimerite recipe in its constructor: five ingredient slots with matching amounts,
 * charge cost 25, time 300 and one item output. The chimerite it makes is an ingredient in three
 * other recipes here: the archmage staff needs 1, the tier-2 chalix needs 4 and the tier-3 runic
 * scroll needs 3.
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

public class RecipeThaumicFoundryChimeriteRM : ThaumicFoundryRecipes
{
    public RecipeThaumicFoundryChimeriteRM() : base(EThaumicFoundryRecipes.chimeritenormal.ToString())
    {
        RunestoneTier = 1;
        ChargeCost = 25;
        TotalTimeToCompleteRecipe = 300;

        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:wildcard-elementalcrystalslarge"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:rusticcompound"));
        // Slots 3 to 5 take the three ash variants, 12 of each, so one chimerite uses 36 ash in
        // total.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:essenceashtier1-neutral"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:essenceashtier1-light"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation("dravolor:essenceashtier1-dark"));

        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 2);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 3);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 12);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 12);
        // With 2 crystals and 3 compound added, the five amounts sum to 41 items.
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 12);

        OutputItemId = "dravolor:chimerite-normal";
        OutputBlockId = null;
        OutputAmount = 1;
    }
}
