/*
 * Builds tier-2 Oculus grimoire recipes for a given spell key, with one class for each essence the
 * Oculus must supply: light or neutral. Each constructor looks the spell up in
 * DravoLor.FullSpellDictionary to pick three essence-flavored ingredients. It then fills eight
 * ingredient slots and their amounts, reads the essence cost from DravoLor.config, and names the
 * output grimoire after the spell key. The two classes differ only in RequiredEssenceType;
 * ingredients, amounts, the completion time of 300 and the output are the same.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using dravolor.src.system.interfaces;
using dravolor.src.system.enums.spells;
using dravolor.src.system.enums;

namespace dravolor.src.system.recipes.oculus.grimoire
{
    /// <summary>
    /// Tier-2 grimoire recipe that requires light essence from the Oculus, whatever the spell's own
    /// essence type is.
    /// </summary>
    public class RecipeOculusGrimoireTier2Light : OculusRecipes
    { 
        /// <summary>
        /// typeIn is the spell key. It is looked up in DravoLor.FullSpellDictionary and also
        /// forms the output item code.
        /// </summary>
        public RecipeOculusGrimoireTier2Light(string typeIn) : base(typeIn)
        {
            // The slot-1 ingredient is essence ash of the spell's essence type. It starts as
            // neutral ash, so a key missing from the dictionary, or a spell whose EssenceType is
            // none of light, neutral or dark, keeps the neutral choice.
            string CheckOffense = "dravolor:essenceashtier1-neutral";
            // The three checks are separate ifs, not else-ifs. They compare against three
            // different strings, so at most one can match, and their order does not change the
            // result.
            if(DravoLor.FullSpellDictionary.ContainsKey(typeIn)){
                if(DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.light.ToString())){
                    CheckOffense = "dravolor:essenceashtier1-light";
                } 
                if(DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.neutral.ToString())){
                    CheckOffense = "dravolor:essenceashtier1-neutral";
                } 
                if(DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.dark.ToString())){
                    CheckOffense = "dravolor:essenceashtier1-dark";
                }
            };
            // The slot-4 charge uses the same lookup: light gives feather, dark gives fat, and
            // neutral or no match gives charcoal.
            string CheckCharge = "game:charcoal";
            if(DravoLor.FullSpellDictionary.ContainsKey(typeIn)){
                if(DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.light.ToString())){
                    CheckCharge = "game:feather";
                } 
                if(DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.neutral.ToString())){
                    CheckCharge = "game:charcoal";
                } 
                if(DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.dark.ToString())){
                    CheckCharge = "game:fat";
                }
            };
            // The slot-5 intensifier uses the same lookup: light gives astralith, dark gives
            // netherite, and neutral or no match gives xegonite. For example, a dark spell ends up
            // with dark ash, fat and netherite in slots 1, 4 and 5.
            string CheckIntensifier = "dravolor:xegonite";
            if(DravoLor.FullSpellDictionary.ContainsKey(typeIn)){
                if(DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.light.ToString())){
                    CheckIntensifier = "dravolor:astralith";
                } 
                if(DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.neutral.ToString())){
                    CheckIntensifier = "dravolor:xegonite";
                } 
                if(DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.dark.ToString())){
                    CheckIntensifier = "dravolor:netherite";
                }
            }; 
            RunestoneTier = 2; 
            // The essence demanded from the Oculus comes from this class, not from the spell. A
            // dark spell built through this class still asks for light essence, while its slot-1,
            // slot-4 and slot-5 ingredients are the dark ones.
            RequiredEssenceType = EOculusCorePowerStatus.onrequiresessencelight.ToString();
            // Read from the shared config each time a recipe is constructed, so tier-2 grimoires
            // of both classes use one configured cost.
            RequiredEssenceAmount = DravoLor.config.OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER2;           
            TotalTimeToCompleteRecipe = 300; 
            // IngredientItems and IngredientAmounts are both keyed by the slot enum name, so each
            // item here pairs with the amount added under the same key below. Slots 2, 3 and 6 to
            // 8 are fixed for every spell.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation(CheckOffense));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:grimoireblank-normal"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:rusticcompound"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation(CheckCharge)); 
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation(CheckIntensifier)); 
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), new AssetLocation("dravolor:riftcharge")); 
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), new AssetLocation("dravolor:etherium-normal")); 
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), new AssetLocation("game:gear-rusty"));             
                        
            // Per-slot counts, matched by key: for instance, slot 1 needs 32 of the chosen ash and
            // slot 5 needs 2 of the chosen intensifier.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 32);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 1);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 6);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 6);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 2); 
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), 3); 
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), 8); 
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), 8);   
            
            // An unknown typeIn still gives an output code such as "dravolor:grimoire-foo",
            // with neutral-default ingredients.
            OutputItemId = "dravolor:grimoire-"+typeIn;
            // The result is an item only; no block output is set.
            OutputBlockId = null;            
            OutputAmount = 1;
        }
    }


    /// <summary>
    /// Tier-2 grimoire recipe that requires neutral essence from the Oculus. Apart from that one
    /// field, it builds the same ingredients, amounts and output as the light variant above.
    /// </summary>
    public class RecipeOculusGrimoireTier2Neutral : OculusRecipes
    { 
        public RecipeOculusGrimoireTier2Neutral(string typeIn) : base(typeIn)
        {
            // Same essence-type lookups as the light variant: the neutral defaults are replaced by
            // the light or dark choices when the spell is found with that essence type.
            string CheckOffense = "dravolor:essenceashtier1-neutral";
            if(DravoLor.FullSpellDictionary.ContainsKey(typeIn)){
                if(DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.light.ToString())){
                    CheckOffense = "dravolor:essenceashtier1-light";
                } 
                if(DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.neutral.ToString())){
                    CheckOffense = "dravolor:essenceashtier1-neutral";
                } 
                if(DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.dark.ToString())){
                    CheckOffense = "dravolor:essenceashtier1-dark";
                }
            };
            string CheckCharge = "game:charcoal";
            if(DravoLor.FullSpellDictionary.ContainsKey(typeIn)){
                if(DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.light.ToString())){
                    CheckCharge = "game:feather";
                } 
                if(DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.neutral.ToString())){
                    CheckCharge = "game:charcoal";
                } 
                if(DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.dark.ToString())){
                    CheckCharge = "game:fat";
                }
            };
            string CheckIntensifier = "dravolor:xegonite";
            if(DravoLor.FullSpellDictionary.ContainsKey(typeIn)){
                if(DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.light.ToString())){
                    CheckIntensifier = "dravolor:astralith";
                } 
                if(DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.neutral.ToString())){
                    CheckIntensifier = "dravolor:xegonite";
                } 
                if(DravoLor.FullSpellDictionary[typeIn].EssenceType.Equals(ESpellEssenceType.dark.ToString())){
                    CheckIntensifier = "dravolor:netherite";
                }
            };  
            RunestoneTier = 2; 
            // The only value that differs from RecipeOculusGrimoireTier2Light.
            RequiredEssenceType = EOculusCorePowerStatus.onrequiresessenceneutral.ToString();
            RequiredEssenceAmount = DravoLor.config.OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER2;           
            TotalTimeToCompleteRecipe = 300; 
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation(CheckOffense));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:grimoireblank-normal"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:rusticcompound"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation(CheckCharge)); 
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation(CheckIntensifier)); 
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), new AssetLocation("dravolor:riftcharge")); 
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), new AssetLocation("dravolor:etherium-normal")); 
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), new AssetLocation("game:gear-rusty"));             
                        
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 32);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 1);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 6);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 6);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 2); 
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), 3); 
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), 8); 
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), 8);          
            // The output code is the spell key appended to the grimoire prefix, so key "x" yields
            // "dravolor:grimoire-x".
            OutputItemId = "dravolor:grimoire-"+typeIn;
            OutputBlockId = null;            
            OutputAmount = 1;
        }
    }

}
