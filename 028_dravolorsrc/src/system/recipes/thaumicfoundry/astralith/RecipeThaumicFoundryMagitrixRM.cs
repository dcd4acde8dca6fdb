/*
 * Defines one Thaumic Foundry recipe as a subclass whose constructor fills in inherited fields. It
 * passes a recipe key to the base constructor, then sets the runestone tier, charge cost and
 * completion time. It then fills eight ingredient slots and names a block as the output. Items and
 * amounts go into two separate collections that use the same slot-name strings as keys, so a
 * slot's item is paired with its count only through that shared key. Every value is a literal, set
 * once when the object is constructed.
 */
namespace dravolor.src.system.recipes.thaumicfoundry.astralith;

using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

public class RecipeThaumicFoundryMagitrixRM : ThaumicFoundryRecipes
{
    /// <summary>
    /// The key handed to the base constructor is the enum member's name, because Enum.ToString
    /// returns the member name as a string.
    /// </summary>
    public RecipeThaumicFoundryMagitrixRM() : base(EThaumicFoundryRecipes.magicstationmagitrixnormalnorth.ToString())
    {
        
        RunestoneTier = 1;
        ChargeCost = 20;
        TotalTimeToCompleteRecipe = 300;

        // Each slot key is an enum member name, so a key written here must match the key used for
        // the same slot in the amounts block below.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:astralith"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:rusticcompound"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:essenceashtier1-neutral"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation("dravolor:riftcharge"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation("dravolor:essenceashtier1-light"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), new AssetLocation("dravolor:etherium-normal"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), new AssetLocation("dravolor:wildcard-elementalcrystalslarge"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), new AssetLocation("dravolor:primordialfragment"));

        // Counts are per slot and add up to 8+2+4+2+3+4+1+4 = 28 items across the eight slots.
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 8);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 2);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 4);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 2);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 3);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), 4);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), 4);

        // The output is a block, so the item id stays null and only the block id is set.
        OutputItemId = null;
        OutputBlockId = "dravolor:magicstationmagitrix-normal-north";
        OutputAmount = 1;
    }
}
