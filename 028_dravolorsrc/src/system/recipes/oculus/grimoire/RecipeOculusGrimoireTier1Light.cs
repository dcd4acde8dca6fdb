/*
 * Defines the tier-1 Oculus grimoire recipe that runs on light essence from the core and turns a
 * blank grimoire into the grimoire named by typeIn. The spell's dictionary entry, if present,
 * decides two ingredients: the essence ash colour in slot 1 and the ether item in slot 4. The rest
 * of the ingredients, their counts, the tier, the time and the essence amount are constants shared
 * with the other tier-1 grimoire recipes.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.oculus.grimoire;

public class RecipeOculusGrimoireTier1Light : OculusRecipes
{
  public RecipeOculusGrimoireTier1Light(string typeIn) : base(typeIn)
  {
      // Neutral ash is the fallback for a typeIn missing from FullSpellDictionary. The neutral
      // branch below produces this same string, so unknown and neutral spells end up with
      // identical ash.
      var essenceItem = $"{DravoLorConstants.MODID}:{EDravoLorItems.essenceash}{EDravoLorTiers.tier1}-{ESpellEssenceType.neutral}";
      if (DravoLor.FullSpellDictionary.ContainsKey(typeIn))
      {
          // Each check matches the spell's EssenceType against an enum member's name as text. A
          // light spell therefore gets the mod id followed by essenceashtier1-light.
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
      // Light maps to game:feather and dark to game:fat. Charcoal is kept for neutral or unmatched
      // spells.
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
      // Only the power requirement separates this recipe from its dark and neutral counterparts,
      // while the ingredients still depend on the spell's type.
      RequiredEssenceType = EOculusCorePowerStatus.onrequiresessencelight.ToString();
      RequiredEssenceAmount = DravoLor.config.OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER1;
      TotalTimeToCompleteRecipe = 300;
      // Six slots are filled, and each key gets exactly one item here and one count below.
      IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation(essenceItem)); 
      IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.grimoireblank}-{EDravoLorItemAnimateOption.normal}"));
      IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.rusticcompound}"));
      IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation($"{etherItem}"));
      IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.arcanus}-{EDravoLorItemAnimateOption.normal}"));
      IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), new AssetLocation($"game:gear-rusty"));

      // Slot 1 takes 16 ash and slot 2 a single blank grimoire. Slots 3 to 6 take 4 rustic
      // compound, 3 ether items, 8 arcanus and 4 rusty gears.
      IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 16);
      IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 1);
      IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 4);
      IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 3);
      IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 8);
      IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), 4);
      
      // The output suffix is typeIn unchanged; for example, typeIn "x" yields the mod id followed
      // by grimoire-x, and no block is produced.
      OutputItemId = $"{DravoLorConstants.MODID}:{EDravoLorItems.grimoire}-{typeIn}";
      OutputBlockId = null;
      OutputAmount = 1;
  }
}
