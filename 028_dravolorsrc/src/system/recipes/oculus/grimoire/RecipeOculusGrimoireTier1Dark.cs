/*
 * Builds the Oculus recipe that turns a blank grimoire into the grimoire for one spell, with the
 * Oculus core supplying dark essence. The constructor looks up the spell named by typeIn in
 * DravoLor.FullSpellDictionary twice. The first lookup picks which tier-1 essence ash fills slot
 * 1, and the second picks the ether item for slot 4. The tier, power, time, the other slot
 * ingredients and all counts are fixed, and the output id is built from typeIn.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.oculus.grimoire;

public class RecipeOculusGrimoireTier1Dark : OculusRecipes
{
    public RecipeOculusGrimoireTier1Dark(string typeIn) : base(typeIn)
    {
        // This is the default when typeIn is not in the spell dictionary or its EssenceType
        // matches none of the three names. A spell whose EssenceType is "dark" gets the mod id
        // followed by essenceashtier1-dark, since the ash and tier names are joined with no
        // separator.
        var essenceItem = $"{DravoLorConstants.MODID}:{EDravoLorItems.essenceash}{EDravoLorTiers.tier1}-{ESpellEssenceType.neutral}";
        if (DravoLor.FullSpellDictionary.ContainsKey(typeIn))
        {
            // The ash follows the spell's own essence type, not this recipe's dark power
            // requirement, so a light spell built through this recipe still asks for light ash.
            if(DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.light.ToString()))
            {
                essenceItem = $"{DravoLorConstants.MODID}:{EDravoLorItems.essenceash}{EDravoLorTiers.tier1}-{ESpellEssenceType.light}";
            }
            if (DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
            {
                essenceItem = $"{DravoLorConstants.MODID}:{EDravoLorItems.essenceash}{EDravoLorTiers.tier1}-{ESpellEssenceType.neutral}";
            }
            if (DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.dark.ToString()))
            {
                essenceItem = $"{DravoLorConstants.MODID}:{EDravoLorItems.essenceash}{EDravoLorTiers.tier1}-{ESpellEssenceType.dark}";
            }
        }
        // Slot 4 uses the same three-way match as the ash. Light gives game:feather, dark gives
        // game:fat, and a neutral or unlisted spell keeps game:charcoal.
        var etherItem = "game:charcoal";
        if (DravoLor.FullSpellDictionary.ContainsKey(typeIn))
        {
            if(DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.light.ToString()))
            {
                etherItem = "game:feather";
            }
            if (DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
            {
                etherItem = "game:charcoal";
            }
            if (DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.dark.ToString()))
            {
                etherItem = "game:fat";
            }
        }
        RunestoneTier = 1;
        // The core must supply dark essence whatever ingredients were chosen above, in the amount
        // set by the shared tier-1 grimoire config value.
        RequiredEssenceType = EOculusCorePowerStatus.onrequiresessencedark.ToString();
        RequiredEssenceAmount = DravoLor.config.OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER1;
        TotalTimeToCompleteRecipe = 300;
        // Slot keys are the slot enum names, and each item added here pairs with the count added
        // under the same key below.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation(essenceItem));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.grimoireblank}-{EDravoLorItemAnimateOption.normal}"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.rusticcompound}"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation($"{etherItem}"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.arcanus}-{EDravoLorItemAnimateOption.normal}"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), new AssetLocation($"game:gear-rusty"));

        // Per slot this asks for 16 ash, 1 blank grimoire, 4 rustic compound, 3 ether items, 8
        // arcanus and 4 rusty gears.
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 16);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 4);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 3);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 8);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), 4);
        
        // typeIn becomes the suffix even when it was not found in the spell dictionary, so typeIn
        // "x" yields the mod id followed by grimoire-x. OutputBlockId stays null because the
        // result is an item.
        OutputItemId = $"{DravoLorConstants.MODID}:{EDravoLorItems.grimoire}-{typeIn}";
        OutputBlockId = null;
        OutputAmount = 1;
    }
}
