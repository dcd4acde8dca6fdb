/*
 * Tracks buffs and debuffs on an entity through watched attributes: an active flag, an absolute
 * expiry timestamp for timed spells, an infinite flag, and saved stat values for infinite effects,
 * while a bare attribute named after the effect still counts as a legacy marker. ApplyStatusEffect
 * settles tier and sibling conflicts, records that state and hands off to TryToApplyStats, which
 * sets stat modifiers, runs per-effect hooks, schedules a timestamp-checked expiry, updates the
 * buff HUD and sends a start notice. RemoveEffect and the expiry timer undo the same pieces in a
 * fixed order. Other helpers keep temporary particle flags across unload, clear stored listener
 * ids, and rebuild a combined max-health reduction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using dravolor.src.client;
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;

namespace dravolor.src.system.effects
{
    /// <summary>
    /// One instance holds the target, stats, code and id of the most recent ApplyStatusEffect call
    /// in fields, so ApplyEffectStats and TryToApplyStats work only after that call has set them. A
    /// pending expiry timer copies what it needs into locals, so reusing the instance for another
    /// effect does not change what an earlier timer removes.
    /// </summary>
    public class StatusEffectsRM
    {
        private Entity effectedEntity;
        /// <summary>
        /// Stat name to modifier value for the current effect; when a timed effect expires, the
        /// timer removes modifiers for a copy of these same keys.
        /// </summary>
        private Dictionary<string,float> effectedStats;
        /// <summary>
        /// Modifier code the stats are set under in ApplyEffectStats; the timed expiry removes with
        /// this same code.
        /// </summary>
        private string effectCode;
        /// <summary>
        /// Full effect id including any trailing tier digit, such as agility2; every
        /// watched-attribute key for the effect is built from it.
        /// </summary>
        private string effectId;
        /// <summary>
        /// When true, the effect gets no expiry timer and its stat values are saved on the entity
        /// so they can be restored later.
        /// </summary>
        private bool isInfinite;
        /// <summary>
        /// Effect ids for which no start or stop chat notice is sent; their HUD entries are still
        /// added and removed as usual.
        /// </summary>
        private static readonly string[] NoEffectMessages = {
            ESpellNames.globalcooldown.ToString(),
            ESpellNames.globalcooldownforpetspawning.ToString(),
            ESpellNames.globalcooldownforgatewayteleport.ToString(),
            ESpellNames.essenceexhaustion.ToString(),
            ESpellNames.spellscrollexhaustion.ToString(),
            ESpellNames.stabilize.ToString(),
            ESpellNames.blind.ToString(),
            ESpellNames.confusion.ToString(),
            ESpellNames.disarm.ToString(),
            ESpellNames.drift.ToString(),
            ESpellNames.fatigue.ToString(),
            ESpellNames.flickerfire.ToString(),
            ESpellNames.frozen.ToString(),
            ESpellNames.lucentagony.ToString(),
            ESpellNames.manaburn.ToString(),
            ESpellNames.overgrowth.ToString(),
            ESpellNames.paralysis.ToString(),
            ESpellNames.recoil.ToString(),
            ESpellNames.rustsickness.ToString(),
            ESpellNames.silence.ToString(),
            ESpellNames.soulrot.ToString(),
            ESpellNames.stasis.ToString(),
            ESpellNames.umbralagony.ToString(),
            ESpellNames.weakness.ToString(),
            ESpellNames.weighted.ToString(),
            ESpellNames.wither.ToString(),
            ESpellNames.souldivision.ToString()
        };
        
        public StatusEffectsRM() { }
        /// <summary>
        /// Entry point for applying an effect. It returns without change when a stronger tier or
        /// the enchanted tea variant is already active. Otherwise it removes what the new effect
        /// replaces, records the infinite flag and, for infinite effects, the saved stats, and then
        /// applies through TryToApplyStats. When applyAsInfiniteIn is true, durationIn is ignored and -1
        /// is used instead, the sign that TryToApplyStats and the HUD read as infinite.
        /// </summary>
        public void ApplyStatusEffect(Entity entityIn, Dictionary<string,float> effectStatsIn, string effectCodeIn, float durationIn, string idIn, bool applyAsInfiniteIn = false)
        {
            effectedEntity = entityIn;
            effectedStats = effectStatsIn;
            effectCode = effectCodeIn;
            effectId = idIn;
            isInfinite = applyAsInfiniteIn;
            float duration = isInfinite ? -1.0f : durationIn;
            string baseEffectId = effectId;
            int requestedTier = 0;
            // A single trailing digit is read as the tier and stripped. swiftness2 gives tier 2
            // and base swiftness, while an id without a digit such as wither stays at tier 0 with
            // itself as base, so the loop below looks for wither1 through wither3.
            if (effectId.Length > 0 && char.IsDigit(effectId[effectId.Length - 1])) 
            { 
                requestedTier = effectId[effectId.Length - 1] - '0'; 
                baseEffectId = effectId.Substring(0, effectId.Length - 1); 
            }
            // Reject the cast when a higher tier is already active.
            for (int tier = requestedTier + 1; tier <= 3; tier++)
            {
                // Tiers are checked only up to 3. For tier 2 only base plus 3 is tested, and for
                // tier 3 this loop does not run at all.
                string higherEffectId = baseEffectId + tier.ToString();
                if (IsEffectActive(effectedEntity, higherEffectId))
                {
                    // The notice goes only to players on the server; a call on the client returns
                    // without any message.
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        SendPlayerMessage(effectedEntity, "msg-world-astrongerversionofthisbuffisalreadyactive");
                    }
                    // Nothing is recorded for the refused cast, but the instance fields keep its
                    // values until the next call overwrites them.
                    return;
                }
            }
            // Casting a higher tier replaces lower-tier versions of the same skill.
            for (int tier = 0; tier < requestedTier; tier++)
            {
                // Every lower tier from base plus 0 upward is removed without a stop notice.
                // Casting agility2, for example, clears agility0 and agility1 if present, so two
                // tiers of one skill never run together.
                string lowerEffectId = baseEffectId + tier.ToString();
                if (IsEffectActive(effectedEntity, lowerEffectId))
                {
                    RemoveReplacedEffect(effectedEntity, lowerEffectId);
                }
            }
            // Computed after the lower tiers are removed but before the swiftness and velocity
            // swap, so it is true only when this exact id was already active. It decides whether
            // the effect is announced and whether its one-time application hook runs again.
            bool isRefreshing = IsEffectActive(effectedEntity, effectId);
            // swiftness and velocity exclude each other. Whichever is cast removes the other and
            // tells the player it wore off, unlike the silent replacement of a lower tier.
            if (effectId.Equals(ESpellNames.swiftness1.ToString()) || effectId.Equals(ESpellNames.swiftness2.ToString()))
            {
                if (IsEffectActive(effectedEntity, ESpellNames.velocity1.ToString()))
                {
                    RemoveReplacedEffect(effectedEntity, ESpellNames.velocity1.ToString());
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        SendPlayerMessage(effectedEntity, "msg-world-spelleffectworeoff-velocity");
                    }
                }
            }
            if (effectId.Equals(ESpellNames.velocity1.ToString()))
            {
                if (IsEffectActive(effectedEntity, ESpellNames.swiftness1.ToString()))
                {
                    RemoveReplacedEffect(effectedEntity, ESpellNames.swiftness1.ToString());
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        SendPlayerMessage(effectedEntity, "msg-world-spelleffectworeoff-swiftness");
                    }
                }
                if (IsEffectActive(effectedEntity, ESpellNames.swiftness2.ToString()))
                {
                    RemoveReplacedEffect(effectedEntity, ESpellNames.swiftness2.ToString());
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        SendPlayerMessage(effectedEntity, "msg-world-spelleffectworeoff-swiftness");
                    }
                }
            }
            // Each enchanted riftbloom tea replaces the plain tea of the same tier, and a plain
            // tea is refused while its enchanted version is active; the same pair of checks
            // repeats for tiers 1 to 3.
            if (effectId.Equals(ESpellNames.enchantedriftbloomtea1.ToString()))
            {
                if (IsEffectActive(effectedEntity, ESpellNames.riftbloomtea1.ToString()))
                {
                    RemoveReplacedEffect(effectedEntity, ESpellNames.riftbloomtea1.ToString());
                }
            }
            if (effectId.Equals(ESpellNames.riftbloomtea1.ToString()))
            {
                if (IsEffectActive(effectedEntity, ESpellNames.enchantedriftbloomtea1.ToString()))
                {
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        SendPlayerMessage(effectedEntity, "msg-world-astrongerversionofthisbuffisalreadyactive");
                    }
                    return;
                }
            }
            if (effectId.Equals(ESpellNames.enchantedriftbloomtea2.ToString()))
            {
                if (IsEffectActive(effectedEntity, ESpellNames.riftbloomtea2.ToString()))
                {
                    RemoveReplacedEffect(effectedEntity, ESpellNames.riftbloomtea2.ToString());
                }
            }
            if (effectId.Equals(ESpellNames.riftbloomtea2.ToString()))
            {
                if (IsEffectActive(effectedEntity, ESpellNames.enchantedriftbloomtea2.ToString()))
                {
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        SendPlayerMessage(effectedEntity, "msg-world-astrongerversionofthisbuffisalreadyactive");
                    }
                    return;
                }
            }
            if (effectId.Equals(ESpellNames.enchantedriftbloomtea3.ToString()))
            {
                if (IsEffectActive(effectedEntity, ESpellNames.riftbloomtea3.ToString()))
                {
                    RemoveReplacedEffect(effectedEntity, ESpellNames.riftbloomtea3.ToString());
                }
            }
            if (effectId.Equals(ESpellNames.riftbloomtea3.ToString()))
            {
                if (IsEffectActive(effectedEntity, ESpellNames.enchantedriftbloomtea3.ToString()))
                {
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        SendPlayerMessage(effectedEntity, "msg-world-astrongerversionofthisbuffisalreadyactive");
                    }
                    return;
                }
            }

            // Written before TryToApplyStats because IsEffectActive and UsesTimestampExpiration
            // read this flag. For a timed cast it also removes a flag left by an earlier infinite
            // cast of the same id.
            SetEffectInfinite(effectedEntity, effectId, isInfinite);

            if (isInfinite)
            {
                // Values are saved under infiniteeffect-<id>-stat-<stat> keys, so
                // RestoreActiveInfiniteEffectStats can reapply them later and RemoveEffect can
                // find which stats to strip.
                SaveInfiniteEffectStats(effectedEntity, effectId, effectedStats);
            }

            TryToApplyStats(duration, isRefreshing);
        }

        /// <summary>
        /// A negative duration means infinite. The order matters: stats are set first so that hooks
        /// which recompute max health see the new modifiers, then the active flag and expiry are
        /// stored, and the HUD and chat are updated last.
        /// </summary>
        private void TryToApplyStats(float duration, bool isRefreshing)
        {   
            bool isInfinite = duration < 0.0f;
            // Without a world nothing can be scheduled or synced, so the call ends before any stat
            // is touched, even though ApplyStatusEffect may already have written the infinite flag
            // and saved stats.
            if (effectedEntity == null || effectedEntity.World == null)
            {
                return;
            }
            // An empty stat dictionary skips ApplyEffectStats, so effects that carry only flags or
            // hooks still get their state, timer and HUD entry.
            if (effectedStats.Count >= 1)
            {
                ApplyEffectStats();
            }

            // A fresh effect runs its one-time hook, such as the temperance heal. A refresh skips
            // that hook so repeat casts do not heal again, and only rebuilds the max-health
            // reduction for the effects that affect it.
            if (!isRefreshing)
            {
                RunSpecificEffectApplication(effectedEntity, effectId);
            }
            else
            {
                // On refresh, wither and souldivision rebuild the combined reduction with this id
                // counted as applying, while temperance1 rebuilds it without one.
                if (effectId.Equals(ESpellNames.wither.ToString()) || effectId.Equals(ESpellNames.souldivision.ToString()))
                {
                    RecalculateHealthReductionEffects(effectedEntity, effectId);
                }
                else if (effectId.Equals(ESpellNames.temperance1.ToString()))
                {
                    RecalculateHealthReductionEffects(effectedEntity);
                }
            }

            if (isInfinite)
            {
                // Drops any timestamp left by an earlier timed cast of the same id, since infinite
                // effects are tracked only by their flags.
                RemoveEffectExpiration(effectedEntity, effectId);

                if (!isRefreshing)
                {
                    SetEffectActive(effectedEntity, effectId, true);
                }
            }
            else
            {
                // A refresh overwrites the timestamp, which is what extends the effect. For
                // example, a 12.5 s duration cast at world clock 50000 stores 62500.
                SetEffectExpiration(effectedEntity, effectId, duration);

                if (!isRefreshing)
                {
                    SetEffectActive(effectedEntity, effectId, true);
                }

                // Locals are used instead of the fields because the instance can be reused for
                // another effect before this timer fires. The stat dictionary is copied so later
                // changes to the caller's dictionary do not alter what gets removed.
                string timedEffectId = effectId;
                Entity timedEntity = effectedEntity;
                Dictionary<string, float> timedStats = new Dictionary<string, float>(effectedStats);
                string timedEffectCode = effectCode;

                // Check shortly after the duration ends and compare against the stored
                // expiration timestamp, since the effect may have been refreshed meanwhile.
                timedEntity.World.RegisterCallback(_ =>
                {
                    // The delay is the duration in milliseconds plus 100, so 30 s waits 30100 ms
                    // and the stored timestamp has normally been reached when the timer runs. If
                    // the entity no longer has a world at that point, nothing is done.
                    if (timedEntity == null || timedEntity.World == null)
                    {
                        return;
                    }

                    // An effect removed early through RemoveEffect or replaced by a higher tier
                    // has no active flag, so its leftover timer does nothing.
                    if (!HasEffectActiveState(timedEntity, timedEffectId))
                    {
                        return;
                    }

                    // Only expire when the stored timestamp has actually been reached.
                    if (!IsEffectExpired(timedEntity, timedEffectId))
                    {
                        return;
                    }

                    // This point is reached only after the timestamp has passed. A refresh leaves
                    // the old timer harmless: cast for 10 s at time 0 and refreshed at 5 s for
                    // another 10 s, the first timer fires near 10.1 s, sees about 4.9 s left and
                    // returns, and the second fires near 15.1 s and does the removal.
                    foreach (KeyValuePair<string, float> stat in timedStats)
                    {
                        timedEntity.Stats.Remove(stat.Key, timedEffectCode);
                    }

                    // Cleanup runs before the state is cleared, as in RemoveEffect. The wither and
                    // souldivision recalculation is told this id is ending, so that order does not
                    // make it count the effect again.
                    RunSpecificEffectCleanup(timedEntity, timedEffectId);
                    ClearEffectState(timedEntity, timedEffectId);

                    if (timedEntity is EntityPlayer && timedEntity.World.Side.IsServer())
                    {
                        // Only players on the server get the HUD removal packet and the stop
                        // notice; creatures just lose the stats and state.
                        AttemptBuffListRemoveOnly(timedEntity, timedEffectId);

                        if (!timedEffectId.Equals(ESpellNames.globalcooldown.ToString()) &&
                            !NoEffectMessages.Contains(timedEffectId))
                        {
                            SendPlayerMessage(timedEntity, "msg-world-stopspelleffect-" + timedEffectId);
                        }
                    }
                },(int)(duration * 1000f)+100);
            }

            // globalcooldown never appears on the HUD. The HUD entry is replaced on every cast,
            // refreshes included, so the shown timer restarts. On the server this sends a packet,
            // and on the client it edits the local HUD directly.
            if (effectedEntity is EntityPlayer && !effectId.Equals(ESpellNames.globalcooldown.ToString()))
            {
                AttemptBuffListRemoveAndAdd(effectedEntity, effectId, duration);
                // The start notice is sent only for a fresh effect, never for a refresh, and never
                // for ids in NoEffectMessages.
                if (!isRefreshing)
                {
                    if (effectedEntity.World.Side.IsServer() && !NoEffectMessages.Contains(effectId))
                    {
                        SendPlayerMessage(effectedEntity, "msg-world-startspelleffect-" + effectId);
                    }
                }
            }
        }
        
        /// <summary>
        /// Requires the fields set by ApplyStatusEffect. Each stat is set under effectCode, which
        /// replaces any earlier value under that code instead of adding to it, so a refresh does
        /// not stack the modifier.
        /// </summary>
        public void ApplyEffectStats()
        {
            bool shouldRecheckMaxHealth = false;

            foreach (KeyValuePair<string,float> effectStat in effectedStats)
            {
                effectedEntity.Stats.Set(effectStat.Key, effectCode, effectStat.Value, false);
                if (effectStat.Key.Equals(EPlayerStats.maxhealthExtraPoints.ToString()))
                {
                    shouldRecheckMaxHealth = true;
                }
            }

            // Changing the maxhealthExtraPoints stat does not refresh the entity's
            // max health by itself, so refresh it here.
            if (shouldRecheckMaxHealth)
            {
                UpdateHealthAfterMaximumHealthStatChange(effectedEntity);
            }
        }

        /// <summary>
        /// Full removal, used by callers outside the timer path. Stats are stripped under the code
        /// dravolor-&lt;id&gt;, collected into a set from two sources so a stat listed in
        /// both is removed only once: the spell's configured buff stats and any saved infinite stat
        /// keys on the entity. A null entity or blank id does nothing. Removing an effect that is
        /// not active still clears stray state and, for players on the server, still sends the stop
        /// notice.
        /// </summary>
        public void RemoveEffect(Entity entityIn, string effectIdIn)
        {
            if (entityIn == null || string.IsNullOrWhiteSpace(effectIdIn))
            {
                return;
            }

            // Remove known effect stats first.
            HashSet<string> statsToRemove = new HashSet<string>();

            if (DravoLor.SpellBuffStats.TryGetValue(effectIdIn, out Dictionary<string, float> spellStats))
            {
                foreach (KeyValuePair<string, float> statEntry in spellStats)
                {
                    statsToRemove.Add(statEntry.Key);
                }
            }

            // The flag key infiniteeffect-<id> has no -stat- part, so this prefix picks up only
            // saved stat values and never the infinite flag itself.
            string statPrefix = "infiniteeffect-" + effectIdIn + "-stat-";

            // Materialized with ToList because the same keys are removed from WatchedAttributes
            // further down.
            List<string> infiniteStatKeys = entityIn.WatchedAttributes.Keys
                .Where(key => key.StartsWith(statPrefix))
                .ToList();

            foreach (string key in infiniteStatKeys)
            {
                // Removing the prefix leaves the stat name, so infiniteeffect-E-stat-S gives S; an
                // empty remainder is skipped.
                string statName = key.Substring(statPrefix.Length);

                if (!string.IsNullOrWhiteSpace(statName))
                {
                    statsToRemove.Add(statName);
                }
            }

            foreach (string stat in statsToRemove)
            {
                entityIn.Stats.Remove(stat, "dravolor-" + effectIdIn);
            }

            // Run effect-specific cleanup before clearing state.
            RunSpecificEffectCleanup(entityIn, effectIdIn);

            // Then remove the saved per-effect stat backups.
            foreach (string key in infiniteStatKeys)
            {
                entityIn.WatchedAttributes.RemoveAttribute(key);
                entityIn.WatchedAttributes.MarkPathDirty(key);
            }

            // Clears the active, expiration and infinite flags and any legacy attribute. After
            // this, IsEffectActive reports false and any pending expiry timer for this id does
            // nothing.
            ClearEffectState(entityIn, effectIdIn);

            // AttemptBuffListRemoveOnly returns on the client by itself, so only the server sends
            // the HUD removal.
            if (entityIn is EntityPlayer)
            {
                AttemptBuffListRemoveOnly(entityIn, effectIdIn);
            }

            if (entityIn is EntityPlayer &&
                !effectIdIn.Equals(ESpellNames.globalcooldown.ToString()) &&
                    entityIn.World.Side.IsServer() &&
                    !NoEffectMessages.Contains(effectIdIn))
            {
                SendPlayerMessage(entityIn, "msg-world-stopspelleffect-" + effectIdIn);
            }
        }

        // Used when a higher tier buff replaces a lower tier buff.
        // Unlike normal removal, this does not send the stop message to the player.
        private void RemoveReplacedEffect(Entity entity, string effectId)
        {
            if (entity == null || string.IsNullOrWhiteSpace(effectId))
            {
                return;
            }

            // Unlike RemoveEffect, only the spell's configured buff stats are stripped; saved
            // infinite stat keys are neither read nor removed here.
            if (DravoLor.SpellBuffStats.TryGetValue(effectId, out Dictionary<string, float> spellStats))
            {
                foreach (KeyValuePair<string, float> statEntry in spellStats)
                {
                    entity.Stats.Remove(statEntry.Key, "dravolor-" + effectId);
                }
            }

            RunSpecificEffectCleanup(entity, effectId);
            ClearEffectState(entity, effectId);

            if (entity is EntityPlayer && entity.World.Side.IsServer())
            {
                AttemptBuffListRemoveOnly(entity, effectId);
            }
        }

        /// <summary>
        /// Drops every watched-attribute marker for the effect, so that neither the flag system nor
        /// the legacy fallback in IsEffectActive still sees it. Stat modifiers are not touched
        /// here, which is why callers strip them first.
        /// </summary>
        private void ClearEffectState(Entity entity, string effectId)
        {
            if (entity == null || string.IsNullOrWhiteSpace(effectId))
            {
                return;
            }

            // New status effect helper keys.
            RemoveEffectActiveState(entity, effectId);
            RemoveEffectExpiration(entity, effectId);
            RemoveEffectInfiniteState(entity, effectId);

            // Legacy effect attribute.
            // This preserves the old "effect exists if key exists" behavior.
            IAttribute legacyAttribute = entity.WatchedAttributes.GetAttribute(effectId);

            if (legacyAttribute == null)
            {
                return;
            }

            // Legacy timed effects used a stored callback ID for shutdown.
            if (legacyAttribute is LongAttribute)
            {
                // A stored nonzero long is taken as a callback id and unregistered so the old
                // timer cannot fire after removal; zero means no callback was stored.
                long callbackId = entity.WatchedAttributes.GetLong(effectId, 0);

                if (callbackId != 0 && entity.World != null)
                {
                    entity.World.UnregisterCallback(callbackId);
                }
            }

            // Each removal is followed by MarkPathDirty so the change is synced to clients
            // watching the entity.
            entity.WatchedAttributes.RemoveAttribute(effectId);
            entity.WatchedAttributes.MarkPathDirty(effectId);
        }

        // Removes all temporary particle effects from the given entity.
        public void ClearAllTemporaryParticleEffects(Entity entity)
        {
            // Only ids in FullSpellDictionary are visited, so particle flags stored under any
            // other id remain. RemoveTemporaryParticleEffect returns on the client, so this method
            // has an effect only on the server.
            if (entity == null || entity.World == null)
            {
                return;
            }

            // Copy keys first because RemoveTemporaryParticleEffect removes attributes.
            List<string> spellIds = DravoLor.FullSpellDictionary.Keys.ToList();

            foreach (string spellId in spellIds)
            {
                RemoveTemporaryParticleEffect(entity, spellId);
            }
        }

        /********************************************************/
        /* Status effect helpers                                */
        /********************************************************/

        public string GetEffectActiveKey(string effectId)
        {
            // Public so other code can build the same key. Changing the prefix would leave flags
            // already stored on entities unread.
            return "effectactive-" + effectId;
        }

        private void SetEffectActive(Entity entity, string effectId, bool isActive)
        {
            if (entity == null || string.IsNullOrWhiteSpace(effectId))
            {
                return;
            }

            string key = GetEffectActiveKey(effectId);

            // Activation stores a true bool, while deactivation removes the key entirely instead
            // of storing false, so HasEffectActiveState falls back to its false default.
            if (isActive)
            {
                entity.WatchedAttributes.SetBool(key, true);
                entity.WatchedAttributes.MarkPathDirty(key);
            }
            else
            {
                RemoveEffectActiveState(entity, effectId);
            }
        }

        /// <summary>
        /// Returns without change when the entity has no world; the infinite-flag remover checks
        /// only the entity and the id.
        /// </summary>
        private void RemoveEffectActiveState(Entity entity, string effectId)
        {
            if (entity == null || entity.World == null || string.IsNullOrWhiteSpace(effectId))
            {
                return;
            }

            string key = GetEffectActiveKey(effectId);

            if (entity.WatchedAttributes.HasAttribute(key))
            {
                entity.WatchedAttributes.RemoveAttribute(key);
                entity.WatchedAttributes.MarkPathDirty(key);
            }
        }

        private bool HasEffectActiveState(Entity entity, string effectId)
        {
            if (entity == null || string.IsNullOrWhiteSpace(effectId))
            {
                return false;
            }

            // Reads only the flag and does no expiry check, which lets the expiry timer still act
            // on a flag whose time has already passed.
            return entity.WatchedAttributes.GetBool(GetEffectActiveKey(effectId), false);
        }

        /// <summary>
        /// The active flag decides first and is then qualified: an infinite effect is always
        /// active, the client trusts the flag, and a timed spell on the server is active only while
        /// time remains. Without the flag, spells of the timed or infinite type count as inactive,
        /// and any other id counts as active if a bare attribute with its name exists. For example,
        /// a timed effect 50 ms past its timestamp, whose timer has not run yet, reads false on the
        /// server and true on a client.
        /// </summary>
        public bool IsEffectActive(Entity entity, string effectId)
        {
            if (entity == null || entity.World == null || string.IsNullOrWhiteSpace(effectId))
            {
                return false;
            }

            if (HasEffectActiveState(entity, effectId))
            {
                // Infinite effects stay active until they are removed.
                if (IsEffectInfinite(entity, effectId))
                {
                    return true;
                }

                // The server is the authority for expiration; the client trusts the active state.
                if (entity.World.Side.IsClient())
                {
                    return true;
                }

                // A flag set for an id that is not a timed spell, or not in the spell dictionary
                // at all, counts as active with no time limit here.
                if (UsesTimestampExpiration(entity, effectId))
                {
                    return GetEffectRemainingMilliseconds(entity, effectId) > 0;
                }

                return true;
            }

            // Timed and infinite skill effects read only the active-state system.
            if (UsesPersistentEffectState(effectId))
            {
                return false;
            }

            // Fallback: legacy support keeps the old "attribute exists = effect exists" layer.
            return entity.WatchedAttributes.HasAttribute(effectId);
        }

        /// <summary>
        /// Ids missing from FullSpellDictionary return false, so they stay on the legacy attribute
        /// check in IsEffectActive.
        /// </summary>
        public bool UsesPersistentEffectState(string effectId)
        {
            if (!DravoLor.FullSpellDictionary.TryGetValue(effectId, out SpellBase spell))
            {
                return false;
            }

            return spell.BuffDurationType == EnumBuffDurationType.timed ||
                   spell.BuffDurationType == EnumBuffDurationType.infinite;
        }

        /********
        *Expiration*
        ********/
        private string GetEffectExpirationKey(string effectId)
        {
            return "effectexpiration-" + effectId;
        }

        /// <summary>
        /// The duration in seconds is turned into milliseconds and added to the world clock, so a
        /// negative value stores a time already in the past. The id itself is not validated here.
        /// </summary>
        public void SetEffectExpiration(Entity entity, string effectId, float durationSeconds)
        {
            if (entity == null || entity.World == null)
            {
                return;
            }

            // Store an absolute world timestamp for when the effect expires.
            long expirationMs = entity.World.ElapsedMilliseconds + (long)(durationSeconds * 1000f);

            string key = GetEffectExpirationKey(effectId);

            entity.WatchedAttributes.SetLong(key, expirationMs);
            entity.WatchedAttributes.MarkPathDirty(key);
        }

        /// <summary>
        /// Returns 0 when there is no world, no key, or a stored value of 0 or less, and clamps
        /// overdue effects to 0. For example, a stored 62500 at clock 60000 gives 2500.
        /// </summary>
        public long GetEffectRemainingMilliseconds(Entity entity, string effectId)
        {
            if (entity == null || entity.World == null)
            {
                return 0;
            }

            string key = GetEffectExpirationKey(effectId);

            long expirationMs = entity.WatchedAttributes.GetLong(key, 0L);

            if (expirationMs <= 0)
            {
                return 0;
            }

            return Math.Max(0, expirationMs - entity.World.ElapsedMilliseconds);
        }

        /// <summary>
        /// A null entity or blank id counts as expired. Infinite effects, and effects not on
        /// timestamp expiry, are never reported as expired, which leaves them to explicit removal
        /// or the legacy callback path.
        /// </summary>
        public bool IsEffectExpired(Entity entity, string effectId)
        {
            if (entity == null || entity.World == null || string.IsNullOrWhiteSpace(effectId))
            {
                return true;
            }

            if (IsEffectInfinite(entity, effectId))
            {
                return false;
            }

            if (!UsesTimestampExpiration(entity, effectId))
            {
                // Non-timestamp effects still use the old callback/attribute behavior.
                return false;
            }

            return GetEffectRemainingMilliseconds(entity, effectId) <= 0;
        }

        /// <summary>
        /// Leaves absent keys alone, so no needless dirty mark is raised when there was nothing to
        /// remove.
        /// </summary>
        public void RemoveEffectExpiration(Entity entity, string effectId)
        {
            if (entity == null || entity.World == null || string.IsNullOrWhiteSpace(effectId))
            {
                return;
            }

            string key = GetEffectExpirationKey(effectId);

            if (entity.WatchedAttributes.HasAttribute(key))
            {
                entity.WatchedAttributes.RemoveAttribute(key);
                entity.WatchedAttributes.MarkPathDirty(key);
            }
        }

        /// <summary>
        /// True only for ids in FullSpellDictionary whose duration type is timed and that carry no
        /// infinite flag on this entity, so a timed spell cast as infinite switches to flag-only
        /// tracking.
        /// </summary>
        public bool UsesTimestampExpiration(Entity entity, string effectId)
        {
            if (entity == null || string.IsNullOrWhiteSpace(effectId))
            {
                return false;
            }

            if (!DravoLor.FullSpellDictionary.TryGetValue(effectId, out SpellBase spell))
            {
                return false;
            }

            // Infinite effects use stored state, not expiration.
            if (IsEffectInfinite(entity, effectId))
            {
                return false;
            }

            // Timed effects use the stored expiration timestamp.
            if (spell.BuffDurationType == EnumBuffDurationType.timed)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Client-side counterpart for an expiry noticed locally. It strips the spell's configured
        /// stats and runs the per-effect cleanup, but does not clear any of the effect's
        /// watched-attribute state.
        /// </summary>
        public void RunClientEffectExpirationCleanup(Entity entity, string effectId)
        {
            if (entity == null || entity.World == null || !entity.World.Side.IsClient())
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(effectId))
            {
                return;
            }

            if (DravoLor.SpellBuffStats.TryGetValue(effectId, out Dictionary<string, float> spellStats))
            {
                foreach (KeyValuePair<string, float> statEntry in spellStats)
                {
                    entity.Stats.Remove(statEntry.Key, "dravolor-" + effectId);
                }
            }

            RunSpecificEffectCleanup(entity, effectId);
        }

        /********
        *Infinite Storage*
        ********/
        public bool IsEffectInfinite(Entity entity, string effectId)
        {
            if (entity == null || string.IsNullOrWhiteSpace(effectId))
            {
                return false;
            }

            // Reads the infiniteeffect-<id> flag; a missing key means false.
            return entity.WatchedAttributes.GetBool(GetInfiniteEffectKey(effectId), false);
        }

        private void SetEffectInfinite(Entity entity, string effectId, bool isInfinite)
        {
            if (entity == null || string.IsNullOrWhiteSpace(effectId))
            {
                return;
            }

            string key = GetInfiniteEffectKey(effectId);

            if (isInfinite)
            {
                entity.WatchedAttributes.SetBool(key, true);
                entity.WatchedAttributes.MarkPathDirty(key);
            }
            else
            {
                RemoveEffectInfiniteState(entity, effectId);
            }
        }

        private void RemoveEffectInfiniteState(Entity entity, string effectId)
        {
            if (entity == null || string.IsNullOrWhiteSpace(effectId))
            {
                return;
            }

            string key = GetInfiniteEffectKey(effectId);

            if (entity.WatchedAttributes.HasAttribute(key))
            {
                entity.WatchedAttributes.RemoveAttribute(key);
                entity.WatchedAttributes.MarkPathDirty(key);
            }
        }

        /// <summary>
        /// Both names give infiniteeffect-&lt;id&gt;, and the saved stat keys extend that same
        /// prefix with -stat-&lt;stat&gt;.
        /// </summary>
        private string GetInfiniteEffectKey(string effectId)
        {
            return GetInfiniteEffectAttribute(effectId);
        }

        public string GetInfiniteEffectAttribute(string effectId)
        {
            return "infiniteeffect-" + effectId;
        }


        /// <summary>
        /// Reapplies saved stat values under the code dravolor-&lt;id&gt;, and only for ids
        /// flagged infinite on this entity.
        /// </summary>
        public void RestoreActiveInfiniteEffectStats(Entity entity, string effectId)
        {
            if (entity == null || string.IsNullOrWhiteSpace(effectId))
            {
                return;
            }

            if (!IsEffectInfinite(entity, effectId))
            {
                return;
            }

            // Health reduction status effects require special recalculation.
            // Do not blindly restore their saved stat values, or relog can cause
            // the target to stack reductions or drop to 1 max health.
            if (effectId.Equals(ESpellNames.souldivision.ToString()))
            {
                RecalculateHealthReductionEffects(entity);
                return;
            }
            
            // Saved keys have the form infiniteeffect-<id>-stat-<stat>; removing the prefix yields
            // the stat name, and an empty name is skipped.
            string statPrefix = "infiniteeffect-" + effectId + "-stat-";

            List<string> statKeys = entity.WatchedAttributes.Keys
                .Where(key => key.StartsWith(statPrefix))
                .ToList();

            bool shouldRecheckMaxHealth = false;

            foreach (string statKey in statKeys)
            {
                string statName = statKey.Substring(statPrefix.Length);

                if (string.IsNullOrWhiteSpace(statName))
                {
                    continue;
                }

                float savedValue = entity.WatchedAttributes.GetFloat(statKey, 0f);

                // Set replaces the value under this code, so running the restore twice does not
                // double the modifier.
                entity.Stats.Set(
                    statName,
                    "dravolor-" + effectId,
                    savedValue,
                    false
                );

                if (statName.Equals(EPlayerStats.maxhealthExtraPoints.ToString()))
                {
                    shouldRecheckMaxHealth = true;
                }
            }

            // Max health is refreshed once after all stats have been applied, not once per stat.
            if (shouldRecheckMaxHealth)
            {
                UpdateHealthAfterMaximumHealthStatChange(entity);
            }
        }
        
        /// <summary>
        /// Walks every known spell id and restores those that have both the active flag and the
        /// infinite flag; a flag for an id missing from FullSpellDictionary is never restored.
        /// </summary>
        public void RestoreAllActiveInfiniteEffectStats(EntityPlayer player)
        {
            if (player == null)
            {
                return;
            }

            List<string> spellIds = DravoLor.FullSpellDictionary.Keys.ToList();

            foreach (string spellId in spellIds)
            {
                if (!HasEffectActiveState(player, spellId))
                {
                    continue;
                }

                if (!IsEffectInfinite(player, spellId))
                {
                    continue;
                }

                RestoreActiveInfiniteEffectStats(player, spellId);
            }
        }

        private string GetInfiniteEffectStatKey(string effectId, string statName)
        {
            return "infiniteeffect-" + effectId + "-stat-" + statName;
        }

        /// <summary>
        /// A null dictionary saves nothing. Each value is marked dirty as it is written, so saved
        /// stats are synced with the rest of the entity's attributes.
        /// </summary>
        private void SaveInfiniteEffectStats(Entity entity, string effectId, Dictionary<string, float> effectStats)
        {
            if (entity == null || effectStats == null)
            {
                return;
            }

            foreach (KeyValuePair<string,float> effectStat in effectStats)
            {
                string key = GetInfiniteEffectStatKey(effectId, effectStat.Key);

                entity.WatchedAttributes.SetFloat(key, effectStat.Value);
                entity.WatchedAttributes.MarkPathDirty(key);
            }
        }

        /*******************************************************/
        /*******************************************************/
        //Run extra code for special effects with unique behavior//
        /*******************************************************/
        /*******************************************************/
        
        private void RunSpecificEffectApplication(Entity entity, string effectId)
        {
            // Runs only for a fresh application, never for a refresh, and is called from
            // TryToApplyStats after the stats are set but before the active flag is written.
            if (entity == null || string.IsNullOrWhiteSpace(effectId))
            {
                return;
            }

            // Mark the equipment slots dirty so they refresh with the agility change.
            if (effectId.Equals(ESpellNames.agility1.ToString()) ||
                effectId.Equals(ESpellNames.agility2.ToString()))
            {
                ApplyAgilityEquipmentDirty(entity);
            }
            
            // Run any effect-specific logic.
            if (effectId.Equals(ESpellNames.temperance1.ToString()))
            {
                // Order matters here: the heal is added first, and the recalculation then clamps
                // health to the new max. With health at 90 of 100 and a configured bonus of 20,
                // health ends at 100, not 110.
                ApplyTemperanceHealthBonus(entity);
                RecalculateHealthReductionEffects(entity);
            }
            
            if (effectId.Equals(ESpellNames.wither.ToString()) || effectId.Equals(ESpellNames.souldivision.ToString()))
            {
                // The id is passed as applying so it is counted even though its active flag is
                // written only after this hook returns.
                RecalculateHealthReductionEffects(entity, effectId);
            }
        }

        /// <summary>
        /// Shared by RemoveEffect, RemoveReplacedEffect, the expiry timer and the client cleanup,
        /// it undoes side effects that live outside the stat modifiers. Several branches can match
        /// one id.
        /// </summary>
        private void RunSpecificEffectCleanup(Entity entity, string effectId)
        {
            if (entity == null || string.IsNullOrWhiteSpace(effectId))
            {
                return;
            }

            if (effectId.Equals(ESpellNames.temperance1.ToString()))
            {
                // When temperance1 ends, this only rebuilds the wither and souldivision reduction
                // against the new max health; the heal added on application is not taken back.
                RecalculateHealthReductionEffects(entity);
            }

            if (effectId.Equals(ESpellNames.wither.ToString()) || effectId.Equals(ESpellNames.souldivision.ToString()))
            {
                // The ending id is passed as removing so it is left out even while its active flag
                // is still set, because callers clear state only after this cleanup.
                RecalculateHealthReductionEffects(entity, null, effectId);
            }

            // Clear the absorbed health pool of the barrier.
            if (effectId.Equals(ESpellNames.barrier1.ToString()) || effectId.Equals(ESpellNames.barrier2.ToString()))
            {
                entity.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier_rm", 0);
                entity.WatchedAttributes.MarkPathDirty("entitybehavior-spell-healthbarrier_rm");
            }
            
            if (effectId.Equals(ESpellNames.agility1.ToString()) ||
                effectId.Equals(ESpellNames.agility2.ToString()))
            {
                ApplyAgilityEquipmentDirty(entity);
            }

            if (effectId.Equals(ESpellNames.fly1.ToString()))
            {
                // Flight is ended by turning off free movement, resetting the move speed
                // multiplier to 1 and clearing the flying control, each only where the world data
                // or controls exist.
                if (entity is EntityPlayer flightPlayer)
                {
                    if (flightPlayer.Player?.WorldData != null)
                    {
                        flightPlayer.Player.WorldData.FreeMove = false;
                        flightPlayer.Player.WorldData.MoveSpeedMultiplier = 1f;
                    }

                    if (flightPlayer.Controls != null)
                    {
                        flightPlayer.Controls.IsFlying = false;
                    }
                }
            }

            // Contains matches every id that includes swiftness, not only swiftness1 and
            // swiftness2.
            if (effectId.Contains("swiftness"))
            {
                if (entity is EntityPlayer cleanupPlayer)
                {
                    // Remove the swiftness walk speed modifiers and refresh the cached walk speed.
                    cleanupPlayer.Stats.Remove(EPlayerStats.walkspeed.ToString(), "dravolor");
                    cleanupPlayer.Stats.Remove(EPlayerStats.walkspeed.ToString(), effectId);
                    cleanupPlayer.walkSpeed = cleanupPlayer.Stats.GetBlended(EPlayerStats.walkspeed.ToString());
                }
            }
        }

        /// <summary>
        /// Marks each non-empty slot at the listed inventory indexes dirty, and does nothing for
        /// non-players or entities without the player inventory behavior. The first three indexes
        /// are checked in all cases, the rest only when index 31 is not null.
        /// </summary>
        private void ApplyAgilityEquipmentDirty(Entity entityIn)
        {
            if (!(entityIn is EntityPlayer player) || !entityIn.HasBehavior<EntityBehaviorPlayerInventory>())
            {
                return;
            }

            EntityBehaviorPlayerInventory inventory = entityIn.GetBehavior<EntityBehaviorPlayerInventory>();

            if (inventory == null)
            {
                return;
            }

            if (!inventory.Inventory[12].Empty)
            {
                inventory.Inventory[12].MarkDirty();
            }

            if (!inventory.Inventory[13].Empty)
            {
                inventory.Inventory[13].MarkDirty();
            }

            if (!inventory.Inventory[14].Empty)
            {
                inventory.Inventory[14].MarkDirty();
            }

            if (inventory != null && inventory.Inventory[31] != null)
            {
                if (!inventory.Inventory[31].Empty)
                {
                    inventory.Inventory[31].MarkDirty();
                }

                if (!inventory.Inventory[32].Empty)
                {
                    inventory.Inventory[32].MarkDirty();
                }

                if (!inventory.Inventory[33].Empty)
                {
                    inventory.Inventory[33].MarkDirty();
                }

                if (!inventory.Inventory[23].Empty)
                {
                    inventory.Inventory[23].MarkDirty();
                }

                if (!inventory.Inventory[24].Empty)
                {
                    inventory.Inventory[24].MarkDirty();
                }

                if (!inventory.Inventory[25].Empty)
                {
                    inventory.Inventory[25].MarkDirty();
                }

                if (!inventory.Inventory[15].Empty)
                {
                    inventory.Inventory[15].MarkDirty();
                }

                if (!inventory.Inventory[16].Empty)
                {
                    inventory.Inventory[16].MarkDirty();
                }

                if (!inventory.Inventory[17].Empty)
                {
                    inventory.Inventory[17].MarkDirty();
                }

                if (!inventory.Inventory[34].Empty)
                {
                    inventory.Inventory[34].MarkDirty();
                }

                if (!inventory.Inventory[35].Empty)
                {
                    inventory.Inventory[35].MarkDirty();
                }

                if (!inventory.Inventory[36].Empty)
                {
                    inventory.Inventory[36].MarkDirty();
                }

                if (!inventory.Inventory[26].Empty)
                {
                    inventory.Inventory[26].MarkDirty();
                }

                if (!inventory.Inventory[27].Empty)
                {
                    inventory.Inventory[27].MarkDirty();
                }

                if (!inventory.Inventory[28].Empty)
                {
                    inventory.Inventory[28].MarkDirty();
                }

                if (!inventory.Inventory[18].Empty)
                {
                    inventory.Inventory[18].MarkDirty();
                }

                if (!inventory.Inventory[19].Empty)
                {
                    inventory.Inventory[19].MarkDirty();
                }

                if (!inventory.Inventory[20].Empty)
                {
                    inventory.Inventory[20].MarkDirty();
                }

                if (!inventory.Inventory[37].Empty)
                {
                    inventory.Inventory[37].MarkDirty();
                }

                if (!inventory.Inventory[38].Empty)
                {
                    inventory.Inventory[38].MarkDirty();
                }

                if (!inventory.Inventory[29].Empty)
                {
                    inventory.Inventory[29].MarkDirty();
                }

                if (!inventory.Inventory[30].Empty)
                {
                    inventory.Inventory[30].MarkDirty();
                }
                
                if (!inventory.Inventory[21].Empty)
                {
                    inventory.Inventory[21].MarkDirty();
                }

                if (!inventory.Inventory[22].Empty)
                {
                    inventory.Inventory[22].MarkDirty();
                }
            }
        }

        private void ApplyTemperanceHealthBonus(Entity entityIn)
        {
            // Adds the configured amount to current health with no clamp here; the recalculation
            // that follows in RunSpecificEffectApplication caps it at max health. Without a health
            // behavior nothing is healed.
            EntityBehaviorHealth health = entityIn.GetBehavior<EntityBehaviorHealth>();
            if (health == null)
            {
                return;
            }

            health.Health += DravoLor.configSpell.TEMPERANCE1_BASE_STATS;
            health.MarkDirty();
        }

        /********
        *Buffs List*
        ********/

        public void AttemptBuffListRemoveOnly(Entity effectedEntityIn, string effectIdIn)
        {
            // Server only: sends a removal packet for this id to the affected player alone. Calls
            // on the client, for non-players, or for a uid with no server player do nothing.
            if (!(effectedEntityIn is EntityPlayer effectedPlayer))
            {
                return;
            }

            if (!effectedEntityIn.World.Side.IsServer())
            {
                return;
            }

            if (!(effectedEntityIn.World.PlayerByUid(effectedPlayer.PlayerUID) is IServerPlayer serverPlayer))
            {
                return;
            }

            // The helper broadcasts to every player but the listed ones.
            RMHelpers.SendPacketPlayerBuffListRemoveOnly(
                effectedEntityIn.World,
                serverPlayer.PlayerUID,
                effectIdIn,
                effectedEntityIn.World.AllOnlinePlayers.OfType<IServerPlayer>().Where(p => p != serverPlayer).ToArray()
            );
        }
        
        public void AttemptBuffListRemoveAndAdd(Entity effectedEntityIn, string effectIdIn, float durationIn)
        {
            // Replaces this player's HUD entry for the id. On the client it edits
            // HudPlayerBuffListRM.Current directly, and on the server it sends a packet to that
            // player only. A negative duration is shown as infinite.
            if (!(effectedEntityIn is EntityPlayer player) || effectedEntityIn.World == null)
            {
                return;
            }

            if (effectedEntityIn.World.Side.IsClient())
            {
                HudPlayerBuffListRM HUD = HudPlayerBuffListRM.Current;

                if (HUD == null)
                {
                    return;
                }

                // Refresh any existing buff for this player first, so correct times are presented.
                if (HUD.BuffList.ContainsKey(effectIdIn))
                {
                    // The list is keyed by effect id only, so the assignment below replaces
                    // whatever entry holds this id.
                    if (HUD.BuffList[effectIdIn].EffectedPlayerID.Equals(player.PlayerUID))
                    {
                        HUD.BuffList.Remove(effectIdIn);
                    }
                }

                bool isInfinite = durationIn < 0;
                float renderedDuration = durationIn;
                float remainingDuration = durationIn;
                // Left at 0 for infinite buffs. For timed ones it becomes the local stop time, so
                // clock 20000 and 7.5 s give 27500.
                long expirationMs = 0;

                if (isInfinite)
                {
                    // Negative duration is the hud's infinite effect sign.
                    renderedDuration = -1f;
                    remainingDuration = -1f;
                }
                else
                {
                    // Local timestamp at which the hud stops displaying this buff.
                    expirationMs = effectedEntityIn.World.ElapsedMilliseconds + (long)(durationIn * 1000f);
                }

                HUD.BuffList[effectIdIn] = new BuffTimersRM(
                    effectIdIn,
                    renderedDuration,
                    remainingDuration,
                    player.PlayerUID,
                    expirationMs
                );

                // Flags the HUD for a redraw so the changed list is shown.
                HUD.MarkBuffHudDirty();
            }
            else if (effectedEntityIn.World.Side.IsServer())
            {
                if (!(effectedEntityIn.World.PlayerByUid(player.PlayerUID) is IServerPlayer serverPlayer))
                {
                    return;
                }

                RMHelpers.SendPacketPlayerBuffListRemoveAndAdd(
                    effectedEntityIn.World,
                    serverPlayer.PlayerUID,
                    effectIdIn,
                    durationIn,
                    effectedEntityIn.World.AllOnlinePlayers.OfType<IServerPlayer>().Where(p => p != serverPlayer).ToArray()
                );
            }
        }

        public void AttemptBuffListClearWholeList(Entity effectedEntityIn)
        {
            // Server only: sends a whole-list clear packet to the caster alone; the other players
            // are the ones the broadcast leaves out.
            if (!(effectedEntityIn is EntityPlayer) || !effectedEntityIn.World.Side.IsServer())
            {
                return;
            }

            IServerPlayer casterPlayer = effectedEntityIn.World?.PlayerByUid((effectedEntityIn as EntityPlayer).PlayerUID) as IServerPlayer;
            ICoreServerAPI serverAPI = effectedEntityIn.Api as ICoreServerAPI;
            
            List<IServerPlayer> otherList = serverAPI.Server.Players.ToList();
            foreach (IServerPlayer effectedOtherPlayer in effectedEntityIn.Api.World.AllOnlinePlayers)
            {
                if (otherList.Contains(casterPlayer))
                {
                    otherList.Remove(casterPlayer);
                }
            }

            IServerPlayer[] otherPlayers = otherList.ToArray();
            
            RMHelpers.SendPacketPlayerBuffListClearWholeList(effectedEntityIn.World, otherPlayers);
        }

        public void RefreshBuffForOtherPlayers(Entity entityIn, string effectIdIn, float durationIn)
        {
            // Server only: tells the caster to replace its HUD entry for the buff, keyed by the
            // caster's uid; the other players are the ones the broadcast leaves out.
            if (!(entityIn is EntityPlayer caster))
            {
                return;
            }

            if (entityIn.World == null || !entityIn.World.Side.IsServer())
            {
                return;
            }

            if (!(entityIn.World.PlayerByUid(caster.PlayerUID) is IServerPlayer casterPlayer))
            {
                return;
            }

            if (!(entityIn.Api is ICoreServerAPI serverAPI))
            {
                return;
            }

            // Copied into a list so the caster can be taken out without touching the server's own
            // collection; this happens once any listed player is in the Playing state.
            List<IServerPlayer> otherList = serverAPI.Server.Players.ToList();

            // Leave the caster out of the players the broadcast skips.
            foreach (IServerPlayer otherPlayer in serverAPI.Server.Players)
            {
                if (otherPlayer.ConnectionState == EnumClientState.Playing && otherList.Contains(casterPlayer))
                {
                    otherList.Remove(casterPlayer);
                }
            }
            IServerPlayer[] otherPlayers = otherList.ToArray();

            RMHelpers.SendPacketPlayerBuffListRemoveAndAdd(
                entityIn.World,
                casterPlayer.PlayerUID,
                effectIdIn,
                durationIn,
                otherPlayers
            );
        }
        
        public void RefreshBuffForCompanion(Entity entityIn, string effectIdIn, float durationIn)
        {
            // Server only: sends the buff id and duration for a companion entity, while any other
            // entity type does nothing.
            if (!(entityIn is EntityCompanionRM companion))
            {
                return;
            }

            if (entityIn.World == null || !entityIn.World.Side.IsServer())
            {
                return;
            }

            RMHelpers.SendPacketCompanionBuffAddOrRefresh(
                entityIn.World,
                companion,
                effectIdIn,
                durationIn
            );
        }

        public void SyncHudBuff(EntityPlayer player, string effectName, float timer)
        {
            // Client only. A timer of 0 or less removes this player's entry, so here a negative
            // value means removal rather than infinite as in AttemptBuffListRemoveAndAdd; a
            // positive timer replaces the entry with that many seconds.
            if (player == null || player.World == null || player.World.Side != EnumAppSide.Client)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(effectName))
            {
                return;
            }

            HudPlayerBuffListRM HUD = HudPlayerBuffListRM.Current;

            if (HUD == null)
            {
                return;
            }

            if (timer <= 0f)
            {
                if (HUD.BuffList.TryGetValue(effectName, out BuffTimersRM activeBuffTimer) &&
                    activeBuffTimer.EffectedPlayerID.Equals(player.PlayerUID))
                {
                    HUD.BuffList.Remove(effectName);
                    HUD.MarkBuffHudDirty();
                }
            }
            else
            {
                AttemptBuffListRemoveAndAdd(player, effectName, timer);
            }
        }

        private string GetParticleEffectActiveKey(string effectId)
        {
            // Particle effects use their own key prefixes, separate from the status effect keys,
            // so the two systems never clash for the same spell id.
            return "particleeffectactive-" + effectId;
        }

        private string GetParticleEffectExpirationKey(string effectId)
        {
            return "particleeffectexpiration-" + effectId;
        }

        // Starts a temporary particle attribute effect.
        public void StartTemporaryParticleEffect(Entity entity, string effectId, float durationSeconds)
        {
            // Durations of zero or less are ignored and the client returns early. A start stores
            // an absolute expiry, so clock 10000 and 2.5 s give 12500, sets the active flag and
            // schedules removal. Starting again while active only moves the expiry, and the
            // earlier timer then reschedules itself instead of removing the effect.
            if (entity == null || entity.World == null || string.IsNullOrWhiteSpace(effectId) || durationSeconds <= 0)
            {
                return;
            }

            if (entity.World.Side.IsClient())
            {
                return;
            }

            long remainingMilliseconds = (long)(durationSeconds * 1000f);
            long durationEndMs = entity.World.ElapsedMilliseconds + remainingMilliseconds;

            string expirationKey = GetParticleEffectExpirationKey(effectId);
            string activeKey = GetParticleEffectActiveKey(effectId);

            // Store when this particle effect should expire and mark it as active.
            entity.WatchedAttributes.SetLong(expirationKey, durationEndMs);
            entity.WatchedAttributes.MarkPathDirty(expirationKey);
            entity.WatchedAttributes.SetBool(activeKey, true);
            entity.WatchedAttributes.MarkPathDirty(activeKey);

            ScheduleTemporaryParticleEffectRemoval(entity, effectId, remainingMilliseconds);
        }

        // Removes a temporary particle effect and its stored data.
        public void RemoveTemporaryParticleEffect(Entity entity, string effectId)
        {
            if (entity == null || entity.World == null || string.IsNullOrWhiteSpace(effectId))
            {
                return;
            }

            // Server only; calls on the client change nothing.
            if (entity.World.Side.IsClient())
            {
                return;
            }

            string activeKey = GetParticleEffectActiveKey(effectId);

            if (entity.WatchedAttributes.HasAttribute(activeKey))
            {
                entity.WatchedAttributes.RemoveAttribute(activeKey);
                entity.WatchedAttributes.MarkPathDirty(activeKey);
            }

            string expirationKey = GetParticleEffectExpirationKey(effectId);

            if (entity.WatchedAttributes.HasAttribute(expirationKey))
            {
                entity.WatchedAttributes.RemoveAttribute(expirationKey);
                entity.WatchedAttributes.MarkPathDirty(expirationKey);
            }
        }

        // Returns true if the given temporary particle effect should still be active.
        public bool IsTemporaryParticleEffectActive(Entity entity, string effectId)
        {
            if (entity == null || entity.World == null || string.IsNullOrWhiteSpace(effectId))
            {
                return false;
            }

            string activeKey = GetParticleEffectActiveKey(effectId);

            if (!entity.WatchedAttributes.GetBool(activeKey, false))
            {
                return false;
            }

            // Clients rely on the synced flag, and only the server compares the timestamp, so a
            // read on the server can remove an overdue effect's attributes.
            if (entity.World.Side.IsClient())
            {
                return true;
            }

            string expirationKey = GetParticleEffectExpirationKey(effectId);
            long expirationMs = entity.WatchedAttributes.GetLong(expirationKey, 0L);

            // An expiry equal to the current clock already counts as expired, and a missing expiry
            // reads as 0 and is removed too.
            if (expirationMs <= entity.World.ElapsedMilliseconds)
            {
                RemoveTemporaryParticleEffect(entity, effectId);
                return false;
            }

            return true;
        }

        // Converts temporary particle effects into remaining-duration timers before unload.
        public void SaveTemporaryParticleEffectsForUnload(Entity entity)
        {
            if (entity == null || entity.World == null || entity.World.Side.IsClient())
            {
                return;
            }

            List<string> spellIds = DravoLor.FullSpellDictionary.Keys.ToList();

            foreach (string spellId in spellIds)
            {
                string activeKey = GetParticleEffectActiveKey(spellId);

                if (!entity.WatchedAttributes.GetBool(activeKey, false))
                {
                    continue;
                }

                string expirationKey = GetParticleEffectExpirationKey(spellId);

                long expirationMs = entity.WatchedAttributes.GetLong(expirationKey, 0L);
                // For example, expiry 30000 at clock 25500 leaves 4500, which replaces the
                // absolute timestamp. From here on the stored value is a duration, so
                // RestoreTemporaryParticleEffects has to run before anything reads it as a time
                // again.
                long remainingMs = Math.Max(0L, expirationMs - entity.World.ElapsedMilliseconds);

                if (remainingMs <= 0)
                {
                    RemoveTemporaryParticleEffect(entity, spellId);
                    continue;
                }

                // Store the remaining time in watched attributes so it is saved with the entity.
                entity.WatchedAttributes.SetLong(expirationKey, remainingMs);
                entity.WatchedAttributes.MarkPathDirty(expirationKey);
            }
        }

        // Removes expired temporary particle effects.
        public void CleanupExpiredTemporaryParticleEffects(Entity entity)
        {
            if (entity == null || entity.World == null || entity.World.Side.IsClient())
            {
                return;
            }

            List<string> spellIds = DravoLor.FullSpellDictionary.Keys.ToList();

            foreach (string spellId in spellIds)
            {
                string activeKey = GetParticleEffectActiveKey(spellId);

                if (!entity.WatchedAttributes.GetBool(activeKey, false))
                {
                    continue;
                }

                string expirationKey = GetParticleEffectExpirationKey(spellId);
                long expirationMs = entity.WatchedAttributes.GetLong(expirationKey, 0L);

                // A missing expiry reads as 0 and so counts as expired, which removes an active
                // flag that has no timestamp.
                if (expirationMs <= entity.World.ElapsedMilliseconds)
                {
                    RemoveTemporaryParticleEffect(entity, spellId);
                }
            }
        }


        /* *******************/
        /* Unique code */
        /* *******************/
        public void ResetAllTempStats(Entity entity, string effectCode)
        {
            // Removes the modifier under effectCode from every stat category on the entity, then
            // marks the health behavior dirty.
            foreach (KeyValuePair<string, EntityFloatStats> stat in entity.Stats)
            {
                entity.Stats.Remove(stat.Key, effectCode);
            }
            
            EntityBehaviorHealth health = entity.GetBehavior<EntityBehaviorHealth>();
            if (health != null)
            {
                health.MarkDirty();
            }
        }
        
        public void ResetAllTempBuffs(Entity entity, string effectCode)
        {
            // For every ESpellNames value, removes the entity-watchedattributes-spelleffect-<name>
            // attribute and its -magictierspellpower companion; the status flags written by
            // ApplyStatusEffect are not among these keys. For players, flight is switched off as
            // well.
            foreach (ESpellNames eSpell in Enum.GetValues(typeof(ESpellNames)))
            {
                if (entity.WatchedAttributes.HasAttribute("entity-watchedattributes-spelleffect-" + eSpell))
                {
                    entity.WatchedAttributes.RemoveAttribute("entity-watchedattributes-spelleffect-" + eSpell);
                }

                if (entity.WatchedAttributes.HasAttribute("entity-watchedattributes-spelleffect-" + eSpell + "-magictierspellpower"))
                {
                    entity.WatchedAttributes.RemoveAttribute("entity-watchedattributes-spelleffect-" + eSpell + "-magictierspellpower");
                }
            }
            
            if (entity is EntityPlayer player)
            {
                // Always clear the flight state, so the player does not stay flying
                // after the buffs are reset.
                if (player.Player?.WorldData != null)
                {
                    player.Player.WorldData.FreeMove = false;
                    player.Player.WorldData.MoveSpeedMultiplier = 1.0f;
                }

                if (player.Controls != null)
                {
                    player.Controls.IsFlying = false;
                }
            }
        }

        public void ResetAllAttrListeners(Entity entity, string callbackCode, string listenerCode)
        {
            // Keys are matched by substring, and a key containing both codes takes the callback
            // branch. They are copied with ToList because attributes are removed during the loop.
            // A nonzero long is deleted (a listener id is unregistered first, a callback id is
            // not), a stored 0 is kept, and a value that is not a long is deleted through the
            // InvalidCastException branch.
            foreach (string key in entity.WatchedAttributes.Keys.ToList())
            {
                if (key.Contains(callbackCode))
                {
                    try
                    {
                        long callbackId = entity.WatchedAttributes.GetLong(key, 0);

                        if (callbackId != 0)
                        {
                            entity.WatchedAttributes.RemoveAttribute(key);
                        }
                    }
                    catch (System.InvalidCastException)
                    {
                        entity.WatchedAttributes.RemoveAttribute(key);
                    }
                }
                else if (key.Contains(listenerCode))
                {
                    try
                    {
                        long listenerId = entity.WatchedAttributes.GetLong(key, 0);

                        if (listenerId != 0)
                        {
                            entity.World.UnregisterGameTickListener(listenerId);
                            entity.WatchedAttributes.RemoveAttribute(key);
                        }
                    }
                    catch (System.InvalidCastException)
                    {
                        entity.WatchedAttributes.RemoveAttribute(key);
                    }
                }
            }
        }

        public void ResetAllAttrListenersBuffs(Entity entity, string callbackCode)
        {
            // Same as the callback half of ResetAllAttrListeners: matching id attributes are
            // deleted without unregistering their callbacks.
            foreach (string key in entity.WatchedAttributes.Keys.ToList())
            {
                if (key.Contains(callbackCode))
                {
                    try
                    {
                        long callbackId = entity.WatchedAttributes.GetLong(key, 0);

                        if (callbackId != 0)
                        {
                            entity.WatchedAttributes.RemoveAttribute(key);
                        }
                    }
                    catch (System.InvalidCastException)
                    {
                        entity.WatchedAttributes.RemoveAttribute(key);
                    }
                }
            }
        }

        public bool ResetAllListeners(Entity entity, string callbackCode, string listenerCode)
        {
            // Like ResetAllAttrListeners, but each nonzero callback or tick listener is
            // unregistered before its key is removed. Returns true if at least one registered id
            // was found, so one nonzero callback key plus one zero listener key gives true; keys
            // holding 0 are left in place.
            bool blocked = false;
            foreach (string key in entity.WatchedAttributes.Keys.ToList())
            {
                if (key.Contains(callbackCode))
                {
                    try
                    {
                        long callbackId = entity.WatchedAttributes.GetLong(key, 0);

                        if (callbackId != 0)
                        {
                            blocked = true;
                            entity.World.UnregisterCallback(callbackId);
                            entity.WatchedAttributes.RemoveAttribute(key);
                        }
                    }
                    catch (System.InvalidCastException)
                    {
                        entity.WatchedAttributes.RemoveAttribute(key);
                    }
                }
                else if (key.Contains(listenerCode))
                {
                    try
                    {
                        long listenerId = entity.WatchedAttributes.GetLong(key, 0);

                        if (listenerId != 0)
                        {
                            blocked = true;
                            entity.World.UnregisterGameTickListener(listenerId);
                            entity.WatchedAttributes.RemoveAttribute(key);
                        }
                    }
                    catch (System.InvalidCastException)
                    {
                        entity.WatchedAttributes.RemoveAttribute(key);
                    }
                }
            }
            return blocked;
        }
        
        // Sends localized notifications about effects to the player.
        #region Messaging Players and removing timed buff code
        private IServerPlayer GetServerPlayer(Entity entity)
        {
            // Returns null for non-players, on the client, without a world, or when the uid has no
            // server player, which makes every message helper that uses it do nothing in those
            // cases.
            if (!(entity is EntityPlayer player))
            {
                return null;
            }

            if (entity.World == null || entity.World.Side.IsClient())
            {
                return null;
            }

            return entity.World.PlayerByUid(player.PlayerUID) as IServerPlayer;
        }

        private void SendPlayerMessage(Entity entity, string langKey)
        {
            // The text comes from the dravolor: language domain, such as
            // msg-world-startspelleffect-<id>, and goes to this player alone as a notification in
            // the general chat group.
            IServerPlayer serverPlayer = GetServerPlayer(entity);

            if (serverPlayer == null)
            {
                return;
            }

            serverPlayer.SendMessage(
                GlobalConstants.GeneralChatGroup,
                Lang.Get("dravolor:" + langKey),
                EnumChatType.Notification
            );
        }
        #endregion

        /* *******************/
        /* TEMPORARY PARTICLE EFFECT (PARTICLE ATTRIBUTES) SAVING/UNLOADING LOGIC */
        /* *******************/

        // Restores all active temporary particle effects based on their saved remaining duration.
        public void RestoreTemporaryParticleEffects(Entity entity)
        {
            if (entity == null || entity.World == null || entity.World.Side.IsClient())
            {
                return;
            }

            List<string> spellIds = DravoLor.FullSpellDictionary.Keys.ToList();

            foreach (string spellId in spellIds)
            {
                string activeKey = GetParticleEffectActiveKey(spellId);

                if (!entity.WatchedAttributes.GetBool(activeKey, false))
                {
                    continue;
                }

                string expirationKey = GetParticleEffectExpirationKey(spellId);
                // Here the stored value is the remaining duration written by
                // SaveTemporaryParticleEffectsForUnload. StartTemporaryParticleEffect turns it
                // back into an absolute timestamp, so 4500 at clock 1000 becomes 5500.
                long remainingMs = entity.WatchedAttributes.GetLong(expirationKey, 0L);

                if (remainingMs <= 0)
                {
                    RemoveTemporaryParticleEffect(entity, spellId);
                    continue;
                }

                float remainingSeconds = remainingMs / 1000f;
                StartTemporaryParticleEffect(entity, spellId, remainingSeconds);
            }
        }
        
        // Schedules the removal of a temporary particle effect, rescheduling it
        // when the stored expiration has been extended in the meantime.
        private void ScheduleTemporaryParticleEffectRemoval(Entity entity, string effectId, long remainingMilliseconds)
        {
            if (entity == null || entity.World == null || entity.World.Side.IsClient() || string.IsNullOrWhiteSpace(effectId))
            {
                return;
            }

            if (remainingMilliseconds <= 0)
            {
                return;
            }

            string expirationKey = GetParticleEffectExpirationKey(effectId);

            entity.World.RegisterCallback(_ =>
            {
                if (entity == null || entity.World == null)
                {
                    return;
                }

                // Read when the timer fires, not when it was set, so a restart that moved the
                // expiry later is honored. Started at clock 0 for 5 s, the timer fires at 5100. If
                // the effect was restarted at 3000 for 5 s, expiry is now 8000, so the timer
                // reschedules for 2900 ms. A missing key reads 0 and the effect is removed.
                long currentExpirationMs = entity.WatchedAttributes.GetLong(expirationKey, 0L);

                if (entity.World.ElapsedMilliseconds < currentExpirationMs)
                {
                    long retryMs = currentExpirationMs - entity.World.ElapsedMilliseconds;
                    ScheduleTemporaryParticleEffectRemoval(entity, effectId, retryMs);
                    return;
                }

                RemoveTemporaryParticleEffect(entity, effectId);

            }, (int)remainingMilliseconds + 100);
        }
        
        /********
        *Custom Code*
        ********/
        // Refreshes the entity's cached max health after maxhealthExtraPoints was modified directly.
        private void UpdateHealthAfterMaximumHealthStatChange(Entity entityIn)
        {
            EntityBehaviorHealth ebh = entityIn.GetBehavior<EntityBehaviorHealth>();
            
            if (ebh == null)
            {
                return;
            }
            ebh.UpdateMaxHealth();
            if (ebh.Health > ebh.MaxHealth) // Keep health within the valid range.
            {
                ebh.Health = ebh.MaxHealth;
            }

            // Health is also raised to at least 1, so this refresh never leaves the entity at 0
            // health or below.
            if (ebh.Health < 1)
            {
                ebh.Health = 1;
            }    
            
            ebh.MarkDirty();
        }

        /* *******************/
        /* HEALTH REDUCTION STATUS EFFECT HELPERS */
        /* *******************/
        
        public float GetSoulDivisionMaxHealthReductionPercent()
        {
            // Returned as a fraction; RecalculateHealthReductionEffects multiplies max health by
            // one minus this value.
            return 0.25f;
        }

        public float GetWitherMaxHealthReductionPercent()
        {
            return 0.25f;
        }

        // Recalculates max health reductions for simultaneous Wither and Soul Division.
        // This prevents stacking duplicate reductions or dropping the target to 1 max health.
        // Wither takes away 25% of max health and soul division takes 25% of the remainder,
        // which totals a 43.75% decrease in max health for entities affected by both.
        private void RecalculateHealthReductionEffects(Entity entityIn, string applyingEffectId = null, string removingEffectId = null)
        {
            if (entityIn == null)
            {
                return;
            }

            EntityBehaviorHealth health = entityIn.GetBehavior<EntityBehaviorHealth>();

            if (health == null)
            {
                return;
            }

            string statAdd = EPlayerStats.maxhealthExtraPoints.ToString();
            string healthReductionCode = "dravolor-healthreduction";

            // Always rebuild the combined reduction from scratch
            entityIn.Stats.Remove(statAdd, healthReductionCode);
            // Modifiers under the per-spell codes are stripped too, so after this runs only the
            // combined code ever carries the reduction.
            entityIn.Stats.Remove(statAdd, "dravolor-" + ESpellNames.wither.ToString());
            entityIn.Stats.Remove(statAdd, "dravolor-" + ESpellNames.souldivision.ToString());

            // Max health is recomputed with no reduction in place, so the percentages apply to the
            // current base including all other active stat modifiers.
            health.UpdateMaxHealth();
            float baseMaxHealthAfterStats = health.MaxHealth;

            // When the caller has just applied a fresh effect, its active state may not
            // be set yet. Treat that newly applied effect as active for this recalculation.
            bool witherActiveOrApplying =
                IsEffectActive(entityIn, ESpellNames.wither.ToString()) ||
                ESpellNames.wither.ToString().Equals(applyingEffectId);

            bool soulDivisionActiveOrApplying =
                IsEffectActive(entityIn, ESpellNames.souldivision.ToString()) ||
                ESpellNames.souldivision.ToString().Equals(applyingEffectId);

            // Prevent the just-ending effect from being counted again during recalculation.
            if (ESpellNames.wither.ToString().Equals(removingEffectId))
            {
                witherActiveOrApplying = false;
            }

            if (ESpellNames.souldivision.ToString().Equals(removingEffectId))
            {
                soulDivisionActiveOrApplying = false;
            }

            float maxRemainingMultiplier = 1f;

            if (witherActiveOrApplying)
            {
                maxRemainingMultiplier *= (1f - GetWitherMaxHealthReductionPercent());
            }

            if (soulDivisionActiveOrApplying)
            {
                maxRemainingMultiplier *= (1f - GetSoulDivisionMaxHealthReductionPercent());
            }

            // Never allow the reductions to reduce max health below 1.
            float targetMaxHealth = Math.Max(1f, baseMaxHealthAfterStats * maxRemainingMultiplier);
            // For example, base 80 with both effects active gives 80 × 0.75 × 0.75 = 45, so 35 is
            // removed. Base 1.2 with both gives 0.675, which is raised to 1, so only 0.2 is
            // removed. A base below 1 gives a negative amount and no modifier is set.
            float totalReductionAmount = baseMaxHealthAfterStats - targetMaxHealth;

            if (totalReductionAmount > 0f)
            {
                // Negative value means reduce max health.
                entityIn.Stats.Set(statAdd, healthReductionCode, -totalReductionAmount, false);
            }

            // Important: actually refresh the entity's cached max health.
            UpdateHealthAfterMaximumHealthStatChange(entityIn);
        }
    }
}
