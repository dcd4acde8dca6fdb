/*
 * Spells are registered by name into FullSpellDictionary, where the first registration of a name
 * wins. CreateSubSpellLists then empties the nine tier and essence sub-dictionaries and refills
 * them from that master registry, passing each spell through AddSubSpellToDictionary. Spells added
 * after a rebuild appear in the sub-lists only once CreateSubSpellLists runs again.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace dravolor.src
{
    public partial class DravoLor : ModSystem
    {
        /// <summary>
        /// Does nothing when FullSpellDictionary is null. When the name is already present, the new
        /// spell is dropped without notice and the earlier one stays.
        /// </summary>
        public void AddSpellToDictionary(string spellnameIn, SpellBase spellbaseIn)
        {
            if (FullSpellDictionary != null)
            {
                if (!FullSpellDictionary.ContainsKey(spellnameIn))
                {
                    FullSpellDictionary.Add(spellnameIn, spellbaseIn);
                }
            }
        }

        /// <summary>
        /// Clearing all nine lists first means a repeated call rebuilds them from scratch rather
        /// than stacking onto earlier results. A spell whose tier is not 1, 2 or 3, or whose
        /// essence string matches none of the three enum names, lands in no sub-list.
        /// </summary>
        public void CreateSubSpellLists()
        {
            SubSpellDictionaryTier1Light.Clear();
            SubSpellDictionaryTier1Neutral.Clear();
            SubSpellDictionaryTier1Dark.Clear();
            SubSpellDictionaryTier2Light.Clear();
            SubSpellDictionaryTier2Neutral.Clear();
            SubSpellDictionaryTier2Dark.Clear();
            SubSpellDictionaryTier3Light.Clear();
            SubSpellDictionaryTier3Neutral.Clear();
            SubSpellDictionaryTier3Dark.Clear();

            foreach (KeyValuePair<string, SpellBase> currentspell in FullSpellDictionary)
            {
                // For example, a spell with Tier 2 and EssenceType "dark" skips this block. In the
                // tier-2 block it matches only the dark test and ends up in
                // SubSpellDictionaryTier2Dark.
                if (currentspell.Value.Tier.Equals(1))
                {
                    // Enum ToString yields the member name, so this is an exact, case-sensitive
                    // match against "neutral", "light" or "dark".
                    if (currentspell.Value.EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
                    {
                        AddSubSpellToDictionary(currentspell.Key, currentspell.Value, SubSpellDictionaryTier1Neutral);
                    }
                    if (currentspell.Value.EssenceType.Equals(ESpellEssenceType.light.ToString()))
                    {
                        AddSubSpellToDictionary(currentspell.Key, currentspell.Value, SubSpellDictionaryTier1Light);
                    }
                    if (currentspell.Value.EssenceType.Equals(ESpellEssenceType.dark.ToString()))
                    {
                        AddSubSpellToDictionary(currentspell.Key, currentspell.Value, SubSpellDictionaryTier1Dark);
                    }
                }
                if (currentspell.Value.Tier.Equals(2))
                {
                    if (currentspell.Value.EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
                    {
                        AddSubSpellToDictionary(currentspell.Key, currentspell.Value, SubSpellDictionaryTier2Neutral);
                    }
                    if (currentspell.Value.EssenceType.Equals(ESpellEssenceType.light.ToString()))
                    {
                        AddSubSpellToDictionary(currentspell.Key, currentspell.Value, SubSpellDictionaryTier2Light);
                    }
                    if (currentspell.Value.EssenceType.Equals(ESpellEssenceType.dark.ToString()))
                    {
                        AddSubSpellToDictionary(currentspell.Key, currentspell.Value, SubSpellDictionaryTier2Dark);
                    }
                }
                if (currentspell.Value.Tier.Equals(3))
                {
                    if (currentspell.Value.EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
                    {
                        AddSubSpellToDictionary(currentspell.Key, currentspell.Value, SubSpellDictionaryTier3Neutral);
                    }
                    if (currentspell.Value.EssenceType.Equals(ESpellEssenceType.light.ToString()))
                    {
                        AddSubSpellToDictionary(currentspell.Key, currentspell.Value, SubSpellDictionaryTier3Light);
                    }
                    if (currentspell.Value.EssenceType.Equals(ESpellEssenceType.dark.ToString()))
                    {
                        AddSubSpellToDictionary(currentspell.Key, currentspell.Value, SubSpellDictionaryTier3Dark);
                    }
                }
            }
        }

        /// <summary>
        /// Ignores a null target, and keeps the existing entry when the name is already present.
        /// Because the keys come from one dictionary, a single rebuild never produces duplicates
        /// here.
        /// </summary>
        public void AddSubSpellToDictionary(string spellnameIn, SpellBase spellbaseIn, IDictionary<string, SpellBase> dictionaryIn)
        {
            if (dictionaryIn != null)
            {
                if (!dictionaryIn.ContainsKey(spellnameIn))
                {
                    dictionaryIn.Add(spellnameIn, spellbaseIn);
                }
            }
        }
    }
}
