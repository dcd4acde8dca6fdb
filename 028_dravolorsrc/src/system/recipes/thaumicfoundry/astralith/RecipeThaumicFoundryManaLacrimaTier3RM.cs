/*
 * Defines the Thaumic Foundry recipe, under the toolmanalacrimatier3 name, that upgrades a tier-2
 * mana lacrima into the tier-3 tool. It takes the tool plus large crystals of eight elements, a
 * tier-3 runic scroll and crystallized memories. The constructor takes no arguments, so every
 * instance has the same eleven slots and counts, charge cost 100 and 300 time units.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.thaumicfoundry.astralith;

public class RecipeThaumicFoundryManaLacrimaTier3RM : ThaumicFoundryRecipes
{
    public RecipeThaumicFoundryManaLacrimaTier3RM() : base(EThaumicFoundryRecipes.toolmanalacrimatier3.ToString())
    {
        // The runestone tier is 1, the same as the tier-1 recipe, while the charge cost is ten
        // times that recipe's 10.
        RunestoneTier = 1;
        ChargeCost = 100;
        TotalTimeToCompleteRecipe = 300;

        // Slot 1 consumes an existing tier-2 tool, so this recipe upgrades a tool instead of
        // building one from raw materials.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.toolmanalacrima}-{EDravoLorBlocksTools.tier2}"));
        // Slots 2 to 9 each take a different large crystal element: fire, water, wind, earth,
        // lightning, frost, nature and arcane.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.elementalcrystals}-{EDravoLorBlocksElementalCrystal.fire}-large-{EDravoLorItemAnimateOption.up}"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.elementalcrystals}-{EDravoLorBlocksElementalCrystal.water}-large-{EDravoLorItemAnimateOption.up}"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.elementalcrystals}-{EDravoLorBlocksElementalCrystal.wind}-large-{EDravoLorItemAnimateOption.up}"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.elementalcrystals}-{EDravoLorBlocksElementalCrystal.earth}-large-{EDravoLorItemAnimateOption.up}"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.elementalcrystals}-{EDravoLorBlocksElementalCrystal.lightning}-large-{EDravoLorItemAnimateOption.up}"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.elementalcrystals}-{EDravoLorBlocksElementalCrystal.frost}-large-{EDravoLorItemAnimateOption.up}"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.elementalcrystals}-{EDravoLorBlocksElementalCrystal.nature}-large-{EDravoLorItemAnimateOption.up}"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot9.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.elementalcrystals}-{EDravoLorBlocksElementalCrystal.arcane}-large-{EDravoLorItemAnimateOption.up}"));
        // The runic scroll here is tier 3, while the tier-1 recipe uses a tier-1 scroll.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot10.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.runicscroll}-{EDravoLorBlocksRunestones.tier3}"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot11.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.crystallizedmemories}"));

        // Counts are 1 for the tool, 4 for each of the eight crystal slots, which makes 32
        // crystals, then 1 scroll and 8 crystallized memories.
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 4);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 4);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 4);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 4);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), 4);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), 4);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), 4);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot9.ToString(), 4);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot10.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot11.ToString(), 8);

        // The tier-2 tool in slot 1 is replaced by one tier-3 mana lacrima item, and no block is
        // produced.
        OutputItemId = $"{DravoLorConstants.MODID}:{EDravoLorItems.toolmanalacrima}-{EDravoLorBlocksTools.tier3}";
        OutputBlockId = null;
        OutputAmount = 1;
    }
}
