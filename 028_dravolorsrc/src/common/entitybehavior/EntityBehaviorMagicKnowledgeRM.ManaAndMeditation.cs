/*
 * Keeps a player's spell and mana state in the entity's WatchedAttributes and the behavior's own
 * fields, and changes it in reaction to game events. Destroying a grimoire clears the matching
 * selected spell and one memorized sanctum slot, then marks the attributes dirty so they sync.
 * Saved buff names and durations are replayed as spells at login. Maximum mana rises one point at
 * a time once gathered experience reaches a threshold that is computed from the current maximum.
 * Meditation runs each tick: the client decides whether it starts or stops and sends a packet, and
 * regeneration follows while it is active.
 */
using System;
using System.Globalization;
using System.Text;
using System.IO;
using System.Linq;

using Cairo;

using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;

using dravolor.src.system;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.common.item;
using dravolor.src.common.item.tool.spellcasting;

namespace dravolor.src.common.entitybehavior
{
    public partial class EntityBehaviorMagicKnowledgeRM : EntityBehavior
    {
        /// <summary>
        /// Tells the player the grimoire is gone. If the destroyed grimoire's spell is the
        /// currently selected one, the selection is reset to the nospell entry, with its stats
        /// copied from FullSpellDictionary. Then the memorized slot at index slotIn is blanked. All
        /// the writes go to WatchedAttributes, and MarkAllDirty at the end pushes them to clients.
        /// </summary>
        protected void SendMessageGrimoireDestroyed(EntityPlayer playerIn, ItemStack grimoiretosocketIn, int slotIn)
        {
            RMUtilities.ServerToPlayerSendMessage(playerIn, "msg-world-grimoirewasdestroyed");

            // LastCodePart(0) takes the last dash-separated segment of the grimoire's item code,
            // so a code like grimoire-x is compared against a selected spell named x.
            if (((TreeAttribute)((Entity)playerIn).WatchedAttributes).GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", (string)null).Equals(((RegistryObject)grimoiretosocketIn.Collectible).LastCodePart(0)))
            {
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", ESpellNames.nospell.ToString());
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].ManaCost);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].CastTime);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-castingtool-currentlyselectedspell-duration_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].Duration);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-castingtool-currentlyselectedspell-damage_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].Damage);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-castingtool-currentlyselectedspell-stats_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].Stats);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-castingtool-currentlyselectedspell-effect_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].Effect);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-castingtool-currentlyselectedspell-range_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].Range);
            }

            // slotIn is zero-based but the attribute keys are one-based, so slotIn 0 clears slot1.
            // Here the name is set to the literal nospell and every number to zero, rather than
            // copying the dictionary stats as the selected-spell reset does.
            if (slotIn == 0)
            {
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetString("entitybehavior-memorizedspellfromsanctum-slot1-name_rm", "nospell");
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetInt("entitybehavior-memorizedspellfromsanctum-slot1-manacost_rm", 0);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-casttime_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-duration_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-damage_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-stats_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-effect_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-range_rm", 0f);
            }
            // Each check is a separate if, so for a value from 0 to 5 exactly one block runs;
            // slotIn 1 maps to slot2.
            if (slotIn == 1)
            {
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetString("entitybehavior-memorizedspellfromsanctum-slot2-name_rm", "nospell");
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetInt("entitybehavior-memorizedspellfromsanctum-slot2-manacost_rm", 0);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-casttime_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-duration_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-damage_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-stats_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-effect_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-range_rm", 0f);
            }
            // slotIn 2 clears the slot3 keys.
            if (slotIn == 2)
            {
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetString("entitybehavior-memorizedspellfromsanctum-slot3-name_rm", "nospell");
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetInt("entitybehavior-memorizedspellfromsanctum-slot3-manacost_rm", 0);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-casttime_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-duration_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-damage_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-stats_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-effect_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-range_rm", 0f);
            }
            // slotIn 3 clears the slot4 keys.
            if (slotIn == 3)
            {
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetString("entitybehavior-memorizedspellfromsanctum-slot4-name_rm", "nospell");
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetInt("entitybehavior-memorizedspellfromsanctum-slot4-manacost_rm", 0);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-casttime_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-duration_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-damage_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-stats_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-effect_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-range_rm", 0f);
            }
            // slotIn 4 clears the slot5 keys.
            if (slotIn == 4)
            {
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetString("entitybehavior-memorizedspellfromsanctum-slot5-name_rm", "nospell");
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetInt("entitybehavior-memorizedspellfromsanctum-slot5-manacost_rm", 0);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-casttime_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-duration_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-damage_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-stats_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-effect_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-range_rm", 0f);
            }
            // slotIn 5 maps to slot6, the highest. Any other value clears no memorized slot, but
            // the message and the selected-spell reset above have already happened.
            if (slotIn == 5)
            {
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetString("entitybehavior-memorizedspellfromsanctum-slot6-name_rm", "nospell");
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetInt("entitybehavior-memorizedspellfromsanctum-slot6-manacost_rm", 0);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-casttime_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-duration_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-damage_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-stats_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-effect_rm", 0f);
                ((TreeAttribute)((Entity)playerIn).WatchedAttributes).SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-range_rm", 0f);
            }

            ((Entity)playerIn).WatchedAttributes.MarkAllDirty();
        }

        /// <summary>
        /// The two strings are parallel semicolon-separated lists that are paired by position. For
        /// example, names "a;b" with durations "12.5;0" restore a with 12.5 seconds and skip b
        /// because its time has run out.
        /// </summary>
        protected void ReapplyBuffsOnFirstLogin(EntityPlayer playerIn, string bufflistnameIn, string bufflistdurationIn, bool test)
        {
            // A null player or a blank list restores nothing, and nothing is logged.
            if (playerIn == null || string.IsNullOrWhiteSpace(bufflistnameIn) || string.IsNullOrWhiteSpace(bufflistdurationIn))
            {
                return;
            }

            // RemoveEmptyEntries drops empty pieces from doubled or trailing semicolons, so
            // "a;;b;" yields two names; pairing happens after this removal.
            string[] split_buffname = bufflistnameIn.Split(';', StringSplitOptions.RemoveEmptyEntries);
            string[] split_buffduration = bufflistdurationIn.Split(';', StringSplitOptions.RemoveEmptyEntries);

            // Entries beyond the shorter list are ignored: three names with two durations restore
            // at most the first two.
            int count = Math.Min(split_buffname.Length, split_buffduration.Length);
            for (int i = 0; i < count; i++)
            {
                string buffName = split_buffname[i];
                float remainingDuration;
                // The invariant culture makes "12.5" parse the same on any locale. A bad entry is
                // logged and skipped, and the rest of the list still runs.
                if (!float.TryParse(split_buffduration[i], NumberStyles.Float, CultureInfo.InvariantCulture, out remainingDuration))
                {
                    RMReferences.Logger($"---------------- {playerIn.World.Side} | " +
                        $"Invalid saved duration for {buffName}: {split_buffduration[i]}");
                    continue;
                }

                // Names missing from FullSpellDictionary are logged and skipped rather than
                // throwing.
                if (!DravoLor.FullSpellDictionary.TryGetValue(buffName, out SpellBase spell))
                {
                    RMReferences.Logger($"---------------- {playerIn.World.Side} | " +
                        $"Cannot restore unknown buff: {buffName}");
                    continue;
                }
                // Only buffs with time left that are of the timed duration type are restored; zero
                // or negative time is treated as expired.
                if (remainingDuration < 0 ||
                    remainingDuration <= 0 ||
                    spell.BuffDurationType != EnumBuffDurationType.timed)
                {
                    continue;
                }

                // Logged before the call, so the log shows the attempt even if the spell's handler
                // then fails.
                RMReferences.Logger($"---------------- {playerIn.World.Side} | " +
                    $"Restoring {buffName} from logout snapshot " +
                    $"with {remainingDuration} seconds remaining.");

                // Hands the saved remaining seconds to the spell's OnCastStop, together with the
                // player's right-hand slot and fixed flags, without going through a new cast.
                spell.OnCastStop(0, playerIn.RightHandItemSlot, playerIn,
                    null, null, true, false, false, remainingDuration, false);
            }
        }


        /// <summary>
        /// Threshold = PlayerMaxMana raised to (config multiplier − PlayerMaxMana × 0.0005),
        /// truncated to an int. With a multiplier of 2.0 and max mana 100, the exponent is 1.95 and
        /// 100^1.95 ≈ 7943. The exponent shrinks as max mana grows, so the cost climbs more slowly
        /// at higher levels.
        /// </summary>
        public float GetMaxExpToNextMaxManaLevel(int currenttierIn)
        {
            int result_value = Convert.ToInt32(0);

            double basevalue = this.PlayerMaxMana;

            double exponent = DravoLor.config.ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER - basevalue * 0.0005;

            result_value = (int)(Math.Pow(basevalue, exponent));

            return result_value;
        }

        /// <summary>
        /// Returns 9999 for every tier; this is the ceiling that
        /// CurrentExpToNextMaxManaLevelStopIfNeeded compares against.
        /// </summary>
        public int GetMaxManaForCurrentTier(int currenttierIn)
        {
            int result_value = Convert.ToInt32(9999);

            return result_value;
        }

        public void IncreasePlayerMaxManaByOne()
        {
            // The 0.01 tolerance lets float accumulation such as 99.995 against 100 count as
            // reached. Only one point is gained per call, and any experience past the threshold is
            // dropped by the reset to zero.
            if (CurrentExpToNextMaxManaLevel >= MaxExpToNextMaxManaLevel - 0.01f)
            {
                this.PlayerMaxMana++;
                this.CurrentExpToNextMaxManaLevel = 0;
                // Recomputed after the increment so that the next point's cost uses the new
                // maximum.
                this.MaxExpToNextMaxManaLevel = GetMaxExpToNextMaxManaLevel(1);

                RMUtilities.ServerToPlayerSendMessage(this.entity as EntityPlayer, "msg-world-playermaxmanaincreased");
            }
        }

        /// <summary>
        /// Once PlayerMaxMana reaches 9999, experience is pinned at zero, so
        /// IncreasePlayerMaxManaByOne can no longer trigger.
        /// </summary>
        private void CurrentExpToNextMaxManaLevelStopIfNeeded()
        {
            if (this.GetMaxManaForCurrentTier(1) <= this.PlayerMaxMana)
            {
                this.CurrentExpToNextMaxManaLevel = 0;
            }
        }

        /// <summary>
        /// Runs every tick. The first two blocks send one message on each change of
        /// MeditationActive. The client-side check may then flip that flag, and regeneration uses
        /// the current mana and total maximum.
        /// </summary>
        private void RunMeditationLogic(EntityPlayer playerIn, float deltatimeIn)
        {
            // SendMeditateMessage records that the start message went out, so a long meditation
            // produces one message instead of one per tick.
            if (!SendMeditateMessage && MeditationActive == true)
            {
                SendMeditateMessage = true;

                RMUtilities.ServerToPlayerSendMessage(this.entity as EntityPlayer, "msg-world-meditationstart");
            }

            // The stop message only follows a start message that was sent, which keeps the two
            // paired.
            if (SendMeditateMessage && !MeditationActive)
            {
                SendMeditateMessage = false;

                RMUtilities.ServerToPlayerSendMessage(this.entity as EntityPlayer, "msg-world-meditationstop");
            }

            // Only the client's own player evaluates sitting and hand contents. It reports the
            // result with a packet rather than having every side decide.
            if (this.entity.World.Side.IsClient() && isSelf)
            {
                this.RunSkillMeditationCheck(playerIn);
            }

            // Regeneration runs for the own player on whichever side has MeditationActive set.
            if (MeditationActive && isSelf)
            {
                this.RunMeditationManaRegen(playerIn, this.CurrentMana, this.TotalMaxMana, deltatimeIn);
            }
        }

        /// <summary>
        /// Meditation needs floor sitting plus either an empty right hand or an item that
        /// IsValidMeditationItem accepts. A qualifying state must first pass
        /// TimeLapseCanStartMeditating. Any other state clears the timer latch and sends a stop
        /// packet if meditation was active.
        /// </summary>
        private void RunSkillMeditationCheck(EntityPlayer playerIn)
        {
            if (playerIn.Controls.FloorSitting)
            {
                var slotIn = playerIn.RightHandItemSlot;

                // An empty hand and a valid item share the same steps, so switching between them
                // while seated keeps the timer running.
                if (slotIn.Empty)
                {
                    // canMeditationStart latches the moment the player first qualifies. Staying
                    // seated keeps the recorded ElapsedMilliseconds, so the wait is measured from
                    // that moment.
                    if (!canMeditationStart)
                    {
                        canMeditationStart = true;
                        lastSitTimerTotalMs = this.entity.World.ElapsedMilliseconds;
                    }

                    // Leaves before activating until the time gate passes, and the latch is kept
                    // for the next tick.
                    if (!TimeLapseCanStartMeditating()) return;


                    if (!MeditationActive)
                    {
                        // The packet is sent only on the inactive-to-active change, so no packet
                        // goes out each tick while meditating.
                        RMHelpers.SendPacketPlayerMeditationActive(this.entity.World, true);
                        this.MeditationActive = true;
                    }
                }
                else if (IsValidMeditationItem(slotIn))
                {
                    if (!canMeditationStart)
                    {
                        canMeditationStart = true;
                        lastSitTimerTotalMs = this.entity.World.ElapsedMilliseconds;
                    }

                    if (!TimeLapseCanStartMeditating()) return;


                    if (!MeditationActive)
                    {
                        RMHelpers.SendPacketPlayerMeditationActive(this.entity.World, true);
                        this.MeditationActive = true;
                    }
                }
                else
                {
                    // Holding an unsuitable item clears the latch, so the wait starts again from
                    // zero once the hand qualifies.
                    canMeditationStart = false;

                    if (MeditationActive)
                    {
                        RMHelpers.SendPacketPlayerMeditationActive(this.entity.World, false);
                        this.MeditationActive = false;
                    }
                }
            }
            else
            {
                // Standing up behaves like holding a wrong item: the latch is cleared and active
                // meditation is stopped.
                canMeditationStart = false;

                if (MeditationActive)
                {
                    RMHelpers.SendPacketPlayerMeditationActive(this.entity.World, false);
                    this.MeditationActive = false;
                }
            }
        }

        private bool IsValidMeditationItem(ItemSlot slotIn)
        {
            // -----------------------------------------
            // Bail Case
            // -----------------------------------------
            if (slotIn?.Empty != false ||
                slotIn.Itemstack?.Class != EnumItemClass.Item)
            {
                // A null slot gives a null Empty, which is not false, so null, empty and block
                // stacks all return false here.
                return false;
            }

            ItemStack stack = slotIn.Itemstack;


            // The mod's own casting and guide items qualify at any stack size.
            if (stack.Item is ItemGuidebookRM ||
                stack.Item is ItemToolBasicWandRM ||
                stack.Item is ItemToolStaffRM ||
                stack.Item is ItemToolSpellScrollRM ||
                stack.Item is ItemToolAdminRM)
            {
                return true;
            }


            // Matching uses only the code path and ignores the domain, so an item with the same
            // path from any domain is accepted.
            string code = stack.Collectible.Code.Path;

            // Plain items count only as a single item; a stack of two sticks does not qualify.
            if ((code.Equals("stick") ||
                 code.Equals("bamboostakes") ||
                 code.Equals("bone") ||
                 code.Equals("gear-rusty")) &&
                    stack.StackSize == 1)
            {
                return true;
            }

            // The same single-item rule applies to these plank types.
            if ((code.Equals("plank-birch") ||
                 code.Equals("plank-oak") ||
                 code.Equals("plank-maple") ||
                 code.Equals("plank-pine") ||
                 code.Equals("plank-acacia") ||
                 code.Equals("plank-kapok") ||
                 code.Equals("plank-baldcypress") ||
                 code.Equals("plank-larch") ||
                 code.Equals("plank-redwood") ||
                 code.Equals("plank-ebony") ||
                 code.Equals("plank-walnut") ||
                 code.Equals("plank-purpleheart")) &&
                    stack.StackSize == 1)
            {
                return true;
            }

            // The same single-item rule applies to these rods.
            if ((code.Equals("rod-eldrathium") ||
                 code.Equals("rod-silver") ||
                 code.Equals("rod-bismuth") ||
                 code.Equals("rod-bismuthbronze") ||
                 code.Equals("rod-cupronickel") ||
                 code.Equals("rod-meteoriciron") ||
                 code.Equals("rod-electrum") ) &&
                    stack.StackSize == 1)
            {
                return true;
            }

            // Contains rather than Equals, so any path holding toolprotowand- qualifies, with no
            // stack-size limit.
            if (code.Contains("toolprotowand-"))
            {
                return true;
            }

            return false;
        }


        protected BlockPos RayTraceDestinationSelectedBlockPosition(Entity sourceentityIn, float maxDist)
        {
            sourceentityIn.Pos.Yaw = sourceentityIn.Pos.Yaw;
            sourceentityIn.Pos.Pitch = sourceentityIn.Pos.Pitch;

            // The ray starts at the entity's eyes, not at its feet.
            Vec3d pos = sourceentityIn.Pos.XYZ.Add(sourceentityIn.LocalEyePos);

            float pitch = sourceentityIn.Pos.Pitch;
            float yaw = sourceentityIn.Pos.Yaw;
            float maxDistance = maxDist;

            BlockSelection blocksel = new BlockSelection();
            EntitySelection entitysel = new EntitySelection();

            // Only blocks for which CanAttachBlockAt returns true for the DOWN facing can stop the
            // ray; other blocks are passed through.
            BlockFilter bfilter = (BlockPos blockPos, Block block) => block.CanAttachBlockAt(sourceentityIn.World.BlockAccessor, block, blockPos, BlockFacing.DOWN);

            // The source entity and non-interactable entities cannot stop the ray.
            EntityFilter efilter = (Entity e) => !e.EntityId.Equals(sourceentityIn.EntityId)
                && e.IsInteractable;

            // The code treats a null blocksel as no block hit; entitysel is filled but never read.
            sourceentityIn.World.RayTraceForSelection(pos, pitch, yaw, maxDistance, ref blocksel, ref entitysel, bfilter, efilter);

            Vec3d targetvec = pos;

            if (blocksel != null)
            {
                // A hit yields the block's own position, taken from its integer corner.
                targetvec = blocksel.Position.ToVec3d();
            }
            else
            {
                // On a miss the target is the point maxDist ahead along the current pitch and yaw,
                // so a position is always returned.
                targetvec = pos.AheadCopy(maxDist, sourceentityIn.Pos.Pitch, sourceentityIn.Pos.Yaw);
            }

            // AsBlockPos turns the vector into the block position that contains it.
            return targetvec.AsBlockPos;
        }
    }
}
