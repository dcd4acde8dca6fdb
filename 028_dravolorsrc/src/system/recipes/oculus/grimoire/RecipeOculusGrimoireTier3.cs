/*
 * Builds tier-3 Oculus grimoire recipes for a spell key, with one class for each essence the
 * Oculus must supply: dark, light and neutral. Each constructor follows the tier-2 pattern,
 * looking the key up in DravoLor.FullSpellDictionary to choose the ash, charge and intensifier for
 * slots 1, 4 and 5. It then fills nine ingredient slots with larger amounts, reads the tier-3
 * essence cost from DravoLor.config, and names the output after the key. The three classes differ
 * only in RequiredEssenceType.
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
    /// Tier-3 grimoire recipe that requires dark essence from the Oculus, whatever the spell's own
    /// essence type is.
    /// </summary>
    public class RecipeOculusGrimoireTier3Dark : OculusRecipes
    { 
        /// <summary>
        /// typeIn is both the dictionary key used for the ingredient lookups and the suffix of the
        /// output item code.
        /// </summary>
        public RecipeOculusGrimoireTier3Dark(string typeIn) : base(typeIn)
        {
            // The slot-1 ash defaults to neutral. It is replaced only when the key is found and
            // its EssenceType equals the light or dark enum name; a missing key or an unmatched
            // essence type keeps neutral.
            string CheckOffense = "dravolor:essenceashtier1-neutral";
            if(DravoLor.FullSpellDictionary.ContainsKey(typeIn)){
                // Separate ifs, not else-ifs; the three compared strings differ, so no more than
                // one branch sets the value.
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
            // Slot-4 charge: feather for light, fat for dark, and charcoal for neutral or when
            // nothing matches.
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
            // Slot-5 intensifier: astralith for light, netherite for dark, xegonite otherwise. A
            // light spell therefore takes light ash, feather and astralith.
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
            // Tier 3, rather than the 2 used by the tier-2 grimoire classes.
            RunestoneTier = 3; 
            // Set by this class alone, so a light spell built through the dark class still takes
            // its light ingredients but asks the Oculus for dark essence.
            RequiredEssenceType = EOculusCorePowerStatus.onrequiresessencedark.ToString();
            // Tier-3 cost from the shared config, read at construction; all three tier-3 classes
            // use this same setting.
            RequiredEssenceAmount = DravoLor.config.OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER3;           
            // Same completion time of 300 as tier 2, despite the larger ingredient list.
            TotalTimeToCompleteRecipe = 300; 
            // Nine slots here against eight at tier 2. Slots 6 to 8 hold soul shard, artifact core
            // and chimerite in place of the tier-2 rift charge and etherium, and the rusty gear
            // moves from slot 8 to slot 9.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation(CheckOffense));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:grimoireblank-normal"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:rusticcompound"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation(CheckCharge)); 
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation(CheckIntensifier)); 
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), new AssetLocation("dravolor:soulshard-normal")); 
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), new AssetLocation("dravolor:artifactcore-normal"));            
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), new AssetLocation("dravolor:chimerite-normal")); 
            // Slot 9 is the last slot added; its amount of 12 is set under the same key below.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot9.ToString(), new AssetLocation("game:gear-rusty"));             
                        
            // Amounts are keyed by slot name, matching the items above. Compared with tier 2, ash
            // doubles from 32 to 64, compound rises from 6 to 8, charge from 6 to 9, and
            // intensifier from 2 to 4.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 64);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 1);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 8);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 9);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 4); 
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), 3); 
            // A single artifact core, like the single blank grimoire in slot 2.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), 1); 
            // The chimerite count matches the eight etherium used in slot 7 at tier 2.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), 8);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot9.ToString(), 12);    
            
            // The output code is the spell key after the grimoire prefix. The tier is not part of
            // the code, so the tier-2 and tier-3 recipes for one key name the same output item.
            OutputItemId = "dravolor:grimoire-"+typeIn;
            // Item output only; the block output stays null.
            OutputBlockId = null;            
            OutputAmount = 1;
        }
    }

    /// <summary>
    /// Tier-3 grimoire recipe that requires light essence from the Oculus; every other value
    /// matches the dark variant above.
    /// </summary>
    public class RecipeOculusGrimoireTier3Light : OculusRecipes
    { 
        public RecipeOculusGrimoireTier3Light(string typeIn) : base(typeIn)
        {
            // Same ash, charge and intensifier lookups as the dark variant, defaulting to the
            // neutral choices.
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
            RunestoneTier = 3; 
            // The only line that differs from RecipeOculusGrimoireTier3Dark.
            RequiredEssenceType = EOculusCorePowerStatus.onrequiresessencelight.ToString();
            RequiredEssenceAmount = DravoLor.config.OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER3;           
            TotalTimeToCompleteRecipe = 300; 
            // The slots and items match the dark variant: a fixed blank grimoire, rustic compound,
            // soul shard, artifact core, chimerite and rusty gear, plus the three
            // essence-dependent items.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation(CheckOffense));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:grimoireblank-normal"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:rusticcompound"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation(CheckCharge)); 
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation(CheckIntensifier)); 
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), new AssetLocation("dravolor:soulshard-normal")); 
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), new AssetLocation("dravolor:artifactcore-normal"));            
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), new AssetLocation("dravolor:chimerite-normal")); 
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot9.ToString(), new AssetLocation("game:gear-rusty"));             
                        
            // Example totals for a dark spell: 64 dark ash, 9 fat and 4 netherite, alongside the
            // fixed items.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 64);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 1);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 8);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 9);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 4); 
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), 3); 
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), 1); 
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), 8);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot9.ToString(), 12);     
            
            // Named after the key alone, as in the other grimoire classes.
            OutputItemId = "dravolor:grimoire-"+typeIn;
            OutputBlockId = null;            
            OutputAmount = 1;
        }
    }

    /// <summary>
    /// Tier-3 grimoire recipe that requires neutral essence from the Oculus; otherwise identical to
    /// the dark and light variants.
    /// </summary>
    public class RecipeOculusGrimoireTier3Neutral : OculusRecipes
    { 
        /// <summary>
        /// Same typeIn handling as the other constructors: it is both the lookup key and the output
        /// suffix.
        /// </summary>
        public RecipeOculusGrimoireTier3Neutral(string typeIn) : base(typeIn)
        {
            // For a neutral spell, or a key not in the dictionary, all three lookups keep their
            // neutral defaults: neutral ash, charcoal and xegonite.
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
            // Xegonite here, unless the spell is found as light or dark.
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
            RunestoneTier = 3; 
            // The only value that distinguishes this class from the other two tier-3 grimoire
            // classes.
            RequiredEssenceType = EOculusCorePowerStatus.onrequiresessenceneutral.ToString();
            RequiredEssenceAmount = DravoLor.config.OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER3;           
            TotalTimeToCompleteRecipe = 300; 
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), new AssetLocation(CheckOffense));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), new AssetLocation("dravolor:grimoireblank-normal"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), new AssetLocation("dravolor:rusticcompound"));
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), new AssetLocation(CheckCharge)); 
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), new AssetLocation(CheckIntensifier)); 
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), new AssetLocation("dravolor:soulshard-normal")); 
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), new AssetLocation("dravolor:artifactcore-normal"));    
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), new AssetLocation("dravolor:chimerite-normal")); 
            // Rusty gear in slot 9, taking 12 of them per craft.
            IngredientItems.Add(ESynthesisRecipeSlot.ingredientslot9.ToString(), new AssetLocation("game:gear-rusty"));             
                        
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot1.ToString(), 64);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot2.ToString(), 1);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot3.ToString(), 8);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot4.ToString(), 9);
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot5.ToString(), 4); 
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot6.ToString(), 3); 
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot7.ToString(), 1); 
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot8.ToString(), 8);   
            // Twelve rusty gears, against eight at tier 2.
            IngredientAmounts.Add(ESynthesisRecipeSlot.ingredientslot9.ToString(), 12);              
            // The output is one grimoire item; OutputBlockId below stays null.
            OutputItemId = "dravolor:grimoire-"+typeIn;
            OutputBlockId = null;            
            OutputAmount = 1;
        }
    }

}
