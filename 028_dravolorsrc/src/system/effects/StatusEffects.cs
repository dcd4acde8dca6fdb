using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using dravolor.src.system.enums.spells;
using dravolor.src.client;

namespace dravolor.src.system.effects
{
    public class StatusEffects
    {
        //Global variables that are passed between methods in this class for tracking purposes
        private Entity effectedEntity;
        /// <summary>
        /// ResetTempStats reads these fields when its timer fires, so a pending timer acts on
        /// whatever the last call on this instance stored here.
        /// </summary>
        private Dictionary<string, float> effectedList;
        private string effectCode;
        private string effectId;

        /// <summary>
        /// Entry point for a timed effect. The order matters: tier conflicts first, then a recast
        /// of the same id, then exclusive pairs, and only then are stats applied. Every early
        /// return skips TryToApplyStats, so nothing is applied and no timer or watched attribute is
        /// created.
        /// </summary>
        public void TemporaryEntityPlayerStats(Entity entity, Dictionary<string, float> effectList, string code, float duration, string id)
        {
            // These four fields must be set before anything below runs, because the helper methods
            // and the delayed reset read them rather than taking parameters.
            this.effectedEntity = entity;
            this.effectedList = effectList;
            this.effectCode = code;
            this.effectId = id;

            // The last character of the id is its tier digit. For "swiftness2" the name is
            // "swiftness" and the level is "2". The id must hold at least one character or
            // Substring throws. An id whose last character is not 0 to 3 skips all four tier
            // checks below.
            string effectIdName = effectId.Substring(0, (effectId.Length - 1));
            string effectIdLvl = effectId.Substring((effectId.Length - 1), 1);




            /**====== 
             * FIRST
             * CHECK IF A HIGHER TIER VERSION OF THIS SPELL IS ALREADY ACTIVE 
             * ========**/

            if (effectIdLvl.Equals("0"))
            {
                // Tier 0 is the lowest, so any active tier 1, 2 or 3 of the same name blocks it.
                string effectIdLvl1 = (effectIdName + "1");
                string effectIdLvl2 = (effectIdName + "2");
                string effectIdLvl3 = (effectIdName + "3");
                // A watched attribute named after a tier id marks that tier as active. Its long
                // value is the callback id of its reset timer.
                if (effectedEntity.WatchedAttributes.HasAttribute(effectIdLvl1) || effectedEntity.WatchedAttributes.HasAttribute(effectIdLvl2) || effectedEntity.WatchedAttributes.HasAttribute(effectIdLvl3))
                {
                    // The chat notice goes only to players and only on the server. Creatures are
                    // blocked silently.
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        // This assumes the server can resolve the player's UID to an
                        // IServerPlayer.
                        IServerPlayer serverPlayerHigherTier = effectedEntity.World.PlayerByUid((effectedEntity as EntityPlayer).PlayerUID) as IServerPlayer;
                        serverPlayerHigherTier.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-astrongerversionofthisbuffisalreadyactive"), EnumChatType.OwnMessage);
                    }
                    // Returning here leaves the active higher tier and its timer untouched.
                    return; //If a higher tier of the same effect is already ongoing, don't pass go, just return
                }
            }



            /**====== 
             * SECOND
             * CHECK IF A LOWER LEVEL SPELL IS ALREADY ACTIVE 
             * ========**/

            if (effectIdLvl.Equals("1"))
            {
                // Tier 1 is blocked by tiers 2 and 3 but replaces tier 0.
                string effectIdLvl2 = (effectIdName + "2");
                string effectIdLvl3 = (effectIdName + "3");
                //Check if levels 2 OR 3 is active and we are level 1
                if (effectedEntity.WatchedAttributes.HasAttribute(effectIdLvl2) || effectedEntity.WatchedAttributes.HasAttribute(effectIdLvl3))
                {
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        IServerPlayer serverPlayerHigherTier = effectedEntity.World.PlayerByUid((effectedEntity as EntityPlayer).PlayerUID) as IServerPlayer;
                        // Same refusal message as for tier 0, sent only to a player on the server.
                        serverPlayerHigherTier.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-astrongerversionofthisbuffisalreadyactive"), EnumChatType.OwnMessage);
                    }
                    return; //If a higher tier of the same effect is already ongoing, don't pass go, just return
                }
                else
                {
                    // Replacing a lower tier: cancel its timer first, then drop its attribute,
                    // then take it off the buff list. Its stats are not reverted here. That is
                    // left to the new tier's Stats.Set, which overwrites the modifier if both
                    // tiers share the same effect code.
                    string effectIdLvl0 = (effectIdName + "0");
                    if (effectedEntity.WatchedAttributes.HasAttribute(effectIdLvl0))
                    {
                        //We're level 1 and level zero is active. Removal of the lvl0.
                        long effectIdLvl0Long = effectedEntity.WatchedAttributes.GetLong(effectIdLvl0, 0);
                        //Cancel the level 0 timer
                        effectedEntity.World.UnregisterCallback(effectIdLvl0Long);
                        //Remove the previous watched attribute so it can restart
                        effectedEntity.WatchedAttributes.RemoveAttribute(effectIdLvl0);
                        //Do the server buff list remove
                        if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                        {
                            // Called only on the server, because AttemptBuffListRemoveOnly sends
                            // packets to other clients.
                            AttemptBuffListRemoveOnly(effectedEntity, effectIdLvl0);
                        }
                    }
                }
            }


            /**====== 
             * THIRD
             * CHECK IF A LOWER LEVEL SPELL IS ALREADY ACTIVE 
             * ========**/

