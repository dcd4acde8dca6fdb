/*
 * Defines a two-ingredient Thaumic Foundry recipe that produces an item. Its tier, cost, time,
 * ingredients and amounts are identical to those of the staff-color recipe in this folder. Only
 * the recipe key and the output id differ.
 */
namespace dravolor.src.system.recipes.thaumicfoundry.astralith;

using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

public class RecipeThaumicFoundryTransmogstoneMagearmorColorRM : ThaumicFoundryRecipes
{
    public RecipeThaumicFoundryTransmogstoneMagearmorColorRM() : base(EThaumicFoundryRecipes.tooltransmogstonemagearmorcolor.ToString())
    {
        
        RunestoneTier = 1;
        ChargeCost = 12;
        TotalTimeToCompleteRecipe = 300;

        // Both slot keys must also appear in the amounts block below, because that shared key is
        // what pairs each item with its count.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation("dravolor:artifactcore-normal"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:wildcard-elementalcrystalslarge"));

        // Counts add up to 1+2 = 3 items.
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 2);

        // The output is an item, so the block id stays null.
        OutputItemId = "dravolor:tooltransmogstone-magearmorcolor";
        OutputBlockId = null;
        OutputAmount = 1;
    }
}
