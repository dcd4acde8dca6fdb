/*
 * Handles several parts of a player's magic state, kept mostly in the entity's WatchedAttributes
 * and in the behavior's own properties. When a grimoire is destroyed it resets the selected spell
 * (if it came from that grimoire) and the matching memorized sanctum slot. On login it replays
 * saved buffs from two parallel semicolon-separated strings. Max mana grows through an experience
 * threshold that is recomputed from the current max mana after each gain. Meditation is toggled on
 * the client from the player's sitting pose and held item, then drives mana regeneration. A ray
 * trace from the eye position gives the block a player is looking at.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Text;
using dravolor.src.common.item;
using dravolor.src.common.item.tool;
using dravolor.src.system;
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.entitybehavior
{
    public partial class EntityBehaviorMagicKnowledgeRM : EntityBehavior
    {
        /// <summary>
        /// Whatever grimoire is destroyed, the slot is updated to blank and all associated watchedattributes are cleared.
        /// </summary>
        protected void SendMessageGrimoireDestroyed(EntityPlayer playerIn, ItemStack grimoiretosocketIn, int slotIn)
        {
            // The notice is sent first, so the player is told even when neither the selected spell
            // nor any sanctum slot matches anything below.
            SendServerToPlayerMessage(playerIn, "msg-world-grimoirewasdestroyed");

            // The selection is reset only when the currently selected spell name equals the last
            // code part of the destroyed grimoire; a spell selected from another grimoire is left
            // alone.
            if (playerIn.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm").Equals(grimoiretosocketIn.Collectible.LastCodePart()))
            {
                // The selection falls back to the nospell entry's own values from
                // FullSpellDictionary rather than zeros, so casting reads the same mana cost, cast
                // time and other stats that nospell defines; the sanctum slot is set to 0.
                playerIn.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", ESpellNames.nospell.ToString());
                playerIn.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0);
                playerIn.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].ManaCost);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].CastTime);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-duration_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].Duration);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-damage_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].Damage);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-stats_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].Stats);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-effect_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].Effect);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-range_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].Range);
            }

            // slotIn is zero-based while the attribute keys are one-based: slotIn 0 clears slot1
            // and slotIn 2 clears slot3. A value outside 0 to 5 clears no slot, and only the
            // selected-spell reset and the sync below take effect.
            if (slotIn == 0)
            {
                playerIn.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot1-name_rm", ESpellNames.nospell.ToString());
                playerIn.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot1-manacost_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-casttime_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-duration_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-damage_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-stats_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-effect_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-range_rm", 0);
            }
            if (slotIn == 1)
            {
                playerIn.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot2-name_rm", ESpellNames.nospell.ToString());
                playerIn.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot2-manacost_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-casttime_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-duration_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-damage_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-stats_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-effect_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-range_rm", 0);
            }
            if (slotIn == 2)
            {
                playerIn.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot3-name_rm", ESpellNames.nospell.ToString());
                playerIn.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot3-manacost_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-casttime_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-duration_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-damage_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-stats_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-effect_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-range_rm", 0);
            }
            if (slotIn == 3)
            {
                playerIn.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot4-name_rm", ESpellNames.nospell.ToString());
                playerIn.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot4-manacost_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-casttime_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-duration_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-damage_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-stats_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-effect_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-range_rm", 0);
            }
            if (slotIn == 4)
            {
                playerIn.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot5-name_rm", ESpellNames.nospell.ToString());
                playerIn.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot5-manacost_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-casttime_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-duration_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-damage_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-stats_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-effect_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-range_rm", 0);
            }
            if (slotIn == 5)
            {
                playerIn.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot6-name_rm", ESpellNames.nospell.ToString());
                playerIn.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot6-manacost_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-casttime_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-duration_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-damage_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-stats_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-effect_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-range_rm", 0);
            }

            // Marks the whole attribute tree dirty so every change above, in any slot, is synced
            // in one pass.
            playerIn.WatchedAttributes.MarkAllDirty();
        }

        /// <summary>
        /// This will reapply buffs at player login.
        /// </summary>
        protected void ReapplyBuffsOnFirstLogin(EntityPlayer playerIn, string bufflistnameIn, string bufflistdurationIn)
        {
            // The two strings are parallel lists matched by index, e.g. names "a;b" with durations
            // "10;20" give a for 10 and b for 20. The duration list must have at least as many
            // entries as the name list, or the index lookup in the loop fails.
            string[] tempbufflist = bufflistnameIn.Split(';');
            string[] tempbuffdurationlist = bufflistdurationIn.Split(";");

            if (tempbufflist.Length == 0)
            {
                return;
            }

            // The server is asked to apply the whole list only when the name string is not empty.
            // An empty string still splits into one empty entry, whose empty duration then fails
            // to parse and is only logged.
            if (bufflistnameIn.Length > 0)
            {
                RMHelpers.SendPacketToServerApplyAllBuffsForLogin(bufflistnameIn, bufflistdurationIn, playerIn);
            }

            // Each buff is handled on its own; a bad duration for one entry skips just that entry,
            // and the rest of the loop still runs.
            for (var i = 0; i < tempbufflist.Length; i++)
            {
                string name = tempbufflist[i];
                string durationStr = tempbuffdurationlist[i];

                if (float.TryParse(durationStr, out float duration))
                {
                    // The spell named by the entry must exist in FullSpellDictionary. Its
                    // stop-cast handler runs with the saved duration, and the buff list is then
                    // updated through a fresh StatusEffects instance.
                    DravoLor.FullSpellDictionary[name].OnCastStop(0f, playerIn.RightHandItemSlot, playerIn, null, null, true, false, false, duration);
                    StatusEffects statusEffects = new();
                    statusEffects.AttemptBuffListRemoveAndAdd(playerIn, name, duration);
                }
                else
                {
                    // Unparseable durations are logged and that buff is neither reapplied nor
                    // added to the buff list.
                    RMReferences.Logger("Invalid duration value for " + name + ": " + durationStr);
                }
            }
        }

        /// <summary>
        /// The threshold is PlayerMaxMana raised to the config multiplier minus 0.0005 per point of
        /// max mana, truncated to an int. If the multiplier were 1.5 and max mana 100, the exponent
        /// is 1.45 and 100^1.45 is about 794, giving 794. As max mana rises the exponent shrinks,
        /// so each further point costs relatively less extra.
        /// </summary>
        public float GetMaxExpToNextMaxManaLevel(int currenttierIn)
        {
            int playermaxmanacalc = 0;
            double maxmanadouble = this.PlayerMaxMana;
            double exponent = DravoLor.config.ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER - maxmanadouble * 0.0005;

            playermaxmanacalc = (int)Math.Pow(maxmanadouble, exponent);

            return playermaxmanacalc;
        }

        /// <summary>
        /// Returns a fixed cap of 9999 whatever tier is passed;
        /// CurrentExpToNextMaxManaLevelStopIfNeeded compares max mana against it.
        /// </summary>
        public int GetMaxManaForCurrentTier(int currenttierIn)
        {
            int playermaxmanacalc = 9999;

            return playermaxmanacalc;
        }

        /// <summary>
        /// Grants a single point only once the experience has reached the threshold; the 0.01
        /// margin lets float accumulation that ends just short of the threshold still count.
        /// </summary>
        public void IncreasePlayerMaxManaByOne()
        {
            if (CurrentExpToNextMaxManaLevel >= MaxExpToNextMaxManaLevel - 0.01f)
            {
                // After the increase, experience restarts from zero and the next threshold is
                // computed from the new max mana, so the order of these three lines matters.
                PlayerMaxMana += 1;
                CurrentExpToNextMaxManaLevel = 0f;
                MaxExpToNextMaxManaLevel = GetMaxExpToNextMaxManaLevel(1);
                SendServerToPlayerMessage(this.entity as EntityPlayer, "msg-world-playermaxmanaincreased");
            }
        }

        /// <summary>
        /// While max mana is below the 9999 cap nothing happens. Once PlayerMaxMana reaches 9999 or
        /// more, every call zeroes the experience, so it can no longer reach the threshold for
        /// another point.
        /// </summary>
        private void CurrentExpToNextMaxManaLevelStopIfNeeded()
        {
            if (this.GetMaxManaForCurrentTier(1) > this.PlayerMaxMana)
            {
                return;
            }
            CurrentExpToNextMaxManaLevel = 0f;
        }

        /// <summary>
        /// SendMeditateMessage records the state last announced, so the start and stop messages are
        /// sent once per change of MeditationActive rather than on every tick.
        /// </summary>
        private void RunMeditationLogic(EntityPlayer playerIn, float deltatimeIn)
        {
            if (!SendMeditateMessage && MeditationActive)
            {
                SendMeditateMessage = true; //Toggles ON
                this.SendServerToPlayerMessage(this.entity as EntityPlayer, "msg-world-meditationstart");
            }
            if (SendMeditateMessage && !MeditationActive)
            {
                SendMeditateMessage = false; //Toggles OFF
                this.SendServerToPlayerMessage(this.entity as EntityPlayer, "msg-world-meditationstop");
            }

            // The sitting and held-item check runs only on the client for the player's own entity;
            // its result reaches the server through the packet sent inside the check.
            if (entity.World.Side.IsClient() && isSelf)
            {
                RunSkillMeditationCheck(playerIn);
            }

            // Mana regeneration runs only while meditation is active for the player's own entity,
            // and uses the values set by the check above on this tick.
            if (MeditationActive && isSelf)
            {
                RunMeditationManaRegen(playerIn, CurrentMana, TotalMaxMana, deltatimeIn);
            }
        }

        /// <summary>
        /// Every branch that sets MeditationActive also sends the packet and stamps
        /// lastSitTimerTotalMs with the world time, so the timer marks the last change or recheck
        /// of the meditation state.
        /// </summary>
        private void RunSkillMeditationCheck(EntityPlayer playerIn)
        {
            //Only run this check if sitting
            if (playerIn.Controls.FloorSitting)
            {
                //Player sitting with free hands only, Valnetix Magic Meditation is ACTIVE            
                if (playerIn.RightHandItemSlot.Empty && playerIn.LeftHandItemSlot.Empty)
                {
                    // When TimeLapseCanStartMeditating returns true the method leaves at once, so
                    // the state, the packet and the timer are all left as they were.
                    if (TimeLapseCanStartMeditating())
                    {
                        return;
                    }
                    RMHelpers.SendPacketPlayerMeditationActive(this.entity.World, true);
                    this.MeditationActive= true;
                    lastSitTimerTotalMs = this.entity.World.ElapsedMilliseconds;
                }
                //Player sitting with stacksize 1 of a tool, Valnetix Magic Meditation is ACTIVE
                else if (!playerIn.RightHandItemSlot.Empty)
                {
                    // Only items qualify, never blocks. The item qualifies if it is one of the
                    // five mod item types listed or its path contains "toolprotowand-". A stick,
                    // bamboo stakes, bone, purpleheart plank, electrum rod or rusty gear qualifies
                    // only as a single item. The other listed plank and rod types qualify at any
                    // stack size. The left hand is not checked in this branch.
                    if (playerIn.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item //Must be an item
                    && (!(!(playerIn.RightHandItemSlot.Itemstack.Item is ItemGuidebookRM)
                    && !(playerIn.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM)
                    && !(playerIn.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM)
                    && !(playerIn.RightHandItemSlot.Itemstack.Item is ItemToolSpellScrollRM)
                    && !(playerIn.RightHandItemSlot.Itemstack.Item is ItemToolAdminRM)
                    && (!playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Equals("stick") || playerIn.RightHandItemSlot.Itemstack.StackSize != 1)
                    && (!playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Equals("bamboostakes") || playerIn.RightHandItemSlot.Itemstack.StackSize != 1)
                    && (!playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Equals("bone") || playerIn.RightHandItemSlot.Itemstack.StackSize != 1)
                    && (!playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-birch") && !playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-oak") && !playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-maple") && !playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-pine") && !playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-acacia") && !playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-kapok") && !playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-baldcypress") && !playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-larch") && !playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-redwood") && !playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-ebony") && !playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-walnut")) 
                    && (!playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-purpleheart") || playerIn.RightHandItemSlot.Itemstack.StackSize != 1)
                    && (!playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-eldrathium") && !playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-silver") && !playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-bismuth") && !playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-bismuthbronze") && !playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-cupronickel") && !playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-meteoriciron"))
                    && (!playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-electrum") || playerIn.RightHandItemSlot.Itemstack.StackSize != 1)
                    && (!playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Equals("gear-rusty") || playerIn.RightHandItemSlot.Itemstack.StackSize != 1)
                    ) || playerIn.RightHandItemSlot.Itemstack.Collectible.Code.Path.Contains("toolprotowand-")))
                    {
                        // Same early return as the empty-hand case: while
                        // TimeLapseCanStartMeditating returns true, a qualifying item changes
                        // nothing.
                        if (TimeLapseCanStartMeditating())
                        {
                            return;
                        }
                        RMHelpers.SendPacketPlayerMeditationActive(this.entity.World, true);
                        this.MeditationActive = true;
                        lastSitTimerTotalMs = this.entity.World.ElapsedMilliseconds;
                    }
                    else
                    {
                        RMHelpers.SendPacketPlayerMeditationActive(this.entity.World, false);
                        this.MeditationActive = false;
                        lastSitTimerTotalMs = this.entity.World.ElapsedMilliseconds;
                    }
                }                
                else
                {
                    // Reached when the right hand is empty but the left hand holds something,
                    // which stops meditation.
                    RMHelpers.SendPacketPlayerMeditationActive(this.entity.World, false);
                    this.MeditationActive = false;
                    lastSitTimerTotalMs = this.entity.World.ElapsedMilliseconds;
                }
            }
            else
            {
                // Standing up, or any other pose than floor sitting, always stops meditation and
                // resets the timer.
                RMHelpers.SendPacketPlayerMeditationActive(this.entity.World, false);
                this.MeditationActive = false;
                lastSitTimerTotalMs = this.entity.World.ElapsedMilliseconds;
            }
        }

        protected BlockPos RayTraceDestinationSelectedBlockPosition(Entity sourceentityIn, float maxDist)
        {
            sourceentityIn.Pos.Yaw = sourceentityIn.Pos.Yaw;
            sourceentityIn.Pos.Pitch = sourceentityIn.Pos.Pitch;

            // The ray starts at the entity's eye, its position plus the local eye offset, and is
            // aimed by the entity's pitch and yaw.
            Vec3d from = sourceentityIn.Pos.XYZ.Add(sourceentityIn.LocalEyePos);
            float maxDistance = maxDist;
            BlockSelection currentBlockSelection = new BlockSelection();
            EntitySelection currentEntitySelection = new EntitySelection();
            // Every block is accepted, so the first solid hit along the ray ends the trace.
            BlockFilter bfilter = (BlockPos pos, Block block) => true;
            // The entity filter returns true for every entity except the source entity itself.
            EntityFilter efilter = new EntityFilter((Entity entity) => entity.EntityId != sourceentityIn.EntityId);

            // The trace fills the block and entity selections by reference; the entity selection
            // is not used for the result below.
            sourceentityIn.World.RayTraceForSelection(from, sourceentityIn.Pos.Pitch, sourceentityIn.Pos.Yaw, maxDistance, ref currentBlockSelection, ref currentEntitySelection, bfilter, efilter);

            Vec3d result = from;

            // A block hit gives that block's position. With no hit, the point maxDistance ahead of
            // the eye along the view direction is used, so the result is always within reach.
            if (currentBlockSelection != null)
            {
                result = currentBlockSelection.Position.ToVec3d();
            }
            else
            {
                result = from.AheadCopy(maxDistance, sourceentityIn.Pos.Pitch, sourceentityIn.Pos.Yaw);
            }
            // The chosen point is turned into a block position, so a miss still yields the block
            // that contains the end of the ray.
            return result.AsBlockPos;
        }
    }
}
