/*
 * Defines the tier-2 chalix recipe in its constructor: three ingredient slots with matching
 * amounts, charge cost 45, time 300 and one output. Slot 1 consumes the tier-1 chalix, and the
 * recipe yields the tier-2 one.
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

public class RecipeThaumicFoundryEnchantedChalixTier2RM : ThaumicFoundryRecipes
{
    public RecipeThaumicFoundryEnchantedChalixTier2RM() : base(EThaumicFoundryRecipes.enchantedchalixtier2.ToString())
    {
        RunestoneTier = 1;
        ChargeCost = 45;
        TotalTimeToCompleteRecipe = 300;

        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:enchantedchalix-tier1"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("game:metalnailsandstrips-eldrathium"));
        // The chimerite in slot 3 comes from the chimerite recipe, and 4 are needed.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:chimerite-normal"));

        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 4);

        // Unlike the other recipes here, this output is a block: OutputItemId is null and
        // OutputBlockId carries the id.
        OutputItemId = null;
        OutputBlockId = "dravolor:enchantedchalix-tier2";
        OutputAmount = 1;
    }
}
