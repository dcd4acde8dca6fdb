/*
 * Defines the mana shielding focus recipe in its constructor: six ingredient slots with matching
 * amounts, charge cost 70, time 300 and one item output. The same slot names go into
 * IngredientItems and IngredientAmounts, slots 1 to 6 in both, so each item has its count.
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

public class RecipeThaumicFoundryFocusOfManaShieldingRM : ThaumicFoundryRecipes
{
    public RecipeThaumicFoundryFocusOfManaShieldingRM() : base(EThaumicFoundryRecipes.toolfocusbasicmanashielding.ToString())
    {
        RunestoneTier = 1;
        ChargeCost = 70;
        TotalTimeToCompleteRecipe = 300;

        // Slot 1 takes an eldrathium rod. It is one of two eldrathium ingredients in this
        // document; the other is the nails and strips in the tier-2 chalix recipe.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:rod-eldrathium"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:mageweave-none-normal-down"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:essenceashtier1-neutral"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:essenceashtier1-light"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation("dravolor:essenceashtier1-dark"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), new AssetLocation("dravolor:soulshard-normal"));

        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 32);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 32);
        // Slots 3 to 5 each need 32 ash, so 96 of the 99 items this recipe consumes are ash.
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 32);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), 1);

        OutputItemId = "dravolor:toolfocus-basic-manashielding";
        OutputBlockId = null;
        OutputAmount = 1;
    }
}
