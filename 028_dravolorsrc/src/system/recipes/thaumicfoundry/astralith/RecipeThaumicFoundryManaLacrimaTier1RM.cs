/*
 * Defines the Thaumic Foundry recipe that creates the tier-1 mana lacrima tool under the
 * toolmanalacrimatier1 recipe name. The constructor takes no arguments, so every instance gets the
 * same values: charge cost 10, runestone tier 1 and 300 time units.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.astralith;

public class RecipeThaumicFoundryManaLacrimaTier1RM : ThaumicFoundryRecipes
{
    public RecipeThaumicFoundryManaLacrimaTier1RM() : base(EThaumicFoundryRecipes.toolmanalacrimatier1.ToString())
    {
        RunestoneTier = 1;
        ChargeCost = 10;
        TotalTimeToCompleteRecipe = 300;

        // The four slots take small water and earth crystals, a tier-1 runic scroll and
        // crystallized memories.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.elementalcrystals}-{EDravoLorBlocksElementalCrystal.water}-small-{EDravoLorItemAnimateOption.up}"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.elementalcrystals}-{EDravoLorBlocksElementalCrystal.earth}-small-{EDravoLorItemAnimateOption.up}"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.runicscroll}-{EDravoLorBlocksRunestones.tier1}"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.crystallizedmemories}"));

        // The counts are 4 water crystals, 4 earth crystals, 1 scroll and 2 crystallized memories,
        // for 11 items in all.
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 4);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 4);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 2);
       
        // The output is one tier-1 mana lacrima item, and no block.
        OutputItemId = $"{DravoLorConstants.MODID}:{EDravoLorItems.toolmanalacrima}-{EDravoLorBlocksTools.tier1}";
        OutputBlockId = null;
        OutputAmount = 1;
    }
}
