/*
 * Sets up the tier-1 Oculus grimoire recipe powered by neutral core essence, which consumes a
 * blank grimoire and yields the grimoire for the spell named by typeIn. Two lookups in
 * DravoLor.FullSpellDictionary choose the essence ash for slot 1 and the ether item for slot 4
 * from the spell's essence type. Every other field is a fixed value: runestone tier 1, 300 time
 * units, the tier-1 config essence amount and six slot counts.
 */
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;

namespace dravolor.src.system.recipes.oculus.grimoire;

public class RecipeOculusGrimoireTier1Neutral : OculusRecipes
{
  public RecipeOculusGrimoireTier1Neutral(string typeIn) : base(typeIn)
  {
      // This neutral ash string remains when the spell is unknown or its type matches none of
      // light, neutral or dark.
      var essenceItem = $"{DravoLorConstants.MODID}:{EDravoLorItems.essenceash}{EDravoLorTiers.tier1}-{ESpellEssenceType.neutral}";
      if (DravoLor.FullSpellDictionary.ContainsKey(typeIn))
      {
          // The three ifs are independent rather than else-linked. Because the three names differ,
          // at most one of them can match, so at most one overrides the default.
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
      // This is the same mapping as the ash: feather for light, fat for dark, and charcoal
      // otherwise.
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
      // Neutral core essence is required here, in the amount from the shared tier-1 grimoire
      // setting.
      RequiredEssenceType = EOculusCorePowerStatus.onrequiresessenceneutral.ToString();
      RequiredEssenceAmount = DravoLor.config.OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER1;
      TotalTimeToCompleteRecipe = 300;
      // The slot 1 and slot 4 items come from the lookups above, and the other four are the same
      // for every spell.
      IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation(essenceItem)); 
      IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.grimoireblank}-{EDravoLorItemAnimateOption.normal}"));
      IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.rusticcompound}"));
      IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation($"{etherItem}"));
      IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation($"{DravoLorConstants.MODID}:{EDravoLorItems.arcanus}-{EDravoLorItemAnimateOption.normal}"));
      IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), new AssetLocation($"game:gear-rusty"));

      // Amounts for slots 1 to 6 are 16, 1, 4, 3, 8 and 4, with the single blank grimoire in slot
      // 2.
      IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 16);
      IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 1);
      IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 4);
      IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 3);
      IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 8);
      IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), 4);
      
      // For typeIn "x" the result is the mod id followed by grimoire-x, as one item and no block.
      OutputItemId = $"{DravoLorConstants.MODID}:{EDravoLorItems.grimoire}-{typeIn}";
      OutputBlockId = null;
      OutputAmount = 1;
  }
}
