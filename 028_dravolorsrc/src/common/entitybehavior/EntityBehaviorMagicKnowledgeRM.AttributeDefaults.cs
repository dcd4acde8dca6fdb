/*
 * Seeds an entity's WatchedAttributes tree with starting values for a spellcasting record, all
 * from one method in a partial of EntityBehaviorMagicKnowledgeRM. The method reads spell
 * statistics from the static DravoLor.FullSpellDictionary, using the string form of ESpellNames
 * members as keys. It copies Id, ManaCost, CastTime, Duration, Damage, Stats, Effect and Range
 * into flat string keys, one key per field. It works in three stages: current selections for each
 * wand tier under raw string keys, then fixed memorized spell lists for each wand tier, then
 * defaults set through properties for the casting tool, six sanctum slots, mana, casting state,
 * collections and pet data. The dictionary must already hold the six spells named here before the
 * method is called.
 */
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.entitybehavior
{
    public partial class EntityBehaviorMagicKnowledgeRM : EntityBehavior
    {
        /// <summary>
        /// Fills in a player's magic record. Almost every value is written only when its key is
        /// absent, so a repeat call keeps what the player already has. The memorized wand-tier slot
        /// blocks are the exception: they are written on every call. Each spell is looked up in
        /// DravoLor.FullSpellDictionary by the enum name string. A key missing from that
        /// dictionary makes the indexer throw, and any defaults after that point are then not
        /// written.
        /// </summary>
        private void RunWatchedAttributeDefaultValuesIfNeeded()
        {
            // IsMagicUnlocked is handled before any dictionary lookup, so it gets its false
            // default even when a lookup further down throws. The test reads the key named by
            // IsMagicUnlockedTextOnly. The assignment goes through the property rather than
            // through a direct Set call on the tree.
            if (!entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
            {
                IsMagicUnlocked = false;
            }

            // This local is a second reference to the same tree object as
            // entity.WatchedAttributes, not a copy. Every Set call made through it below changes
            // the entity's own attributes.
            SyncedTreeAttribute watchedAttributes = entity.WatchedAttributes;

            // Only the name key decides whether the tier 1 block runs. Suppose a record holds the
            // name but lacks the range key: the range key stays absent, because none of the other
            // eight keys in this block is tested on its own.
            if (!watchedAttributes.HasAttribute("entitybehavior-castingtoolwandtier1-currentlyselectedspell-name_rm"))
            {
                // The selected sanctum slot starts at 0. The six memorized sanctum-slot groups
                // further down are numbered 1 to 6 in their property names, so 0 matches none of
                // them by number.
                watchedAttributes.SetInt("entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm", 0);
                // Each line in this block repeats the same FullSpellDictionary lookup for
                // transmutation1, eight lookups in all, and reads a different field of the result.
                // The key is ESpellNames.transmutation1.ToString(), which yields the member name,
                // so renaming that enum member changes the key that is looked up. The stored name
                // is the entry's Id value, not the lookup key.
                watchedAttributes.SetString("entitybehavior-castingtoolwandtier1-currentlyselectedspell-name_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].Id);
                // ManaCost is stored as an int attribute. The six fields after it are stored as
                // float attributes, so the stored types differ within one block.
                watchedAttributes.SetInt("entitybehavior-castingtoolwandtier1-currentlyselectedspell-manacost_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].ManaCost);
                watchedAttributes.SetFloat("entitybehavior-castingtoolwandtier1-currentlyselectedspell-casttime_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].CastTime);
                watchedAttributes.SetFloat("entitybehavior-castingtoolwandtier1-currentlyselectedspell-duration_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].Duration);
                watchedAttributes.SetFloat("entitybehavior-castingtoolwandtier1-currentlyselectedspell-damage_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].Damage);
                watchedAttributes.SetFloat("entitybehavior-castingtoolwandtier1-currentlyselectedspell-stats_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].Stats);
                watchedAttributes.SetFloat("entitybehavior-castingtoolwandtier1-currentlyselectedspell-effect_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].Effect);
                watchedAttributes.SetFloat("entitybehavior-castingtoolwandtier1-currentlyselectedspell-range_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].Range);
            }

            // Tier 2 follows the same pattern with transmutation2 and its own key prefix. Its
            // check does not depend on tier 1, so a record missing only the tier 2 name key gets
            // only this block filled.
            if (!watchedAttributes.HasAttribute("entitybehavior-castingtoolwandtier2-currentlyselectedspell-name_rm"))
            {
                watchedAttributes.SetInt("entitybehavior-castingtoolwandtier2-currentlyselectedspell-sanctumslot_rm", 0);
                watchedAttributes.SetString("entitybehavior-castingtoolwandtier2-currentlyselectedspell-name_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation2.ToString()].Id);
                watchedAttributes.SetInt("entitybehavior-castingtoolwandtier2-currentlyselectedspell-manacost_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation2.ToString()].ManaCost);
                watchedAttributes.SetFloat("entitybehavior-castingtoolwandtier2-currentlyselectedspell-casttime_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation2.ToString()].CastTime);
                watchedAttributes.SetFloat("entitybehavior-castingtoolwandtier2-currentlyselectedspell-duration_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation2.ToString()].Duration);
                watchedAttributes.SetFloat("entitybehavior-castingtoolwandtier2-currentlyselectedspell-damage_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation2.ToString()].Damage);
                watchedAttributes.SetFloat("entitybehavior-castingtoolwandtier2-currentlyselectedspell-stats_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation2.ToString()].Stats);
                watchedAttributes.SetFloat("entitybehavior-castingtoolwandtier2-currentlyselectedspell-effect_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation2.ToString()].Effect);
                watchedAttributes.SetFloat("entitybehavior-castingtoolwandtier2-currentlyselectedspell-range_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation2.ToString()].Range);
            }

            // Tier 3 repeats the pattern with transmutation3. On a fresh record the three tiers
            // therefore start on transmutation1, transmutation2 and transmutation3. Each is the
            // same spell that is written into slot 1 of that tier's memorized list below.
            if (!watchedAttributes.HasAttribute("entitybehavior-castingtoolwandtier3-currentlyselectedspell-name_rm"))
            {
                watchedAttributes.SetInt("entitybehavior-castingtoolwandtier3-currentlyselectedspell-sanctumslot_rm", 0);
                watchedAttributes.SetString("entitybehavior-castingtoolwandtier3-currentlyselectedspell-name_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation3.ToString()].Id);
                watchedAttributes.SetInt("entitybehavior-castingtoolwandtier3-currentlyselectedspell-manacost_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation3.ToString()].ManaCost);
                watchedAttributes.SetFloat("entitybehavior-castingtoolwandtier3-currentlyselectedspell-casttime_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation3.ToString()].CastTime);
                watchedAttributes.SetFloat("entitybehavior-castingtoolwandtier3-currentlyselectedspell-duration_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation3.ToString()].Duration);
                watchedAttributes.SetFloat("entitybehavior-castingtoolwandtier3-currentlyselectedspell-damage_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation3.ToString()].Damage);
                watchedAttributes.SetFloat("entitybehavior-castingtoolwandtier3-currentlyselectedspell-stats_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation3.ToString()].Stats);
                watchedAttributes.SetFloat("entitybehavior-castingtoolwandtier3-currentlyselectedspell-effect_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation3.ToString()].Effect);
                watchedAttributes.SetFloat("entitybehavior-castingtoolwandtier3-currentlyselectedspell-range_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation3.ToString()].Range);
            }


            // From here the memorized wand-tier lists are written with no HasAttribute test. Every
            // call therefore resets them to these spells and overwrites whatever the keys held
            // before. Unlike the selection blocks above, these entries have no sanctumslot key.
            // Tier 1 gets a single slot, holding transmutation1.
            watchedAttributes.SetString("entitybehavior-memorizedspellfromwandtier1-slot1-name_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].Id);
            watchedAttributes.SetInt("entitybehavior-memorizedspellfromwandtier1-slot1-manacost_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].ManaCost);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier1-slot1-casttime_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].CastTime);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier1-slot1-duration_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].Duration);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier1-slot1-damage_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].Damage);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier1-slot1-stats_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].Stats);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier1-slot1-effect_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].Effect);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier1-slot1-range_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].Range);



            // Tier 2 gets two slots. Slot 1 holds transmutation2, the same spell the tier 2
            // selection block uses as its default.
            watchedAttributes.SetString("entitybehavior-memorizedspellfromwandtier2-slot1-name_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation2.ToString()].Id);
            watchedAttributes.SetInt("entitybehavior-memorizedspellfromwandtier2-slot1-manacost_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation2.ToString()].ManaCost);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier2-slot1-casttime_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation2.ToString()].CastTime);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier2-slot1-duration_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation2.ToString()].Duration);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier2-slot1-damage_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation2.ToString()].Damage);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier2-slot1-stats_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation2.ToString()].Stats);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier2-slot1-effect_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation2.ToString()].Effect);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier2-slot1-range_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation2.ToString()].Range);

            // Slot 2 of tier 2 holds serenity1, so the tier 2 list has one more entry than the
            // tier 1 list.
            watchedAttributes.SetString("entitybehavior-memorizedspellfromwandtier2-slot2-name_rm", DravoLor.FullSpellDictionary[ESpellNames.serenity1.ToString()].Id);
            watchedAttributes.SetInt("entitybehavior-memorizedspellfromwandtier2-slot2-manacost_rm", DravoLor.FullSpellDictionary[ESpellNames.serenity1.ToString()].ManaCost);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier2-slot2-casttime_rm", DravoLor.FullSpellDictionary[ESpellNames.serenity1.ToString()].CastTime);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier2-slot2-duration_rm", DravoLor.FullSpellDictionary[ESpellNames.serenity1.ToString()].Duration);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier2-slot2-damage_rm", DravoLor.FullSpellDictionary[ESpellNames.serenity1.ToString()].Damage);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier2-slot2-stats_rm", DravoLor.FullSpellDictionary[ESpellNames.serenity1.ToString()].Stats);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier2-slot2-effect_rm", DravoLor.FullSpellDictionary[ESpellNames.serenity1.ToString()].Effect);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier2-slot2-range_rm", DravoLor.FullSpellDictionary[ESpellNames.serenity1.ToString()].Range);



            // Tier 3 gets three slots, starting with transmutation3 in slot 1, the same spell as
            // the tier 3 selection default.
            watchedAttributes.SetString("entitybehavior-memorizedspellfromwandtier3-slot1-name_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation3.ToString()].Id);
            watchedAttributes.SetInt("entitybehavior-memorizedspellfromwandtier3-slot1-manacost_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation3.ToString()].ManaCost);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier3-slot1-casttime_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation3.ToString()].CastTime);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier3-slot1-duration_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation3.ToString()].Duration);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier3-slot1-damage_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation3.ToString()].Damage);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier3-slot1-stats_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation3.ToString()].Stats);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier3-slot1-effect_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation3.ToString()].Effect);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier3-slot1-range_rm", DravoLor.FullSpellDictionary[ESpellNames.transmutation3.ToString()].Range);

            // Slot 2 of tier 3 holds serenity2, where slot 2 of tier 2 held serenity1.
            watchedAttributes.SetString("entitybehavior-memorizedspellfromwandtier3-slot2-name_rm", DravoLor.FullSpellDictionary[ESpellNames.serenity2.ToString()].Id);
            watchedAttributes.SetInt("entitybehavior-memorizedspellfromwandtier3-slot2-manacost_rm", DravoLor.FullSpellDictionary[ESpellNames.serenity2.ToString()].ManaCost);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier3-slot2-casttime_rm", DravoLor.FullSpellDictionary[ESpellNames.serenity2.ToString()].CastTime);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier3-slot2-duration_rm", DravoLor.FullSpellDictionary[ESpellNames.serenity2.ToString()].Duration);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier3-slot2-damage_rm", DravoLor.FullSpellDictionary[ESpellNames.serenity2.ToString()].Damage);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier3-slot2-stats_rm", DravoLor.FullSpellDictionary[ESpellNames.serenity2.ToString()].Stats);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier3-slot2-effect_rm", DravoLor.FullSpellDictionary[ESpellNames.serenity2.ToString()].Effect);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier3-slot2-range_rm", DravoLor.FullSpellDictionary[ESpellNames.serenity2.ToString()].Range);

            // Slot 3 of tier 3 holds entropy1, which no lower tier lists. This is the last
            // dictionary lookup in the method. If entropy1 were missing, the exception raised on
            // this line would leave every property default from here on unset, including mana and
            // pet data. Every wand-tier key written before this line would already be in the tree.
            watchedAttributes.SetString("entitybehavior-memorizedspellfromwandtier3-slot3-name_rm", DravoLor.FullSpellDictionary[ESpellNames.entropy1.ToString()].Id);
            watchedAttributes.SetInt("entitybehavior-memorizedspellfromwandtier3-slot3-manacost_rm", DravoLor.FullSpellDictionary[ESpellNames.entropy1.ToString()].ManaCost);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier3-slot3-casttime_rm", DravoLor.FullSpellDictionary[ESpellNames.entropy1.ToString()].CastTime);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier3-slot3-duration_rm", DravoLor.FullSpellDictionary[ESpellNames.entropy1.ToString()].Duration);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier3-slot3-damage_rm", DravoLor.FullSpellDictionary[ESpellNames.entropy1.ToString()].Damage);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier3-slot3-stats_rm", DravoLor.FullSpellDictionary[ESpellNames.entropy1.ToString()].Stats);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier3-slot3-effect_rm", DravoLor.FullSpellDictionary[ESpellNames.entropy1.ToString()].Effect);
            watchedAttributes.SetFloat("entitybehavior-memorizedspellfromwandtier3-slot3-range_rm", DravoLor.FullSpellDictionary[ESpellNames.entropy1.ToString()].Range);

            // Each remaining check guards one property by the key string held in its matching
            // TextOnly member. The cast to TreeAttribute changes only the static type: the call
            // still queries the same WatchedAttributes object that the local alias refers to. Each
            // key is tested on its own, so a partly filled record gets only its missing keys.
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(CastingToolCurrentlySelectedSpellNameTextOnly))
            {
                // The general casting-tool selection starts as the literal "nospell" with every
                // numeric field at 0. The per-tier selections above instead start on a real spell
                // taken from the dictionary.
                CastingToolCurrentlySelectedSpellName = "nospell";
            }
            // Sanctum slot 0 here matches the value the per-tier selection blocks write.
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(CastingToolCurrentlySelectedSpellSanctumSlotTextOnly))
            {
                CastingToolCurrentlySelectedSpellSanctumSlot = 0;
            }
            // These zeros are written as literals; unlike the per-tier blocks, none of the
            // casting-tool defaults comes from a dictionary entry.
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(CastingToolCurrentlySelectedSpellManaCostTextOnly))
            {
                CastingToolCurrentlySelectedSpellManaCost = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(CastingToolCurrentlySelectedSpellCastTimeTextOnly))
            {
                CastingToolCurrentlySelectedSpellCastTime = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(CastingToolCurrentlySelectedSpellDurationTextOnly))
            {
                CastingToolCurrentlySelectedSpellDuration = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(CastingToolCurrentlySelectedSpellDamageTextOnly))
            {
                CastingToolCurrentlySelectedSpellDamage = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(CastingToolCurrentlySelectedSpellStatsTextOnly))
            {
                CastingToolCurrentlySelectedSpellStats = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(CastingToolCurrentlySelectedSpellEffectTextOnly))
            {
                CastingToolCurrentlySelectedSpellEffect = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(CastingToolCurrentlySelectedSpellRangeTextOnly))
            {
                CastingToolCurrentlySelectedSpellRange = 0;
            }
            // Six sanctum memory slots, numbered 1 to 6, each take the same eight fields as a
            // spell entry: a name plus seven values. Each slot starts with the name "nospell" and
            // 0 for every other field. None of these slots is filled from the wand-tier lists
            // above.
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot1NameTextOnly))
            {
                MemorizedSpellFromSanctumSlot1Name = "nospell";
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot1ManaCostTextOnly))
            {
                MemorizedSpellFromSanctumSlot1ManaCost = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot1CastTimeTextOnly))
            {
                MemorizedSpellFromSanctumSlot1CastTime = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot1DurationTextOnly))
            {
                MemorizedSpellFromSanctumSlot1Duration = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot1DamageTextOnly))
            {
                MemorizedSpellFromSanctumSlot1Damage = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot1StatsTextOnly))
            {
                MemorizedSpellFromSanctumSlot1Stats = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot1EffectTextOnly))
            {
                MemorizedSpellFromSanctumSlot1Effect = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot1RangeTextOnly))
            {
                MemorizedSpellFromSanctumSlot1Range = 0;
            }
            // A record that already has every slot 1 key but lacks the slot 2 keys gets only slot
            // 2 defaults from here on. Its existing slot 1 values are kept, because each key is
            // checked alone.
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot2NameTextOnly))
            {
                MemorizedSpellFromSanctumSlot2Name = "nospell";
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot2ManaCostTextOnly))
            {
                MemorizedSpellFromSanctumSlot2ManaCost = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot2CastTimeTextOnly))
            {
                MemorizedSpellFromSanctumSlot2CastTime = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot2DurationTextOnly))
            {
                MemorizedSpellFromSanctumSlot2Duration = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot2DamageTextOnly))
            {
                MemorizedSpellFromSanctumSlot2Damage = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot2StatsTextOnly))
            {
                MemorizedSpellFromSanctumSlot2Stats = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot2EffectTextOnly))
            {
                MemorizedSpellFromSanctumSlot2Effect = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot2RangeTextOnly))
            {
                MemorizedSpellFromSanctumSlot2Range = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot3NameTextOnly))
            {
                MemorizedSpellFromSanctumSlot3Name = "nospell";
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot3ManaCostTextOnly))
            {
                MemorizedSpellFromSanctumSlot3ManaCost = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot3CastTimeTextOnly))
            {
                MemorizedSpellFromSanctumSlot3CastTime = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot3DurationTextOnly))
            {
                MemorizedSpellFromSanctumSlot3Duration = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot3DamageTextOnly))
            {
                MemorizedSpellFromSanctumSlot3Damage = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot3StatsTextOnly))
            {
                MemorizedSpellFromSanctumSlot3Stats = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot3EffectTextOnly))
            {
                MemorizedSpellFromSanctumSlot3Effect = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot3RangeTextOnly))
            {
                MemorizedSpellFromSanctumSlot3Range = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot4NameTextOnly))
            {
                MemorizedSpellFromSanctumSlot4Name = "nospell";
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot4ManaCostTextOnly))
            {
                MemorizedSpellFromSanctumSlot4ManaCost = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot4CastTimeTextOnly))
            {
                MemorizedSpellFromSanctumSlot4CastTime = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot4DurationTextOnly))
            {
                MemorizedSpellFromSanctumSlot4Duration = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot4DamageTextOnly))
            {
                MemorizedSpellFromSanctumSlot4Damage = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot4StatsTextOnly))
            {
                MemorizedSpellFromSanctumSlot4Stats = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot4EffectTextOnly))
            {
                MemorizedSpellFromSanctumSlot4Effect = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot4RangeTextOnly))
            {
                MemorizedSpellFromSanctumSlot4Range = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot5NameTextOnly))
            {
                MemorizedSpellFromSanctumSlot5Name = "nospell";
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot5ManaCostTextOnly))
            {
                MemorizedSpellFromSanctumSlot5ManaCost = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot5CastTimeTextOnly))
            {
                MemorizedSpellFromSanctumSlot5CastTime = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot5DurationTextOnly))
            {
                MemorizedSpellFromSanctumSlot5Duration = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot5DamageTextOnly))
            {
                MemorizedSpellFromSanctumSlot5Damage = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot5StatsTextOnly))
            {
                MemorizedSpellFromSanctumSlot5Stats = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot5EffectTextOnly))
            {
                MemorizedSpellFromSanctumSlot5Effect = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot5RangeTextOnly))
            {
                MemorizedSpellFromSanctumSlot5Range = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot6NameTextOnly))
            {
                MemorizedSpellFromSanctumSlot6Name = "nospell";
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot6ManaCostTextOnly))
            {
                MemorizedSpellFromSanctumSlot6ManaCost = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot6CastTimeTextOnly))
            {
                MemorizedSpellFromSanctumSlot6CastTime = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot6DurationTextOnly))
            {
                MemorizedSpellFromSanctumSlot6Duration = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot6DamageTextOnly))
            {
                MemorizedSpellFromSanctumSlot6Damage = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot6StatsTextOnly))
            {
                MemorizedSpellFromSanctumSlot6Stats = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot6EffectTextOnly))
            {
                MemorizedSpellFromSanctumSlot6Effect = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MemorizedSpellFromSanctumSlot6RangeTextOnly))
            {
                MemorizedSpellFromSanctumSlot6Range = 0;
            }
            // Each of the five mana fields starts at 0 and is tested separately. A record that
            // already holds TotalMaxMana keeps that value even when PlayerMaxMana, ArmorMaxMana or
            // ResearchedMaxMana are missing and get 0. Nothing in this method recomputes one mana
            // field from the others.
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(CurrentManaTextOnly))
            {
                // CurrentMana defaults to 0, not to any of the maximum values set below.
                CurrentMana = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(PlayerMaxManaTextOnly))
            {
                PlayerMaxMana = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(ArmorMaxManaTextOnly))
            {
                ArmorMaxMana = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(ResearchedMaxManaTextOnly))
            {
                ResearchedMaxMana = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(TotalMaxManaTextOnly))
            {
                TotalMaxMana = 0;
            }
            // The meditation and casting flags start false and the cast timer starts at 0, so no
            // new record begins with IsCastingSpell set or with a nonzero timer.
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MeditationActiveTextOnly))
            {
                MeditationActive = false;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(IsCastingSpellTextOnly))
            {
                IsCastingSpell = false;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(CurrentSpellCastTimerTextOnly))
            {
                CurrentSpellCastTimer = 0;
            }
            // ([]) is a C# collection expression. It gives an empty collection of whatever type
            // the MagicalAchievements property declares.
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MagicalAchievementsTextOnly))
            {
                MagicalAchievements = ([]);
            }
            // MeditationInsightResearch gets its own empty collection expression, separate from
            // the one assigned to MagicalAchievements.
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(MeditationInsightResearchTextOnly))
            {
                MeditationInsightResearch = ([]);
            }
            // The pet defaults follow. PetIsActive starts false, and each pet key is kept whenever
            // it already exists.
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(PetIsActiveTextOnly))
            {
                PetIsActive = false;
            }
            // The default pet entity id is 0. It is set only when the key is absent, so an id
            // stored by an earlier call is left in place on later calls.
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(PetEntityIdTextOnly))
            {
                PetEntityId = 0;
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(PetStoredNameTextOnly))
            {
                // The stored pet name defaults to a single space, not an empty string. A test for
                // an empty name will therefore find this default non-empty.
                PetStoredName = " ";
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(PetActiveTypeTextOnly))
            {
                // The active pet type starts as "bear-1" even though PetIsActive is false. A type
                // value is therefore present before any pet is active, while PetUnlockedPets below
                // still starts empty.
                PetActiveType = "bear-1";
            }
            if (!((TreeAttribute)entity.WatchedAttributes).HasAttribute(PetUnlockedPetsTextOnly))
            {
                // This is the final check, so it runs only if every dictionary lookup above
                // succeeded; the unlocked-pet list then starts as an empty collection of the
                // property's type.
                PetUnlockedPets = ([]);
            }
        }
    }
}
