/*
 * Defines the archmage hat recipe in its constructor: eight ingredient slots with matching
 * amounts, charge cost 70, time 300 and one item output. It shares all eight slot items with the
 * trousers recipe, but asks for fewer of most of them. It uses 6 mageweave instead of 8, 32 of
 * each ash instead of 48, and 2 large crystals instead of 3.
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

public class RecipeThaumicFoundryArchmageHatRM : ThaumicFoundryRecipes
{
    public RecipeThaumicFoundryArchmageHatRM() : base(EThaumicFoundryRecipes.armorheadbasicplaintier3.ToString())
    {
        RunestoneTier = 1;
        // This is the lowest charge cost of the three archmage armor pieces: 70, against 75 for
        // the trousers and 80 for the robe.
        ChargeCost = 70;
        TotalTimeToCompleteRecipe = 300;

        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:mageweave-none-normal-down"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:essenceashtier1-neutral"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:essenceashtier1-light"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:essenceashtier1-dark"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation("dravolor:soulshard-normal"));
        // Slot 6 takes the tier-2 scroll. The robe instead takes runicscroll-tier3, which the
        // runic scroll recipe at the end of this document produces.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), new AssetLocation("dravolor:runicscroll-tier2"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), new AssetLocation("dravolor:artifactcore-normal"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), new AssetLocation("dravolor:wildcard-elementalcrystalslarge"));

        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 6);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 32);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 32);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 32);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), 2);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), 1);
        // The amounts total 6 + 32 × 3 + 1 + 2 + 1 + 2 = 108 items per hat.
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), 2);

        OutputItemId = "dravolor:armorhead-basic-plain-tier3";
        OutputBlockId = null;
        OutputAmount = 1;
    }
}
