/*
 * Rebuilds a player's buffs after login, in a server half and a client half. On the server,
 * RestorePersistentBuffsOnLogin reapplies the stats of every active infinite effect. It then
 * re-adds each active infinite spell to the buff list with duration -1 and passes the two strings
 * saved at the last logout to ReapplyBuffsOnFirstLogin. On the client,
 * RestorePersistentBuffHudOnLogin drops this player's entries from the HUD buff list, re-adds the
 * active infinite ones the same way, and then re-adds the timed ones from those saved strings.
 * Both halves read the same two watched-attribute keys, so their format must stay the same in
 * both.
 */
using dravolor.src.client;
using dravolor.src.system.abstracts;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.entitybehavior
{
    public partial class EntityBehaviorMagicKnowledgeRM : EntityBehavior
    {
        public static string NAME { get; } = "EntityBehaviorMagicKnowledgeRM";

        private void InitChecker(EntityPlayer playerIn)
        {
        }

        private void RestorePersistentBuffsOnLogin(EntityPlayer playerIn)
        {
            if (playerIn == null || playerIn.World == null) return;

            if (playerIn.World.Side.IsServer())
            {
                StatusEffectsRM effects = new StatusEffectsRM();
                // Stats are restored for all active infinite effects before the buff-list entries
                // are rebuilt below.
                effects.RestoreAllActiveInfiniteEffectStats(playerIn);

                foreach (KeyValuePair<string, SpellBase> kvp in DravoLor.FullSpellDictionary)
                {
                    string spellcode = kvp.Key;
                    if (!effects.IsEffectActive(playerIn, spellcode)) continue;

                    //Basically only infinite buffs should be in this loop
                    if (!effects.IsEffectInfinite(playerIn, spellcode)) continue;
                    // -1 adds the entry with no timer, while the timed entries in the client
                    // method get their stored duration instead.
                    effects.AttemptBuffListRemoveAndAdd(playerIn, spellcode, -1);
                }

                // These two strings are parallel ';'-separated lists: the name at position i goes
                // with the duration at position i, as the client method pairs them.
                string bufflistnames = playerIn.WatchedAttributes.GetString("player-watchedattributes-bufflistname-fromlastlogout_rm", "");
                string bufflistdurations = playerIn.WatchedAttributes.GetString("player-watchedattributes-bufflistduration-fromlastlogout_rm", "");

                //this is exited if both arent valid
                if (string.IsNullOrWhiteSpace(bufflistnames) || string.IsNullOrWhiteSpace(bufflistdurations)) return;

                // Only reached when both strings hold text; if either one is blank, timed buffs
                // are not restored.
                ReapplyBuffsOnFirstLogin(playerIn, bufflistnames, bufflistdurations, true);
            }
        }
        

        private void RestorePersistentBuffHudOnLogin(EntityPlayer playerIn)
        {
            if (playerIn == null || playerIn.World == null) return;
            if (!playerIn.World.Side.IsClient()) return;

            // With no current HUD instance there is nothing to rebuild, so the call ends.
            HudPlayerBuffListRM hudPlayerBList = HudPlayerBuffListRM.Current;
            if (hudPlayerBList == null) return;

            // Keys are gathered into a list first so that BuffList is not changed while the query
            // is still enumerating it; only entries whose EffectedPlayerID matches this player are
            // taken, so other players' entries in the HUD stay.
            List<string> toRemove = hudPlayerBList.BuffList
                .Where(kvp => kvp.Value.EffectedPlayerID.Equals(playerIn.PlayerUID))
                .Select(kvp => kvp.Key)
                .ToList();

            foreach (string key in toRemove)
            {
                hudPlayerBList.BuffList.Remove(key);
            }


            //After removal, reapply all effects that are still active
            foreach (KeyValuePair<string, SpellBase> kvp in DravoLor.FullSpellDictionary)
            {
                string spellcode = kvp.Key;
                if (!StatusEffects.IsEffectActive(playerIn, spellcode)) continue;

                //Basically only infinite buffs should be in this loop
                if (!StatusEffects.IsEffectInfinite(playerIn, spellcode)) continue;
                StatusEffects.AttemptBuffListRemoveAndAdd(playerIn, spellcode, -1);
            }


            // then restore timed buffs
            string bufflistnames = playerIn.WatchedAttributes.GetString("player-watchedattributes-bufflistname-fromlastlogout_rm", "");
            string bufflistdurations = playerIn.WatchedAttributes.GetString("player-watchedattributes-bufflistduration-fromlastlogout_rm", "");

            if (string.IsNullOrWhiteSpace(bufflistnames) || string.IsNullOrWhiteSpace(bufflistdurations)) return;

            // Example: names 'a;b;c' and durations '30;12.5' give three codes and two durations,
            // so count is 2 and only a→30 and b→12.5 are tried, and 'c' is dropped;
            // RemoveEmptyEntries keeps a trailing ';' from adding an empty item.
            string[] spellcodelist = bufflistnames.Split(';', StringSplitOptions.RemoveEmptyEntries);
            string[] durationlist = bufflistdurations.Split(';', StringSplitOptions.RemoveEmptyEntries);

            int count = Math.Min(spellcodelist.Length, durationlist.Length);
            for (int i = 0; i < count; i++)
            {
                string spellcode = spellcodelist[i];
                // Invariant culture makes '12.5' parse the same on every client locale; an
                // unparsable duration skips only its own pair, and the indexes stay aligned.
                if (!float.TryParse(
                        durationlist[i],
                        System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture,
                        out float duration))
                    continue;

                // Only durations above zero go on; zero and negative values are skipped.
                if (duration < 0) continue;
                if (duration <= 0) continue;

                // Codes unknown to the spell dictionary, and spells whose duration type is not
                // timed, are skipped; infinite ones were already re-added by the loop above.
                if (!DravoLor.FullSpellDictionary.TryGetValue(spellcode, out SpellBase spell))
                    continue;

                if (spell.BuffDurationType != EnumBuffDurationType.timed)
                    continue;

                StatusEffects.AttemptBuffListRemoveAndAdd(playerIn, spellcode, duration);
            }
        }

    }
}
