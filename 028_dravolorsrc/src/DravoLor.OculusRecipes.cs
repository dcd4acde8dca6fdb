/*
 * Keeps track of which spells are enabled and builds the grimoire crafting recipes.
 * OculusRecipeList empties the shared static OculusRecipes dictionary and walks every ESpellNames
 * value. It looks each one up in FullSpellDictionary and picks a recipe object by the spell's tier
 * and essence type. AddOculusRecipeToDictionary then stores that recipe under the spell name.
 * AddDisabledSpellStatusToDictionary writes only to the static DisabledSpellStatusDictionary and
 * plays no part in recipe building. FullSpellDictionary must be filled before OculusRecipeList
 * runs, or no recipes are made.
 */
using System;
using Vintagestory.API.Common;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using dravolor.src.system.abstracts;
using dravolor.src.system.recipes.oculus.grimoire;

namespace dravolor.src
{
    // This class is the main class of the mod.
    public partial class DravoLor : ModSystem
    {
        /// <summary>
        /// Adds an entry only when the dictionary exists, the spell name is not yet a key and the
        /// flag is false. A call with true, or with a name already present, changes nothing, so
        /// every entry this method writes holds false and the first accepted call for a name
        /// decides it.
        /// </summary>
        public void AddDisabledSpellStatusToDictionary(string spellnameIn, bool spelldisabledIn)
        {
            if (DravoLor.DisabledSpellStatusDictionary != null)
            {
                if (!DravoLor.DisabledSpellStatusDictionary.ContainsKey(spellnameIn))
                {
                    if (spelldisabledIn == false)
                    {
                        DravoLor.DisabledSpellStatusDictionary.Add(spellnameIn, spelldisabledIn);
                    }
                }
            }
        }

        public void OculusRecipeList()
        {
            // Clearing first matters because AddOculusRecipeToDictionary keeps the first recipe
            // stored for a key. Without it, a rebuild would leave recipes from an earlier run in
            // place, including ones for spells no longer listed.
            DravoLor.OculusRecipes.Clear();
            foreach (var item in Enum.GetValues(typeof(ESpellNames)))
            {
                // These enum names never get a grimoire recipe, even when they have an entry in
                // FullSpellDictionary.
                if (
                item.ToString().Equals(nameof(ESpellNames.nospell)) == false &&
                item.ToString().Equals(nameof(ESpellNames.transmutation1)) == false &&
                item.ToString().Equals(nameof(ESpellNames.transmutation2)) == false &&
                item.ToString().Equals(nameof(ESpellNames.transmutation3)) == false &&
                item.ToString().Equals(nameof(ESpellNames.serenity1)) == false &&
                item.ToString().Equals(nameof(ESpellNames.serenity2)) == false &&
                item.ToString().Equals(nameof(ESpellNames.entropy1)) == false &&
                item.ToString().Equals(nameof(ESpellNames.lifetap)) == false
                )
                {
                    // Spells with no entry in FullSpellDictionary are skipped. Lookups use the
                    // enum member's name, so the dictionary keys must match those names exactly.
                    if (FullSpellDictionary.ContainsKey(item.ToString()))
                    {
                        // Tier picks the recipe class and the essence type picks its variant,
                        // which must equal the name of the matching ESpellEssenceType member. For
                        // example, a spell with Tier 2 and EssenceType "light" gets a
                        // RecipeOculusGrimoireTier2Light keyed by its own name. A tier other than
                        // 1, 2 or 3, or any other essence value, gets no recipe.
                        if (FullSpellDictionary[item.ToString()].Tier == 1)
                        {
                            if (FullSpellDictionary[item.ToString()].EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
                            {
                                this.AddOculusRecipeToDictionary(item.ToString(), new RecipeOculusGrimoireTier1Neutral(item.ToString()));
                            }
                            if (FullSpellDictionary[item.ToString()].EssenceType.Equals(ESpellEssenceType.light.ToString()))
                            {
                                this.AddOculusRecipeToDictionary(item.ToString(), new RecipeOculusGrimoireTier1Light(item.ToString()));
                            }
                            if (FullSpellDictionary[item.ToString()].EssenceType.Equals(ESpellEssenceType.dark.ToString()))
                            {
                                this.AddOculusRecipeToDictionary(item.ToString(), new RecipeOculusGrimoireTier1Dark(item.ToString()));
                            }
                        }

                        if (FullSpellDictionary[item.ToString()].Tier == 2)
                        {
                            if (FullSpellDictionary[item.ToString()].EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
                            {
                                this.AddOculusRecipeToDictionary(item.ToString(), new RecipeOculusGrimoireTier2Neutral(item.ToString()));
                            }
                            if (FullSpellDictionary[item.ToString()].EssenceType.Equals(ESpellEssenceType.light.ToString()))
                            {
                                this.AddOculusRecipeToDictionary(item.ToString(), new RecipeOculusGrimoireTier2Light(item.ToString()));
                            }
                            if (FullSpellDictionary[item.ToString()].EssenceType.Equals(ESpellEssenceType.dark.ToString()))
                            {
                                this.AddOculusRecipeToDictionary(item.ToString(), new RecipeOculusGrimoireTier2Dark(item.ToString()));
                            }
                        }

                        if (FullSpellDictionary[item.ToString()].Tier == 3)
                        {
                            if (FullSpellDictionary[item.ToString()].EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
                            {
                                this.AddOculusRecipeToDictionary(item.ToString(), new RecipeOculusGrimoireTier3Neutral(item.ToString()));
                            }
                            if (FullSpellDictionary[item.ToString()].EssenceType.Equals(ESpellEssenceType.light.ToString()))
                            {
                                this.AddOculusRecipeToDictionary(item.ToString(), new RecipeOculusGrimoireTier3Light(item.ToString()));
                            }
                            if (FullSpellDictionary[item.ToString()].EssenceType.Equals(ESpellEssenceType.dark.ToString()))
                            {
                                this.AddOculusRecipeToDictionary(item.ToString(), new RecipeOculusGrimoireTier3Dark(item.ToString()));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the recipe under the given name only if the dictionary exists and the name is not
        /// already a key; otherwise the call does nothing and the earlier recipe stays.
        /// </summary>
        public void AddOculusRecipeToDictionary(string recipenameIn, OculusRecipes recipesIn)
        {
            if (DravoLor.OculusRecipes != null)
            {
                if (!DravoLor.OculusRecipes.ContainsKey(recipenameIn))
                {
                    DravoLor.OculusRecipes.Add(recipenameIn, recipesIn);
                }
            }
        }
    }
}
