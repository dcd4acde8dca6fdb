/*
 * Keeps a master dictionary of spells keyed by name and builds nine sub-dictionaries from it, one
 * for each pairing of tier (1 to 3) and essence (light, neutral, dark). Spells are first
 * registered with AddSpellToDictionary. CreateSubSpellLists then empties the nine sub-dictionaries
 * and re-sorts every spell in the master dictionary into them, using AddSubSpellToDictionary for
 * each insertion.
 */
using System.Collections.Generic;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src
{
    public partial class DravoLor : ModSystem
    {
        /// <summary>
        /// Adds the spell only if the master dictionary exists and the name is not yet a key. A
        /// second spell with the same name is ignored without error, so the first registration
        /// wins.
        /// </summary>
        public void AddSpellToDictionary(string spellnameIn, SpellBase spellbaseIn)
        {
            if (FullSpellDictionary is not null)
            {
                if (!FullSpellDictionary.ContainsKey(spellnameIn))
                {
                    FullSpellDictionary.Add(spellnameIn, spellbaseIn);
                }
            }
        }

        public void CreateSubSpellLists()
        {
            
            // Emptying the lists first lets repeated calls rebuild them from the current master
            // dictionary. Without this, entries from an earlier run would stay, because the add
            // helper never replaces an existing key.
            SubSpellDictionaryTier1Light.Clear();
            SubSpellDictionaryTier1Neutral.Clear();
            SubSpellDictionaryTier1Dark.Clear();
            
            SubSpellDictionaryTier2Light.Clear();
            SubSpellDictionaryTier2Neutral.Clear();
            SubSpellDictionaryTier2Dark.Clear();
            
            SubSpellDictionaryTier3Light.Clear();
            SubSpellDictionaryTier3Neutral.Clear();
            SubSpellDictionaryTier3Dark.Clear();
            
            foreach (var kvp in FullSpellDictionary)
            {
                // A spell lands in at most one list, chosen by its tier and essence. For example,
                // a spell with Tier 2 and essence "dark" goes only into
                // SubSpellDictionaryTier2Dark. A tier outside 1 to 3 matches none of these blocks
                // and is left out of every list.
                if (kvp.Value.Tier.Equals(1))
                {
                    // The essence is compared with the text of the enum member's name. An essence
                    // that matches none of the three names is skipped.
                    if (kvp.Value.EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
                    {
                        AddSubSpellToDictionary(spellnameIn: kvp.Key, spellbaseIn: kvp.Value,
                            SubSpellDictionaryTier1Neutral);
                    }
                    if (kvp.Value.EssenceType.Equals(ESpellEssenceType.light.ToString()))
                    {
                        AddSubSpellToDictionary(spellnameIn: kvp.Key, spellbaseIn: kvp.Value,
                            SubSpellDictionaryTier1Light);
                    }
                    if (kvp.Value.EssenceType.Equals(ESpellEssenceType.dark.ToString()))
                    {
                        AddSubSpellToDictionary(spellnameIn: kvp.Key, spellbaseIn: kvp.Value,
                            SubSpellDictionaryTier1Dark);
                    }
                }

                if (kvp.Value.Tier.Equals(2))
                {
                    if (kvp.Value.EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
                    {
                        AddSubSpellToDictionary(spellnameIn: kvp.Key, spellbaseIn: kvp.Value,
                            SubSpellDictionaryTier2Neutral);
                    }
                    if (kvp.Value.EssenceType.Equals(ESpellEssenceType.light.ToString()))
                    {
                        AddSubSpellToDictionary(spellnameIn: kvp.Key, spellbaseIn: kvp.Value,
                            SubSpellDictionaryTier2Light);
                    }
                    if (kvp.Value.EssenceType.Equals(ESpellEssenceType.dark.ToString()))
                    {
                        AddSubSpellToDictionary(spellnameIn: kvp.Key, spellbaseIn: kvp.Value,
                            SubSpellDictionaryTier2Dark);
                    }
                }

                if (kvp.Value.Tier.Equals(3))
                {
                    if (kvp.Value.EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
                    {
                        AddSubSpellToDictionary(spellnameIn: kvp.Key, spellbaseIn: kvp.Value,
                            SubSpellDictionaryTier3Neutral);
                    }
                    if (kvp.Value.EssenceType.Equals(ESpellEssenceType.light.ToString()))
                    {
                        AddSubSpellToDictionary(spellnameIn: kvp.Key, spellbaseIn: kvp.Value,
                            SubSpellDictionaryTier3Light);
                    }
                    if (kvp.Value.EssenceType.Equals(ESpellEssenceType.dark.ToString()))
                    {
                        AddSubSpellToDictionary(spellnameIn: kvp.Key, spellbaseIn: kvp.Value,
                            SubSpellDictionaryTier3Dark);
                    }
                }
            }
        }
        
        /// <summary>
        /// Does nothing when the target dictionary is null or already holds the name, so existing
        /// entries are kept and never overwritten.
        /// </summary>
        public void AddSubSpellToDictionary(string spellnameIn, SpellBase spellbaseIn, 
            IDictionary<string, SpellBase> dictionaryIn)
        {
            if (dictionaryIn is not null)
            {
                if (!dictionaryIn.ContainsKey(spellnameIn))
                {
                    dictionaryIn.Add(spellnameIn, spellbaseIn);
                }
            }
        }
    }
}
