/*
 * Builds the tier-2 Oculus grimoire recipe drawing dark essence from the core, converting a blank
 * grimoire into the grimoire for typeIn. Three separate lookups of the spell's essence type in
 * DravoLor.FullSpellDictionary pick the ash for slot 1, the ether item for slot 4 and a metal item
 * for slot 5. Each lookup falls back to its neutral choice when the spell is absent or its type
 * matches none of the names. The remaining five slots, the counts, the tier-2 config amount and
 * the 300 time units are fixed.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.oculus.grimoire;

public class RecipeOculusGrimoireTier2Dark : OculusRecipes
{
    public RecipeOculusGrimoireTier2Dark(string typeIn) : base(typeIn)
    {
        // Slot 1 still takes tier-1 ash, as in the tier-1 grimoire recipes, but the count below
        // doubles to 32.
        var essenceItem = $"{DravoLorConstants.MODID}:{EDravoLorItems.essenceash}{EDravoLorTiers.tier1}-{ESpellEssenceType.neutral}";
        if (DravoLor.FullSpellDictionary.ContainsKey(typeIn))
        {
            // A light spell turns this into the mod id followed by essenceashtier1-light, even
            // though this recipe's core power is dark.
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
        // Feather for light, fat for dark, and charcoal for neutral or an unlisted spell.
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
        // The metal for slot 5 follows the same rule. Light gives astralith, dark gives netherite,
        // and neutral or missing spells keep xegonite, all under the mod id.
        var metalPowerItem = $"{DravoLorConstants.MODID}:xegonite";
        if (DravoLor.FullSpellDictionary.ContainsKey(typeIn))
        {
            if(DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.light.ToString()))
            {
                metalPowerItem = $"{DravoLorConstants.MODID}:astralith";
            }
            if (DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
            {
                metalPowerItem = $"{DravoLorConstants.MODID}:xegonite";
            }
            if (DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.dark.ToString()))
            {
                metalPowerItem = $"{DravoLorConstants.MODID}:netherite";
            }
        }
        // Tier 2 raises the runestone tier and switches the essence amount to the tier-2 grimoire
        // config value, while the dark requirement stays the same regardless of the ingredients
        // picked above.
        RunestoneTier = 2;
        RequiredEssenceType = EOculusCorePowerStatus.onrequiresessencedark.ToString();
        RequiredEssenceAmount = DravoLor.config.OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER2;
        TotalTimeToCompleteRecipe = 300;
        // Eight slots are filled here, versus six in the tier-1 recipes. Riftcharge and etherium
        // take the place of arcanus, and the metal item is added.
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation(essenceItem));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.grimoireblank}-{EDravoLorItemAnimateOption.normal}"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.rusticcompound}"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation($"{etherItem}"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation($"{metalPowerItem}"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.riftcharge}"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.etherium}-{EDravoLorItemAnimateOption.normal}"));
        IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), new AssetLocation($"game:gear-rusty"));

        // The slot 1 to 8 counts are 32 ash, 1 blank grimoire, 6 rustic compound, 6 ether items, 2
        // metal, 3 riftcharge, 8 etherium and 8 rusty gears.
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 32);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 1);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 6);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 6);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 2);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), 3);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), 8);
        IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), 8);
        
        // The id format is the same as tier 1, so typeIn "x" gives the mod id followed by
        // grimoire-x whether or not the spell was found.
        OutputItemId = $"{DravoLorConstants.MODID}:{EDravoLorItems.grimoire}-{typeIn}";
        OutputBlockId = null;
        OutputAmount = 1;
    }
}