            if (effectIdLvl.Equals("2"))
            {



                //Check if level 3 is active and we are level 2
                string effectIdLvl3 = (effectIdName + "3");
                // Tier 2 is blocked only by tier 3 and replaces tiers 0 and 1.
                if (effectedEntity.WatchedAttributes.HasAttribute(effectIdLvl3))
                {
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        IServerPlayer serverPlayerHigherTier = effectedEntity.World.PlayerByUid((effectedEntity as EntityPlayer).PlayerUID) as IServerPlayer;
                        // Same refusal message as the lower tiers, sent only to a player on the
                        // server.
                        serverPlayerHigherTier.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-astrongerversionofthisbuffisalreadyactive"), EnumChatType.OwnMessage);
                    }
                    return; //If a higher tier of the same effect is already ongoing, don't pass go, just return
                }
                else
                {
                    string effectIdLvl0 = (effectIdName + "0");
                    // Tiers 0 and 1 are each checked on their own, so both are cleared if both
                    // happen to be active.
                    string effectIdLvl1 = (effectIdName + "1");

                    //Check if lvl 0 is in our watchedAttributeTree and see if we can do cleanup
                    if (effectedEntity.WatchedAttributes.HasAttribute(effectIdLvl0))
                    {
                        //We're level 2 and level zero is active. Removal of the lvl0.
                        long effectIdLvl0Long = effectedEntity.WatchedAttributes.GetLong(effectIdLvl0, 0);
                        //Cancel the level 0 timer
                        effectedEntity.World.UnregisterCallback(effectIdLvl0Long);
                        //Remove the previous watched attribute so it can restart
                        effectedEntity.WatchedAttributes.RemoveAttribute(effectIdLvl0);
                        //Do the server buff list remove
                        if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                        {
                            // Server-only buff list removal for the replaced tier 0.
                            AttemptBuffListRemoveOnly(effectedEntity, effectIdLvl0);
                        }
                    }
                    //Check if lvl 1 is in our watchedAttributeTree and see if we can do cleanup
                    if (effectedEntity.WatchedAttributes.HasAttribute(effectIdLvl1))
                    {
                        //We're level 2 and level 1 is active. Removal of the lvl 1.
                        long effectIdLvl1Long = effectedEntity.WatchedAttributes.GetLong(effectIdLvl1, 0);
                        //Cancel the level 1 timer
                        effectedEntity.World.UnregisterCallback(effectIdLvl1Long);
                        //Remove the previous watched attribute so it can restart
                        effectedEntity.WatchedAttributes.RemoveAttribute(effectIdLvl1);
                        //Do the server buff list remove
                        if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                        {
                            // Server-only buff list removal for the replaced tier 1.
                            AttemptBuffListRemoveOnly(effectedEntity, effectIdLvl1);
                        }
                    }
                }
            }

            /**====== 
             * FOURTH
             * CHECK IF A LOWER LEVEL SPELL IS ALREADY ACTIVE 
             * ========**/

            if (effectIdLvl.Equals("3"))
            {
                // Tier 3 is the highest, so it is never blocked and clears every lower tier that
                // is active.
                string effectIdLvl0 = (effectIdName + "0");
                string effectIdLvl1 = (effectIdName + "1");
                string effectIdLvl2 = (effectIdName + "2");

                //Check if lvl 0 is in our watchedAttributeTree and see if we can do cleanup
                if (effectedEntity.WatchedAttributes.HasAttribute(effectIdLvl0))
                {
                    //We're level 3 and level zero is active. Removal of the lvl0.
                    long effectIdLvl0Long = effectedEntity.WatchedAttributes.GetLong(effectIdLvl0, 0);
                    //Cancel the level 0 timer
                    effectedEntity.World.UnregisterCallback(effectIdLvl0Long);
                    //Remove the previous watched attribute so it can restart
                    effectedEntity.WatchedAttributes.RemoveAttribute(effectIdLvl0);
                    //Do the server buff list remove
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        // Server-only buff list removal for the replaced tier 0.
                        AttemptBuffListRemoveOnly(effectedEntity, effectIdLvl0);
                    }
                }
                //Check if lvl 1 is in our watchedAttributeTree and see if we can do cleanup
                if (effectedEntity.WatchedAttributes.HasAttribute(effectIdLvl1))
                {
                    //We're level 3 and level 1 is active. Removal of the lvl 1.
                    long effectIdLvl1Long = effectedEntity.WatchedAttributes.GetLong(effectIdLvl1, 0);
                    //Cancel the level 1 timer
                    effectedEntity.World.UnregisterCallback(effectIdLvl1Long);
                    //Remove the previous watched attribute so it can restart
                    effectedEntity.WatchedAttributes.RemoveAttribute(effectIdLvl1);
                    //Do the server buff list remove
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        // Server-only buff list removal for the replaced tier 1.
                        AttemptBuffListRemoveOnly(effectedEntity, effectIdLvl1);
                    }
                }
                //Check if lvl 2 is in our watchedAttributeTree and see if we can do cleanup
                if (effectedEntity.WatchedAttributes.HasAttribute(effectIdLvl2))
                {
                    //We're level 3 and level 2 is active. Removal of the lvl 2.
                    long effectIdLvl1Long = effectedEntity.WatchedAttributes.GetLong(effectIdLvl2, 0);
                    //Cancel the level 2 timer
                    effectedEntity.World.UnregisterCallback(effectIdLvl1Long);
                    //Remove the previous watched attribute so it can restart
                    effectedEntity.WatchedAttributes.RemoveAttribute(effectIdLvl2);
                    //Do the server buff list remove
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        // Server-only buff list removal for the replaced tier 2.
                        AttemptBuffListRemoveOnly(effectedEntity, effectIdLvl2);
                    }
                }
            }



            /**==========
             * TIMER RESET
             * This will handle resetting the status effect timer if the player uses the same spell again
             * ===========**/

            //Do we already have the status effect? If yes, reset it, else, continue normally.
            if (effectedEntity.WatchedAttributes.HasAttribute(effectId))
            {
                //The status effect is already on the entity
                //Grab our timer that was saved so we can cancel it
                long effectIdLong = effectedEntity.WatchedAttributes.GetLong(effectId, 0);
                //Cancel the ticker
                effectedEntity.World.UnregisterCallback(effectIdLong);
                //Remove the previous watched attribute so it can restart
                effectedEntity.WatchedAttributes.RemoveAttribute(effectId);
                // Runs on both sides. On the client this refreshes the local HUD entry, and on the
                // server it tells other clients.
                if (effectedEntity is EntityPlayer)
                {
                    //Ensure this status effect is currently on our clients buff list. If yes, remove it. If no then its already removed
                    AttemptBuffListRemoveAndAdd(effectedEntity, effectId, duration);
                }

            }


            /**==========
             * VELOCITY / SWIFTNESS BREAKER
             * These two spell effects are exclusive by class; so if we reset one, we should remove the other.
             * ===========**/
            if (effectId.Equals(ESpellNames.swiftness1.ToString()) || effectId.Equals(ESpellNames.swiftness2.ToString()))
            {
                // Swiftness and velocity exclude each other. Casting either swiftness tier ends
                // velocity1 at once, without waiting for its timer.
                if (effectedEntity.WatchedAttributes.HasAttribute(ESpellNames.velocity1.ToString()))
                {
                    // Cancel the timer before removing the attribute, because the attribute is the
                    // only place the callback id is kept.
                    long effectIdLong = effectedEntity.WatchedAttributes.GetLong(ESpellNames.velocity1.ToString(), 0);
                    effectedEntity.World.UnregisterCallback(effectIdLong);
                    effectedEntity.WatchedAttributes.RemoveAttribute(ESpellNames.velocity1.ToString());

                    // Server-only removal of velocity1 from the other clients' buff lists.
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        // Velocity's stats are not reverted here.
                        AttemptBuffListRemoveOnly(effectedEntity, ESpellNames.velocity1.ToString());
                    }

                    // Tells the caster that velocity ended because of the new swiftness.
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        // This assumes the server can resolve the player's UID to an
                        // IServerPlayer.
                        IServerPlayer serverPlayerHigherTier = effectedEntity.World.PlayerByUid((effectedEntity as EntityPlayer).PlayerUID) as IServerPlayer;
                        serverPlayerHigherTier.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-spelleffectworeoff-velocity"), EnumChatType.OwnMessage);
                    }
                }
            }

            // The mirror case: velocity1 ends both swiftness tiers, each checked and cleared on
            // its own.
            if (effectId.Equals(ESpellNames.velocity1.ToString()))
            {
                // Clear swiftness1 if it is active when velocity1 is cast.
                if (effectedEntity.WatchedAttributes.HasAttribute(ESpellNames.swiftness1.ToString()))
                {
                    // Cancel the swiftness1 timer before its attribute, which holds the only copy
                    // of the callback id, is removed.
                    long effectIdLong = effectedEntity.WatchedAttributes.GetLong(ESpellNames.swiftness1.ToString(), 0);
                    effectedEntity.World.UnregisterCallback(effectIdLong);
                    effectedEntity.WatchedAttributes.RemoveAttribute(ESpellNames.swiftness1.ToString());

                    // Server-only removal of swiftness1 from the other clients' buff lists.
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        AttemptBuffListRemoveOnly(effectedEntity, ESpellNames.swiftness1.ToString());
                    }

                    // Tells the caster that swiftness ended because of velocity.
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        IServerPlayer serverPlayerHigherTier = effectedEntity.World.PlayerByUid((effectedEntity as EntityPlayer).PlayerUID) as IServerPlayer;
                        serverPlayerHigherTier.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-spelleffectworeoff-swiftness"), EnumChatType.OwnMessage);
                    }
                }

                // swiftness2 is handled the same way as swiftness1, independently.
                if (effectedEntity.WatchedAttributes.HasAttribute(ESpellNames.swiftness2.ToString()))
                {
                    // Cancel the swiftness2 timer before its attribute is removed.
                    long effectIdLong = effectedEntity.WatchedAttributes.GetLong(ESpellNames.swiftness2.ToString(), 0);
                    effectedEntity.World.UnregisterCallback(effectIdLong);
                    effectedEntity.WatchedAttributes.RemoveAttribute(ESpellNames.swiftness2.ToString());

                    // Server-only removal of swiftness2 from the other clients' buff lists.
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        AttemptBuffListRemoveOnly(effectedEntity, ESpellNames.swiftness2.ToString());
                    }

                    // Tells the caster that swiftness ended because of velocity.
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        IServerPlayer serverPlayerHigherTier = effectedEntity.World.PlayerByUid((effectedEntity as EntityPlayer).PlayerUID) as IServerPlayer;
                        serverPlayerHigherTier.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-spelleffectworeoff-swiftness"), EnumChatType.OwnMessage);
                    }
                }
            }


            /**==========
            * RIFTBLOOM TEA LOGIC
            * These spells should only affect the same statistics as their base counter parts in the same tier. 
            * If we ate ENCHANTED then we turn off the base spell, and if we eat the base, we turn off the enchanted spell.
            * ===========**/
            
            if (effectId.Equals(ESpellNames.enchantedriftbloomtea1.ToString() ))
            {
                // The enchanted tea replaces the base tea of the same tier.
                if(effectedEntity.WatchedAttributes.HasAttribute(ESpellNames.riftbloomtea1.ToString()))
                {
                    // Cancel the base tea's timer before its attribute is removed.
                    long effectIdLong = effectedEntity.WatchedAttributes.GetLong(ESpellNames.riftbloomtea1.ToString(), 0);
                    effectedEntity.World.UnregisterCallback(effectIdLong);
                    effectedEntity.WatchedAttributes.RemoveAttribute(ESpellNames.riftbloomtea1.ToString());

                    // Server-only removal of the base tea from the other clients' buff lists.
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        AttemptBuffListRemoveOnly(effectedEntity, ESpellNames.riftbloomtea1.ToString());
                    }
                }
            }
            // The base tea is refused while the enchanted tea of the same tier is active. This is
            // the reverse of the replacement above.
            if (effectId.Equals(ESpellNames.riftbloomtea1.ToString()))
            {
                // Only the enchanted tea of the same tier blocks the base tea.
                if (effectedEntity.WatchedAttributes.HasAttribute(ESpellNames.enchantedriftbloomtea1.ToString()))
                {
                    // The refusal notice goes only to a player on the server.
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        IServerPlayer serverPlayerHigherTier = effectedEntity.World.PlayerByUid((effectedEntity as EntityPlayer).PlayerUID) as IServerPlayer;
                        serverPlayerHigherTier.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-astrongerversionofthisbuffisalreadyactive"), EnumChatType.OwnMessage);
                    }
                    // Returning here leaves the enchanted tea and its timer in place.
                    return; //If a higher tier of the same effect is already ongoing, don't pass go, just return
                }
            }

            // Tier 2 follows the same rule: the enchanted tea replaces the base tea.
            if (effectId.Equals(ESpellNames.enchantedriftbloomtea2.ToString()))
            {
                // Only the base tea of the same tier is cleared.
                if (effectedEntity.WatchedAttributes.HasAttribute(ESpellNames.riftbloomtea2.ToString()))
                {
                    // Cancel the base tea's timer before its attribute is removed.
                    long effectIdLong = effectedEntity.WatchedAttributes.GetLong(ESpellNames.riftbloomtea2.ToString(), 0);
                    effectedEntity.World.UnregisterCallback(effectIdLong);
                    effectedEntity.WatchedAttributes.RemoveAttribute(ESpellNames.riftbloomtea2.ToString());

                    // Server-only removal of the base tea from the other clients' buff lists.
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        AttemptBuffListRemoveOnly(effectedEntity, ESpellNames.riftbloomtea2.ToString());
                    }
                }
            }
            // The tier 2 base tea is refused while the tier 2 enchanted tea is active.
            if (effectId.Equals(ESpellNames.riftbloomtea2.ToString()))
            {
                // Only the enchanted tea of the same tier blocks the base tea.
                if (effectedEntity.WatchedAttributes.HasAttribute(ESpellNames.enchantedriftbloomtea2.ToString()))
                {
                    // The refusal notice goes only to a player on the server.
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        IServerPlayer serverPlayerHigherTier = effectedEntity.World.PlayerByUid((effectedEntity as EntityPlayer).PlayerUID) as IServerPlayer;
                        serverPlayerHigherTier.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-astrongerversionofthisbuffisalreadyactive"), EnumChatType.OwnMessage);
                    }
                    // Returning here leaves the enchanted tea and its timer in place.
                    return; //If a higher tier of the same effect is already ongoing, don't pass go, just return
                }
            }

            // Tier 3 follows the same rule: the enchanted tea replaces the base tea.
            if (effectId.Equals(ESpellNames.enchantedriftbloomtea3.ToString()))
            {
                // Only the base tea of the same tier is cleared.
                if (effectedEntity.WatchedAttributes.HasAttribute(ESpellNames.riftbloomtea3.ToString()))
                {
                    // Cancel the base tea's timer before its attribute is removed.
                    long effectIdLong = effectedEntity.WatchedAttributes.GetLong(ESpellNames.riftbloomtea3.ToString(), 0);
                    effectedEntity.World.UnregisterCallback(effectIdLong);
                    effectedEntity.WatchedAttributes.RemoveAttribute(ESpellNames.riftbloomtea3.ToString());

                    // Server-only removal of the base tea from the other clients' buff lists.
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        AttemptBuffListRemoveOnly(effectedEntity, ESpellNames.riftbloomtea3.ToString());
                    }
                }
            }
            // The tier 3 base tea is refused while the tier 3 enchanted tea is active.
            if (effectId.Equals(ESpellNames.riftbloomtea3.ToString()))
            {
                // Only the enchanted tea of the same tier blocks the base tea.
                if (effectedEntity.WatchedAttributes.HasAttribute(ESpellNames.enchantedriftbloomtea3.ToString()))
                {
                    // The refusal notice goes only to a player on the server.
                    if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
                    {
                        IServerPlayer serverPlayerHigherTier = effectedEntity.World.PlayerByUid((effectedEntity as EntityPlayer).PlayerUID) as IServerPlayer;
                        serverPlayerHigherTier.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-astrongerversionofthisbuffisalreadyactive"), EnumChatType.OwnMessage);
                    }
                    // Returning here leaves the enchanted tea and its timer in place.
                    return; //If a higher tier of the same effect is already ongoing, don't pass go, just return
                }
            }



            // This point is reached only when no conflict check has returned.
            TryToApplyStats(duration);
        }//end of initial method

        /// <summary>
        /// Applies stats, announces the effect and schedules its reversal. Duration is in seconds.
        /// </summary>
        private void TryToApplyStats(float duration)
        {

            bool noIsClientFlag = true;

            //Only modify stats if there are stats to be modified (is more than 0)
            if (this.effectedList.Count > 0)
            {
                //Apply temporary buffs
                SetTempStats();
            }

            // The global cooldown returns before a timer is registered. It gets no watched
            // attribute here and no automatic ResetTempStats.
            if(effectId.Equals(ESpellNames.globalcooldown.ToString()))
            {
                return;
            }
            else
            {
                //Send message to effected player.(Only run once, hence the flag check)
                if (effectedEntity is EntityPlayer && noIsClientFlag)
                {
                    noIsClientFlag = false;

                    // This runs on both sides for players. It updates the local HUD on the client
                    // and broadcasts from the server.
                    AttemptBuffListRemoveAndAdd(effectedEntity, effectId, duration);
            
                    // The cast yields null on the client, so the start message is sent only where
                    // an IServerPlayer exists.
                    IServerPlayer serverPlayerStart = effectedEntity.World?.PlayerByUid((effectedEntity as EntityPlayer).PlayerUID) as IServerPlayer;

                    if(serverPlayerStart != null)
                    {
                        // The localization key is built from the id, so each effect id needs a
                        // matching "msg-world-startspelleffect-" entry.
                        serverPlayerStart.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-startspelleffect-" + effectId), EnumChatType.OwnMessage);
                    }
                }
            }

            
            //Start the reset timer. This will remove the temporary buffs when the effect wears off
            if (effectedEntity.World != null)
            {
                // The delay is in milliseconds. A duration of 30.5 gives 30500, and any fraction
                // of a millisecond is truncated.
                long tempStatListenerId = effectedEntity.World.RegisterCallback(ResetTempStats, (int)(duration * 1000));

                //Add the status on the entity so that we can check for it next time
                this.effectedEntity.WatchedAttributes.SetLong(effectId, tempStatListenerId);

            }

        }//end of TryToApplyStats

        /// <summary>
        /// Each key in effectedList is a stat name. effectCode is the modifier key under which the
        /// value is stored, so ResetStats must use the same code to remove it.
        /// </summary>
        public void SetTempStats()
        {
            //Loop over our list in effectedList
            foreach (KeyValuePair<string, float> effectItr in this.effectedList)
            {
                //Now add a temporary buff
                effectedEntity.Stats.Set(effectItr.Key, effectCode, (float)effectItr.Value);
            }

            // Temperance also adds a flat amount of current health on top of its stat modifiers.
            if (effectId.Equals(ESpellNames.temperance1.ToString()))
            {
                if (effectedEntity.HasBehavior<EntityBehaviorHealth>())
                {
                    EntityBehaviorHealth healthTree = effectedEntity.GetBehavior<EntityBehaviorHealth>();

                    // Health may exceed MaxHealth here. ResetStats later clamps it back down.
                    healthTree.Health = healthTree.Health + DravoLor.configSpell.TEMPERANCE1_BASE_STATS;

                    // MarkDirty syncs the changed health.
                    healthTree.MarkDirty();
                }
            }

          

        }//end of SetTempStats

        /// <summary>
        /// This is the signature RegisterCallback expects. dt is not used.
        /// </summary>
        public void ResetTempStats(float dt)
        {
            // All reverting is done in ResetStats, so the timer path and any direct call behave
            // the same way.
            ResetStats();

        }//end of ResetTempStats

        /// <summary>
        /// Reverts everything SetTempStats and the effect-specific branches changed, using the
        /// fields as they are when it runs.
        /// </summary>
        public void ResetStats()
        {
            
            //Loop over our list in effectedList
            foreach (KeyValuePair<string, float> effectItr in this.effectedList)
            {
                //Remove the temporary stats that exist with the given code identification
                effectedEntity.Stats.Remove(effectItr.Key, effectCode);
            }

            // The bonus health is not taken away. Health is only clamped to MaxHealth, which is
            // lower again once the stat modifiers are removed. Health at or below the maximum is
            // left as it is.
            if (effectId.Equals(ESpellNames.temperance1.ToString()))
            {
                if (effectedEntity.HasBehavior<EntityBehaviorHealth>())
                {
                    EntityBehaviorHealth healthTree = effectedEntity.GetBehavior<EntityBehaviorHealth>();

                    // Clamp only when current health is above the maximum.
                    if(healthTree.Health > healthTree.MaxHealth)
                    {
                        healthTree.Health = healthTree.MaxHealth;
                    }

                    // MarkDirty syncs the clamped health.
                    healthTree.MarkDirty();
                }
            }



            //If we had health barrier, then at the end of its duration, set its watched attribute to 0
            if (effectId.Equals(ESpellNames.barrier1.ToString()) || effectId.Equals(ESpellNames.barrier2.ToString()))
            {
                //At the end of the buffs duration, setting this attribute to zero will make it so that no damage is mitigated by the special damage models (i.e. clausiusDamageModel) in Healthbarrier.cs
                effectedEntity.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier_rm", 0);
                // Marking the path dirty is what sends the zeroed barrier value to clients.
                effectedEntity.WatchedAttributes.MarkPathDirty("entitybehavior-spell-healthbarrier_rm");
            }

            // Agility ends by marking occupied slots at these inventory indices dirty so they are
            // synced again after the stat modifiers are gone.
            if (effectId.Equals(ESpellNames.agility1.ToString()) || effectId.Equals(ESpellNames.agility2.ToString()))
            {
                // Only players carry the player inventory behavior handled here.
                if(effectedEntity is EntityPlayer)
                {
                    if (effectedEntity.HasBehavior<EntityBehaviorPlayerInventory>())
                    {
                        EntityBehaviorPlayerInventory behaviorPlayerTree = effectedEntity.GetBehavior<EntityBehaviorPlayerInventory>();
                        // The first group of slots is checked only against a null behavior, not
                        // against a null slot 31.
                        if (behaviorPlayerTree != null)
                        {
                            // "!slot?.Empty ?? true" is true for a null slot as well as a filled
                            // one. The null-conditional MarkDirty then does nothing for null.
                            if (!behaviorPlayerTree.Inventory[12]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[12]?.MarkDirty(); 
                            }
                            if (!behaviorPlayerTree.Inventory[13]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[13]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[14]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[14]?.MarkDirty();
                            }
                        }
                        // The later slots are touched only when slot 31 exists.
                        if (behaviorPlayerTree != null && behaviorPlayerTree.Inventory[31] != null)
                        {
 
                            
                            // Same pattern as above: null and filled slots both pass, and
                            // MarkDirty is a no-op on null.
                            if (!behaviorPlayerTree.Inventory[31]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[31]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[32]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[32]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[33]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[33]?.MarkDirty();
                            }

                            if (!behaviorPlayerTree.Inventory[23]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[23]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[24]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[24]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[25]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[25]?.MarkDirty();
                            }

                            if (!behaviorPlayerTree.Inventory[15]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[15]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[16]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[16]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[17]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[17]?.MarkDirty();
                            }

                            if (!behaviorPlayerTree.Inventory[34]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[34]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[35]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[35]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[36]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[36]?.MarkDirty();
                            }

                            if (!behaviorPlayerTree.Inventory[26]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[26]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[27]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[27]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[28]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[28]?.MarkDirty();
                            }

                            if (!behaviorPlayerTree.Inventory[18]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[18]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[19]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[19]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[20]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[20]?.MarkDirty();
                            }

                            if (!behaviorPlayerTree.Inventory[37]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[37]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[38]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[38]?.MarkDirty();
                            }

                            if (!behaviorPlayerTree.Inventory[29]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[29]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[30]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[30]?.MarkDirty();
                            }

                            if (!behaviorPlayerTree.Inventory[21]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[21]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[22]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[22]?.MarkDirty();
                            }

                        }
                    }
                    
                } 
            }

            /**FLIGHT HANDLING**/
            if(effectId.Equals(ESpellNames.fly1.ToString()))
            {

                // Flight is reverted only for players, since only they have WorldData.
                if (effectedEntity is EntityPlayer)
                {
                    //Set back FreeMove and isFlying to false. 
                    (effectedEntity as EntityPlayer).Player.WorldData.FreeMove = false;
                    (effectedEntity as EntityPlayer).Player.WorldData.EntityControls.IsFlying = false;

                    //If player was sprinting, then remove the 5x to his speed
                    (effectedEntity as EntityPlayer).Player.WorldData.MoveSpeedMultiplier = 1.0f;
                }

            }//end of fly role adjustments
           
        

            //Remove the status in the entity watchedattributes
            effectedEntity.WatchedAttributes.RemoveAttribute(effectId);

            //Take us off the buff list
            if (effectedEntity is EntityPlayer && effectedEntity.World.Side.IsServer())
            {
                // Server-only removal of the effect from the other clients' buff lists.
                AttemptBuffListRemoveOnly(effectedEntity, effectId);
            }

            //SWIFTNESS BUFF EXCEPTION - SWIFTNESS BUFF HAS NO EFFECT CHANGE IN THE VARIABLE WALKSPEED OF PLAYERINVENTORY BEHAVIOR.
            //ADDITIONALLY, THE stats object USES AN INT UPDATE AND A BOOL REMOVAL, WHICH CANNOT UPDATE THE PLAYER. BUT THE SUMMATED VALUE CAN BE CHECKED LATER
            //WITH A BLENDED CHECK AFTER THE REMOVAL. THIS WILL SET THE VARIABLE BACK TO ITS ORIGINAL VALUE AFTER THE SPELL'S DURATION HAS COMPLETED

            if (effectedEntity is EntityPlayer && effectId.Contains("swiftness") )
            {
                (effectedEntity as EntityPlayer).Stats.Set("walkspeed", effectCode, 0, false);
                (effectedEntity as EntityPlayer).walkSpeed = effectedEntity.Stats.GetBlended("walkspeed");
            }

            //Send message alerting player about spell effect coming to close
            if (effectedEntity is EntityPlayer && !effectId.Equals(ESpellNames.globalcooldown.ToString()) && effectedEntity.World.Side.IsServer())
            {
                // The end message goes only to the player, only on the server, and never for the
                // global cooldown.
                IServerPlayer serverPlayerEnd = effectedEntity.World.PlayerByUid((effectedEntity as EntityPlayer).PlayerUID) as IServerPlayer;
                // The localization key is built from the id, so each effect id needs a matching
                // "msg-world-stopspelleffect-" entry.
                serverPlayerEnd.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-stopspelleffect-" + effectId), EnumChatType.OwnMessage);
            }

        }//end of ResetStats

        /// <summary>
        /// Ends one effect right away from outside its timer. It takes the entity and id as
        /// parameters instead of the fields, and removes modifiers stored under the fixed code
        /// "dravolor", so it reverts only stats set with that code. It does not unregister
        /// the effect's callback.
        /// </summary>
        public void ResetStatsForSpecificSpell(Entity entityIn, string effectIdIn)
        {

            //First, get a list of all of the BASE spell stats
            IDictionary<string,float> baseSpellStats = new Dictionary<string, float>();
            // An id missing from SpellBuffStats leaves the dictionary empty, and no stats are
            // removed.
            if(DravoLor.SpellBuffStats.TryGetValue(effectIdIn, out Dictionary<string, float> statsList))
            {
                baseSpellStats = statsList;
            }

            if(baseSpellStats.Count > 0)
            {
                foreach (KeyValuePair<string, float> baseStat in baseSpellStats)
                {
                    // The modifier code here is fixed, not taken from effectCode.
                    entityIn.Stats.Remove(baseStat.Key, "dravolor");
                }
            }

            // Temperance clamps health to MaxHealth instead of subtracting the bonus.
            if (effectIdIn.Equals(ESpellNames.temperance1.ToString()))
            {
                if (entityIn.HasBehavior<EntityBehaviorHealth>())
                {
                    EntityBehaviorHealth healthTree = entityIn.GetBehavior<EntityBehaviorHealth>();


                    // Clamp only when current health is above the maximum.
                    if (healthTree.Health > healthTree.MaxHealth)
                    {
                        healthTree.Health = healthTree.MaxHealth;
                    }

                    // MarkDirty syncs the clamped health.
                    healthTree.MarkDirty();
                }
            }

            //If we had health barrier, then at the end of its duration, set its watched attribute to 0
            if (effectIdIn.Equals(ESpellNames.barrier1.ToString()) || effectIdIn.Equals(ESpellNames.barrier2.ToString()))
            {
                //At the end of the buffs duration, setting this attribute to zero will make it so that no damage is mitigated by the special damage models (i.e. clausiusDamageModel) in Healthbarrier.cs
                entityIn.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier_rm", 0);
                // Marking the path dirty sends the zeroed barrier value to clients.
                entityIn.WatchedAttributes.MarkPathDirty("entitybehavior-spell-healthbarrier_rm");
            }

            // Same slot refresh as in ResetStats, with the same null rules.
            if (effectIdIn.Equals(ESpellNames.agility1.ToString()) || effectIdIn.Equals(ESpellNames.agility2.ToString()))
            {
                // Only players carry the player inventory behavior handled here.
                if (entityIn is EntityPlayer)
                {
                    if (entityIn.HasBehavior<EntityBehaviorPlayerInventory>())
                    {
                        EntityBehaviorPlayerInventory behaviorPlayerTree = entityIn.GetBehavior<EntityBehaviorPlayerInventory>();
                        // The first group of slots is checked only against a null behavior.
                        if (behaviorPlayerTree != null)
                        {
                            // "!slot?.Empty ?? true" is true for a null slot as well as a filled
                            // one. The null-conditional MarkDirty then does nothing for null.
                            if (!behaviorPlayerTree.Inventory[12]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[12]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[13]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[13]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[14]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[14]?.MarkDirty();
                            }
                        }
                        // The later slots are touched only when slot 31 exists.
                        if (behaviorPlayerTree != null && behaviorPlayerTree.Inventory[31] != null)
                        {
                            // Same pattern as above: null and filled slots both pass, and
                            // MarkDirty is a no-op on null.
                            if (!behaviorPlayerTree.Inventory[31]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[31]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[32]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[32]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[33]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[33]?.MarkDirty();
                            }

                            if (!behaviorPlayerTree.Inventory[23]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[23]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[24]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[24]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[25]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[25]?.MarkDirty();
                            }

                            if (!behaviorPlayerTree.Inventory[15]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[15]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[16]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[16]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[17]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[17]?.MarkDirty();
                            }

                            if (!behaviorPlayerTree.Inventory[34]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[34]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[35]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[35]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[36]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[36]?.MarkDirty();
                            }

                            if (!behaviorPlayerTree.Inventory[26]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[26]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[27]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[27]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[28]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[28]?.MarkDirty();
                            }

                            if (!behaviorPlayerTree.Inventory[18]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[18]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[19]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[19]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[20]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[20]?.MarkDirty();
                            }

                            if (!behaviorPlayerTree.Inventory[37]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[37]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[38]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[38]?.MarkDirty();
                            }

                            if (!behaviorPlayerTree.Inventory[29]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[29]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[30]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[30]?.MarkDirty();
                            }

                            if (!behaviorPlayerTree.Inventory[21]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[21]?.MarkDirty();
                            }
                            if (!behaviorPlayerTree.Inventory[22]?.Empty ?? true)
                            {
                                behaviorPlayerTree.Inventory[22]?.MarkDirty();
                            }

                        }
                    }

                }
            }


            /**FLIGHT HANDLING**/
            if (effectIdIn.Equals(ESpellNames.fly1.ToString()))
            {

                // Flight is reverted only for players.
                if (entityIn is EntityPlayer)
                {
                    //Set back FreeMove and isFlying to false. 
                    (entityIn as EntityPlayer).Player.WorldData.FreeMove = false;
                    (entityIn as EntityPlayer).Player.WorldData.EntityControls.IsFlying = false;

                    //If player was sprinting, then remove the 5x to his speed
                    (entityIn as EntityPlayer).Player.WorldData.MoveSpeedMultiplier = 1.0f;
                }

            }//end of fly role adjustments



            //Remove the status in the entity watched attribute so that we can recast it
            entityIn.WatchedAttributes.RemoveAttribute(effectIdIn);

            //Take us off the buff list
            if (entityIn is EntityPlayer)
            {
                // Unlike ResetStats, this call is not gated on the server side here.
                // AttemptBuffListRemoveOnly checks the side itself and does nothing on the client.
                AttemptBuffListRemoveOnly(entityIn, effectIdIn);
            }

            //SWIFTNESS BUFF EXCEPTION - SWIFTNESS BUFF HAS NO EFFECT CHANGE IN THE VARIABLE WALKSPEED OF PLAYERINVENTORY BEHAVIOR.
            //ADDITIONALLY, THE stats object USES AN INT UPDATE AND A BOOL REMOVAL, WHICH CANNOT UPDATE THE PLAYER. BUT THE SUMMATED VALUE CAN BE CHECKED LATER
            //WITH A BLENDED CHECK AFTER THE REMOVAL. THIS WILL SET THE VARIABLE BACK TO ITS ORIGINAL VALUE AFTER THE SPELL'S DURATION HAS COMPLETED

            if (entityIn is EntityPlayer && effectIdIn.Contains("swiftness"))
            {
                (entityIn as EntityPlayer).Stats.Set("walkspeed", "dravolor", 0, false);
                (entityIn as EntityPlayer).walkSpeed = entityIn.Stats.GetBlended("walkspeed");
            }

            //Send message alerting player about spell effect coming to close
            if (entityIn is EntityPlayer && !effectIdIn.Equals(ESpellNames.globalcooldown.ToString()) && entityIn.World.Side.IsServer())
            {
                // The end message goes only to the player, only on the server, and never for the
                // global cooldown.
                IServerPlayer serverPlayerEnd = entityIn.World.PlayerByUid((entityIn as EntityPlayer).PlayerUID) as IServerPlayer;
                serverPlayerEnd.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-stopspelleffect-" + effectIdIn), EnumChatType.OwnMessage);
            }



        }//end of ResetStatsForSpecificSpell

        /// <summary>
        /// Removes the effectCode modifier from every stat the entity has, whichever effect set it.
        /// Timers and watched attributes are left alone.
        /// </summary>
        public void ResetAllTempStats(Entity entity, string effectCode)
        {
            //Loop over all of the entity's stats
            foreach (KeyValuePair<string, EntityFloatStats> effectItr in entity.Stats)
            {
                //Remove any temporary stats that exist with the given code identification
                entity.Stats.Remove(effectItr.Key, effectCode);
            }

            // The health behavior may be absent on some entities, hence the null check before
            // MarkDirty.
            EntityBehaviorHealth healthTree = entity.GetBehavior<EntityBehaviorHealth>();
            if (healthTree != null)
            {
                healthTree.MarkDirty();
            }

        }//end of ResetAllTempStats

        /// <summary>
        /// Clears only attributes using the "entity-watchedattributes-spelleffect-" prefix plus an
        /// ESpellNames value, together with their "-magictierspellpower" companions. Bare-id
        /// attributes written by TryToApplyStats are not touched, and neither are stats.
        /// </summary>
        public void ResetAllTempBuffs(Entity entity, string effectCode)
        {
            //Remove the status in the entity watched attribute so that we can recast it
            foreach (ESpellNames spellName in Enum.GetValues(typeof(ESpellNames)))
            {
                //This will actually trigger EVERYTIME because not all spell effects are active ofc, so just use this to protect against nullifying those. Don't want error spam.
                if (entity.WatchedAttributes.HasAttribute("entity-watchedattributes-spelleffect-" + spellName.ToString()))
                {
                    // The HasAttribute check first skips ids that were never set.
                    entity.WatchedAttributes.RemoveAttribute("entity-watchedattributes-spelleffect-" + spellName.ToString());
                }
                //also remove the magic tier spell power
                if (entity.WatchedAttributes.HasAttribute("entity-watchedattributes-spelleffect-" + spellName.ToString() + "-magictierspellpower"))
                {
                    // The companion spell power attribute is removed independently of the main
                    // one.
                    entity.WatchedAttributes.RemoveAttribute("entity-watchedattributes-spelleffect-" + spellName.ToString() + "-magictierspellpower");
                }
            }


            //Also remove flight
            if (entity is EntityPlayer)
            {
                (entity as EntityPlayer).Player.WorldData.EntityControls.IsFlying = false;
                (entity as EntityPlayer).Player.WorldData.FreeMove = false;
            }
        }//end of ResetAllTempBuffs

        /// <summary>
        /// Any key containing callbackCode or listenerCode is removed when its value is a nonzero
        /// long. A zero long is kept. A value that cannot be read as a long is removed through the
        /// catch. Tick listeners under listenerCode keys are unregistered; callbacks are not.
        /// </summary>
        public void ResetAllAttrListeners(Entity entity, string callbackCode, string listenerCode)
        {
            // This relies on WatchedAttributes being a TreeAttribute.
            foreach (string keyForState in entity.WatchedAttributes.Keys)
            {
                // Keys containing callbackCode are checked first, so a key that also contains
                // listenerCode is handled here.
                if (keyForState.Contains(callbackCode))
                {
                    try
                    {
                        long effectIdLong = entity.WatchedAttributes.GetLong(keyForState, 0);
                        // Only a nonzero long counts as a stored id, so a zero value is left in
                        // place.
                        if (effectIdLong != 0)
                        {
                            //Fun fact about callback listeners - they don't need to be unregistered UNLESS they have a listener register tied to them. The callback tick runs every dt directly until its timer is finished, hence why we leave bits like relatedCallBack out for now.
                            entity.WatchedAttributes.RemoveAttribute(keyForState);
                        }
                    }
                    catch (InvalidCastException)
                    {
                        // A key whose value is not a long is removed as well.
                        entity.WatchedAttributes.RemoveAttribute(keyForState);
                    }
                }
                else if (keyForState.Contains(listenerCode))
                {
                    try
                    {
                        long effectIdLong = entity.WatchedAttributes.GetLong(keyForState, 0);
                        // Only a nonzero long counts as a stored id, so a zero value is left in
                        // place.
                        if (effectIdLong != 0)
                        {
                            //Fun fact about callback listeners - they don't need to be unregistered UNLESS they have a listener register tied to them. The callback tick runs every dt directly until its timer is finished, hence why we leave bits like relatedCallBack out for now.
                            entity.World.UnregisterGameTickListener(effectIdLong);
                            entity.WatchedAttributes.RemoveAttribute(keyForState);
                        }
                    }
                    catch (InvalidCastException)
                    {
                        // A key whose value is not a long is removed as well.
                        entity.WatchedAttributes.RemoveAttribute(keyForState);
                    }
                }
            }
        }//end of ResetAllAttrListeners

        /// <summary>
        /// Same as ResetAllAttrListeners, restricted to keys containing callbackCode.
        /// </summary>
        public void ResetAllAttrListenersBuffs(Entity entity, string callbackCode)
        {
            // This relies on WatchedAttributes being a TreeAttribute.
            foreach (string keyForState in entity.WatchedAttributes.Keys)
            {
                if (keyForState.Contains(callbackCode))
                {
                    try
                    {
                        long effectIdLong = entity.WatchedAttributes.GetLong(keyForState, 0);
                        // Only a nonzero long counts as a stored id, so a zero value is left in
                        // place.
                        if (effectIdLong != 0)
                        {
                            //Fun fact about callback listeners - they don't need to be unregistered UNLESS they have a listener register tied to them. The callback tick runs every dt directly until its timer is finished, hence why we leave bits like relatedCallBack out for now.
                            entity.WatchedAttributes.RemoveAttribute(keyForState);
                        }
                    }
                    catch (InvalidCastException)
                    {
                        // A key whose value is not a long is removed as well.
                        entity.WatchedAttributes.RemoveAttribute(keyForState);
                    }
                }
            }
        }//end of ResetAllAttrListenersBuffs

        /// <summary>
        /// Same rules as ResetAllAttrListenersBuffs, for a separate key code.
        /// </summary>
        public void ResetAllAttrListenersBuffsApplied(Entity entity, string callbackCode)
        {
            // This relies on WatchedAttributes being a TreeAttribute.
            foreach (string keyForState in entity.WatchedAttributes.Keys)
            {
                if (keyForState.Contains(callbackCode))
                {
                    try
                    {
                        long effectIdLong = entity.WatchedAttributes.GetLong(keyForState, 0);
                        // Only a nonzero long counts as a stored id, so a zero value is left in
                        // place.
                        if (effectIdLong != 0)
                        {
                            //Fun fact about callback listeners - they don't need to be unregistered UNLESS they have a listener register tied to them. The callback tick runs every dt directly until its timer is finished, hence why we leave bits like relatedCallBack out for now.
                            entity.WatchedAttributes.RemoveAttribute(keyForState);
                        }
                    }
                    catch (InvalidCastException)
                    {
                        // A key whose value is not a long is removed as well.
                        entity.WatchedAttributes.RemoveAttribute(keyForState);
                    }
                }
            }
        }//end of ResetAllAttrListenersBuffsApplied

        //Originally ResetAllAttrListeners but supports a return statement now
        public bool ResetAllListeners(Entity entity, string callbackCode, string listenerCode)
        {
            // This becomes true only when a nonzero long id is found. Keys removed through the
            // catch do not count.
            bool isThereAnythingToRemove = false;

            // This relies on WatchedAttributes being a TreeAttribute.
            foreach (string keyForState in entity.WatchedAttributes.Keys)
            {
                // Keys containing callbackCode are treated as callbacks, even if they also contain
                // listenerCode.
                if (keyForState.Contains(callbackCode))
                {
                    try
                    {
                        long effectIdLong = entity.WatchedAttributes.GetLong(keyForState, 0);
                        // A zero value is not treated as an id, so nothing is unregistered and the
                        // key is kept.
                        if (effectIdLong != 0)
                        {
                            isThereAnythingToRemove = true;

                            // Callback ids are unregistered with UnregisterCallback before their
                            // keys are dropped.
                            entity.World.UnregisterCallback(effectIdLong);
                            entity.WatchedAttributes.RemoveAttribute(keyForState);
                        }
                    }
                    catch (InvalidCastException)
                    {
                        // A key whose value is not a long is removed without unregistering
                        // anything.
                        entity.WatchedAttributes.RemoveAttribute(keyForState);
                    }
                }
                else if (keyForState.Contains(listenerCode))
                {
                    try
                    {
                        long effectIdLong = entity.WatchedAttributes.GetLong(keyForState, 0);
                        // A zero value is not treated as an id, so nothing is unregistered and the
                        // key is kept.
                        if (effectIdLong != 0)
                        {
                            isThereAnythingToRemove = true;

                            // Tick listeners need UnregisterGameTickListener, not
                            // UnregisterCallback.
                            entity.World.UnregisterGameTickListener(effectIdLong);
                            entity.WatchedAttributes.RemoveAttribute(keyForState);
                        }
                    }
                    catch (InvalidCastException)
                    {
                        // A key whose value is not a long is removed without unregistering
                        // anything.
                        entity.WatchedAttributes.RemoveAttribute(keyForState);
                    }
                }
            }

            // False means no stored nonzero id was found.
            return isThereAnythingToRemove;
        }//end of ResetAllListeners

        /// <summary>
        /// Recipients are every known server player except the affected one. The affected player's
        /// client handles its own list through AttemptBuffListRemoveAndAdd.
        /// </summary>
        public void AttemptBuffListRemoveOnly(Entity effectedEntityIn, string effectIdIn)
        {
            //Only on the server, send a packet to remove the listing from the buff lists
            if (effectedEntityIn is EntityPlayer && (effectedEntityIn.World.Side.IsServer()))
            {
                // This resolves the affected player on the server, whose UID is then used in the
                // packet.
                IServerPlayer serverPlayer = effectedEntityIn.World?.PlayerByUid((effectedEntityIn as EntityPlayer).PlayerUID) as IServerPlayer;
                // The server API supplies the full player list that the recipients are taken from.
                ICoreServerAPI sapi = effectedEntityIn.Api as ICoreServerAPI;

                //First, get the full list of players
                List<IServerPlayer> listPlayers = sapi.Server.Players.ToList();

                //Second, take the effected player out of the recipient list if any online player is playing
                foreach (IServerPlayer playerOnline in effectedEntityIn.Api.World.AllOnlinePlayers)
                {
                    // The affected player is excluded only if at least one online player is in the
                    // Playing state. Otherwise the list is sent unchanged.
                    if (playerOnline.ConnectionState == EnumClientState.Playing)
                    {
                        // The Contains check keeps Remove from being called when the player is not
                        // in the list.
                        if (listPlayers.Contains(serverPlayer))
                        {
                            listPlayers.Remove(serverPlayer);
                        }
                    }
                }

                //Finally, convert the list back into an array for use in the packet sender
                IServerPlayer[] ArrayOfOnlinePlayers = listPlayers.ToArray();

                // The packet names the affected player's UID so receiving clients know whose entry
                // to drop.
                RMHelpers.SendPacketPlayerBuffListRemoveOnly(effectedEntityIn.World, serverPlayer.PlayerUID, effectIdIn, ArrayOfOnlinePlayers);
            }
        }

        /// <summary>
        /// On the client this updates the local HUD list. On the server it broadcasts to the other
        /// players. Both blocks can be reached, but in practice the side picks one.
        /// </summary>
        public void AttemptBuffListRemoveAndAdd(Entity effectedEntityIn, string effectIdIn, float durationIn)
        {
            //If we're on the client
            if (effectedEntityIn is EntityPlayer && (effectedEntityIn.World.Side.IsClient()))
            {
                //Only if it exists in our buff list, do we do this check
                if (HudPlayerBuffListRM.Current.BuffList.ContainsKey(effectIdIn))
                {
                    //If the player/owner trying to remove this is a different player than is still active, then don't remove.
                    //This could happen because our client game player tick is supposed to catch this. I suppose it could happen
                    //if a player is spamming the button multiple times or something.
                    if (HudPlayerBuffListRM.Current.BuffList[effectIdIn].EffectedPlayerID.Equals((effectedEntityIn as EntityPlayer).PlayerUID))
                    {
                        // Removing the entry first lets the add below restart the timer with the
                        // full duration.
                        HudPlayerBuffListRM.Current.BuffList.Remove(effectIdIn);

                    }

                }

                // Add only when no entry with this id remains, so duplicates are never added.
                if (!(HudPlayerBuffListRM.Current.BuffList.ContainsKey(effectIdIn)))
                {
                    //Only run once
                    //Add to our buff hud list
                    HudPlayerBuffListRM.Current.BuffList.Add(effectIdIn, new BuffTimersRM(effectIdIn, durationIn, durationIn, (effectedEntityIn as EntityPlayer).PlayerUID));

                    // This tells the HUD to redraw the list.
                    HudPlayerBuffListRM.Current.MarkBuffHudDirty();
                }



            }

            //Only on the server, send a packet to remove and re-add the listing in the buff lists
            if (effectedEntityIn is EntityPlayer && (effectedEntityIn.World.Side.IsServer()))
            {
                // This resolves the affected player on the server, whose UID is then used in the
                // packet.
                IServerPlayer serverPlayer = effectedEntityIn.World?.PlayerByUid((effectedEntityIn as EntityPlayer).PlayerUID) as IServerPlayer;
                // The server API supplies the full player list that the recipients are taken from.
                ICoreServerAPI sapi = effectedEntityIn.Api as ICoreServerAPI;

                //First, get the full list of players
                List<IServerPlayer> listPlayers = sapi.Server.Players.ToList();

                //Second, take the effected player out of the recipient list if any online player is playing
                foreach (IServerPlayer playerOnline in effectedEntityIn.Api.World.AllOnlinePlayers)
                {
                    // The affected player is excluded only if at least one online player is in the
                    // Playing state.
                    if (playerOnline.ConnectionState == EnumClientState.Playing)
                    {
                        // The Contains check keeps Remove from being called when the player is not
                        // in the list.
                        if (listPlayers.Contains(serverPlayer))
                        {
                            listPlayers.Remove(serverPlayer);
                        }
                    }
                }

                //Finally, convert the list back into an array for use in the packet sender
                IServerPlayer[] ArrayOfOnlinePlayers = listPlayers.ToArray();

                // The packet carries the duration so receiving clients can restart the timer.
                RMHelpers.SendPacketPlayerBuffListRemoveAndAdd(effectedEntityIn.World, serverPlayer.PlayerUID, effectIdIn, durationIn, ArrayOfOnlinePlayers);
            }
        }

        /// <summary>
        /// Clears the buff lists on the other players' clients, then re-sends every timed buff or
        /// debuff whose timer attribute is still above zero, so those entries survive the clear.
        /// </summary>
        public void AttemptBuffListClearWholeList(Entity effectedEntityIn)
        {
            //Only on the server, send a packet to clear the buff lists
            if (effectedEntityIn is EntityPlayer && (effectedEntityIn.World.Side.IsServer()))
            {
                // This resolves the affected player on the server, whose UID is then used in the
                // re-add packets.
                IServerPlayer serverPlayer = effectedEntityIn.World?.PlayerByUid((effectedEntityIn as EntityPlayer).PlayerUID) as IServerPlayer;
                // The server API supplies the full player list that the recipients are taken from.
                ICoreServerAPI sapi = effectedEntityIn.Api as ICoreServerAPI;

                //First, get the full list of players
                List<IServerPlayer> listPlayers = sapi.Server.Players.ToList();

                //Second, take the effected player out of the recipient list if any player is online
                foreach (IServerPlayer playerOnline in effectedEntityIn.Api.World.AllOnlinePlayers)
                {
                    // Unlike the other senders, this excludes the affected player without checking
                    // connection state, whenever at least one player is online.
                    if (listPlayers.Contains(serverPlayer))
                    {
                        listPlayers.Remove(serverPlayer);
                    }
                }

                //Finally, convert the list back into an array for use in the packet sender
                IServerPlayer[] ArrayOfOnlinePlayers = listPlayers.ToArray();

                // The clear must go out before the re-adds below, otherwise it would wipe them.
                RMHelpers.SendPacketPlayerBuffListClearWholeList(effectedEntityIn.World, ArrayOfOnlinePlayers);

                /**
                 * This was removing the buffs, not the individual buffs, so the debuff timers still exists. Adding back in everything that was removed.
                 * **/

                if(effectedEntityIn.WatchedAttributes.GetInt("entitybehavior-buff-stabilitystabilizer-timer_rm", 0) > 0)
                {
                    // The remaining timer is read again and sent as the duration. Because of the
                    // check above, it is always at least 1.
                    RMHelpers.SendPacketPlayerBuffListRemoveAndAdd(effectedEntityIn.World, serverPlayer.PlayerUID, ESpellNames.stabilize.ToString(), effectedEntityIn.WatchedAttributes.GetInt("entitybehavior-buff-stabilitystabilizer-timer_rm", 1), ArrayOfOnlinePlayers);
                }

                if (effectedEntityIn.WatchedAttributes.GetInt("entitybehavior-debuff-rustsickness-timer_rm", 0) > 0)
                {
                    // Rust sickness is re-added with its remaining timer when that timer is above
                    // zero.
                    RMHelpers.SendPacketPlayerBuffListRemoveAndAdd(effectedEntityIn.World, serverPlayer.PlayerUID, ESpellNames.rustsickness.ToString(), effectedEntityIn.WatchedAttributes.GetInt("entitybehavior-debuff-rustsickness-timer_rm", 1), ArrayOfOnlinePlayers);
                }

                if (effectedEntityIn.WatchedAttributes.GetInt("entitybehavior-debuff-silence-timer_rm", 0) > 0)
                {
                    // Silence is re-added with its remaining timer when that timer is above zero.
                    RMHelpers.SendPacketPlayerBuffListRemoveAndAdd(effectedEntityIn.World, serverPlayer.PlayerUID, ESpellNames.silence.ToString(), effectedEntityIn.WatchedAttributes.GetInt("entitybehavior-debuff-silence-timer_rm", 1), ArrayOfOnlinePlayers);
                }

                if (effectedEntityIn.WatchedAttributes.GetInt("entitybehavior-debuff-cooldownforpetspawning-timer_rm", 0) > 0)
                {
                    // The pet spawning cooldown is re-added with its remaining timer when that
                    // timer is above zero.
                    RMHelpers.SendPacketPlayerBuffListRemoveAndAdd(effectedEntityIn.World, serverPlayer.PlayerUID, ESpellNames.globalcooldownforpetspawning.ToString(), effectedEntityIn.WatchedAttributes.GetInt("entitybehavior-debuff-cooldownforpetspawning-timer_rm", 1), ArrayOfOnlinePlayers);

                }

                if (effectedEntityIn.WatchedAttributes.GetInt("entitybehavior-debuff-essenceexhaustion-timer_rm", 0) > 0)
                {
                    // Essence exhaustion is re-added with its remaining timer when that timer is
                    // above zero.
                    RMHelpers.SendPacketPlayerBuffListRemoveAndAdd(effectedEntityIn.World, serverPlayer.PlayerUID, ESpellNames.essenceexhaustion.ToString(), effectedEntityIn.WatchedAttributes.GetInt("entitybehavior-debuff-essenceexhaustion-timer_rm", 1), ArrayOfOnlinePlayers);

                }

            }
        }//end of AttemptBuffListClearWholeList
    }//end of StatusEffects
}//end of namespace
