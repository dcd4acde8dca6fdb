/*
 * Builds the table of oculus grimoire recipes from the spell definitions, and records which spells
 * are enabled. OculusRecipeList empties OculusRecipes, then goes through every ESpellNames value
 * apart from a fixed set of excluded spells. For each one it looks up the spell in
 * FullSpellDictionary and picks a recipe class from the spell's tier and essence type. Each recipe
 * is stored through AddOculusRecipeToDictionary. FullSpellDictionary must already be filled when
 * OculusRecipeList runs, because spells it lacks get no recipe.
 */
using dravolor.src.system.interfaces;
using dravolor.src.system.recipes.oculus.grimoire;
using Vintagestory.API.Common;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using dravolor.src.system.recipes;
using Vintagestory.API.Config;


namespace dravolor.src
{
    public partial class DravoLor : ModSystem
    {
        /// <summary>
        /// Records a spell only when the dictionary exists, the name is new and the spell is not
        /// disabled. A true flag is ignored, and an existing entry is never overwritten. So calling
        /// this with ("x", false) and then ("x", true) leaves "x" mapped to false.
        /// </summary>
        public void AddDisabledSpellStatusToDictionary(string spellnameIn, bool spelldisabledIn)
        {
            if (DisabledSpellStatusDictionary != null)
            {
                if (!DisabledSpellStatusDictionary.ContainsKey(spellnameIn))
                {
                    if (spelldisabledIn == false)
                    {
                        DisabledSpellStatusDictionary.Add(spellnameIn, spelldisabledIn);
                    }
                }
            }
        }

        public void OculusRecipeList()
        {
            // clear the dictionary of recipes so we don't have double recipes registered
            // when the world is reloaded
            OculusRecipes.Clear(); 
            // Enum.GetValues returns boxed values, so each spell is handled through its ToString
            // name, which is also the key used in FullSpellDictionary and OculusRecipes.
            foreach (var spell in (System.Enum.GetValues(typeof(ESpellNames))))
            {
                // These spells never get a grimoire recipe here, even when FullSpellDictionary
                // defines them with a tier and essence type.
                if (!spell.ToString().Equals(ESpellNames.nospell.ToString()) &&
                !spell.ToString().Equals(ESpellNames.transmutation1.ToString()) &&
                !spell.ToString().Equals(ESpellNames.transmutation2.ToString()) &&
                !spell.ToString().Equals(ESpellNames.transmutation3.ToString()) &&
                !spell.ToString().Equals(ESpellNames.serenity1.ToString()) &&
                !spell.ToString().Equals(ESpellNames.serenity2.ToString()) &&
                !spell.ToString().Equals(ESpellNames.entropy1.ToString()) &&
                !spell.ToString().Equals(ESpellNames.lifetap.ToString()))
                {
                    // A spell that has no entry in FullSpellDictionary is skipped without any
                    // message.
                    if (FullSpellDictionary.ContainsKey(spell.ToString()))
                    {
                        // tier 1
                        if (FullSpellDictionary[spell.ToString()].Tier == 1)
                        {
                            // EssenceType is held as a string and compared with the enum member's
                            // name, so the case must match exactly. A tier outside 1 to 3, or an
                            // essence type other than neutral, light or dark, produces no recipe.
                            // For example, a tier 2 light spell falls through the tier 1 block and
                            // gets a RecipeOculusGrimoireTier2Light in the tier 2 block.
                            if (FullSpellDictionary[spell.ToString()].EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
                            {
                                AddOculusRecipeToDictionary
                                    (spell.ToString(), new RecipeOculusGrimoireTier1Neutral(spell.ToString()));
                            }
                            if (FullSpellDictionary[spell.ToString()].EssenceType.Equals(ESpellEssenceType.light.ToString()))
                            {
                                AddOculusRecipeToDictionary
                                    (spell.ToString(), new RecipeOculusGrimoireTier1Light(spell.ToString()));
                            }
                            if (FullSpellDictionary[spell.ToString()].EssenceType.Equals(ESpellEssenceType.dark.ToString()))
                            {
                                AddOculusRecipeToDictionary
                                    (spell.ToString(), new RecipeOculusGrimoireTier1Dark(spell.ToString()));
                            }
                        }
                        // tier 2
                        if (FullSpellDictionary[spell.ToString()].Tier == 2)
                        {
                            // Same three-way essence choice as tier 1, using the tier 2 recipe
                            // classes.
                            if (FullSpellDictionary[spell.ToString()].EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
                            {
                                AddOculusRecipeToDictionary
                                    (spell.ToString(), new RecipeOculusGrimoireTier2Neutral(spell.ToString()));
                            }
                            if (FullSpellDictionary[spell.ToString()].EssenceType.Equals(ESpellEssenceType.light.ToString()))
                            {
                                AddOculusRecipeToDictionary
                                    (spell.ToString(), new RecipeOculusGrimoireTier2Light(spell.ToString()));
                            }
                            if (FullSpellDictionary[spell.ToString()].EssenceType.Equals(ESpellEssenceType.dark.ToString()))
                            {
                                AddOculusRecipeToDictionary
                                    (spell.ToString(), new RecipeOculusGrimoireTier2Dark(spell.ToString()));
                            }
                        }
                        // tier 3
                        if (FullSpellDictionary[spell.ToString()].Tier == 3)
                        {
                            // Same three-way essence choice, using the tier 3 recipe classes. Tier
                            // 3 is the highest tier handled.
                            if (FullSpellDictionary[spell.ToString()].EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
                            {
                                AddOculusRecipeToDictionary
                                    (spell.ToString(), new RecipeOculusGrimoireTier3Neutral(spell.ToString()));
                            }
                            if (FullSpellDictionary[spell.ToString()].EssenceType.Equals(ESpellEssenceType.light.ToString()))
                            {
                                AddOculusRecipeToDictionary
                                    (spell.ToString(), new RecipeOculusGrimoireTier3Light(spell.ToString()));
                            }
                            if (FullSpellDictionary[spell.ToString()].EssenceType.Equals(ESpellEssenceType.dark.ToString()))
                            {
                                AddOculusRecipeToDictionary
                                    (spell.ToString(), new RecipeOculusGrimoireTier3Dark(spell.ToString()));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the first recipe stored under a name and silently drops later ones. Because
        /// OculusRecipeList clears the table first, each spell ends up with at most one recipe per
        /// rebuild. Nothing is stored if the dictionary is null.
        /// </summary>
        public void AddOculusRecipeToDictionary(string recipenameIn, OculusRecipes recipesIn)
        {
            if (OculusRecipes != null)
            {
                if (!OculusRecipes.ContainsKey(recipenameIn))
                {
                    OculusRecipes.Add(recipenameIn, recipesIn);
                }
            }
        }
    }
}
