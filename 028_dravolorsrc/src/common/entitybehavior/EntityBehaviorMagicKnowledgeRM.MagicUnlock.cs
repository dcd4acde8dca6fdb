/*
 * Runs the player's meditation loop and the first magic unlock for a partial entity behavior whose
 * state (mana totals, meditation flags, timers, selected-spell data) is declared elsewhere in the
 * class. RunMeditationManaRegen takes the player, the current and maximum mana and an elapsed
 * time. On whole-second boundaries it restores mana, drains temporal stability when that world
 * setting is on, and counts seconds toward turning a held material into a wand or fragment. A
 * finished transformation sets a watched-attribute flag. AsyncParticleSpawn, registered on the
 * client by InitParticleEffects, reads that flag and plays a one-off sound and particle burst. The
 * unlock methods reset mana and spell selection to the nospell defaults, sync them through watched
 * attributes on the server and recompose the mana bar on the client.
 */
using ProtoBuf;
using dravolor.src.client;
using dravolor.src.common.block;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.spell;
using dravolor.src.system.traits;
using System;
using System.Linq;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.API.Server;
using Vintagestory.API.Client;
using Vintagestory.API.Datastructures;
using dravolor.src.common.block.utility;
using dravolor.src.common.item.tool.wipdisabled;

namespace dravolor.src.common.entitybehavior
{
    public partial class EntityBehaviorMagicKnowledgeRM : EntityBehavior
    {
        /// <summary>
        /// Uses two independent one-second accumulators: one for mana regeneration and stability
        /// drain, one for the creation countdown. Both keep their fractional remainder, so uneven
        /// frame times still average one action per second. currentmanaIn and maxmanaIn are only
        /// used for the regen and clamp checks. The creation branch reads the CurrentMana property
        /// instead.
        /// </summary>
        private void RunMeditationManaRegen(EntityPlayer playerIn, int currentmanaIn, int maxmanaIn, float deltaTime)
        {
            //accumulators and tickers

            oneSecAccumMeditationTicker += deltaTime;

            // runmanaregeneration

            if (oneSecAccumMeditationTicker >= 1f)
            {

                // Subtracting one instead of zeroing keeps the overshoot. For example, 0.6 + 0.6
                // gives 1.2, one pass runs and 0.2 carries into the next second. Only one pass
                // runs per call even if several seconds have built up.
                oneSecAccumMeditationTicker--;

                // mana regeneration

                if (MeditationActive && currentmanaIn < maxmanaIn)
                {
                    // The world config must both contain the key and have it set to true. A
                    // missing key takes the plain regeneration branch below, which has no
                    // stability cost and no focus bonus.
                    if(this.entity.Api.World.Config.HasAttribute("temporalStability") 
                       && this.entity.Api.World.Config.GetBool("temporalStability"))
                    {
                        // If the player has no temporalStability watched attribute, nothing is
                        // regenerated in this branch, even though the world setting is on.
                        if(this.entity.WatchedAttributes.HasAttribute("temporalStability"))
                        {
                            // Looks at the block the player is aiming at within the default
                            // picking range. Only a resonance talisman under the crosshair lowers
                            // the drain, so standing next to one without looking at it gives no
                            // benefit.
                            BlockPos pos = RayTraceDestinationSelectedBlockPosition(playerIn, GlobalConstants.DefaultPickingRange);

                            if (pos != null && playerIn.World.BlockAccessor.GetBlock(pos) is BlockTalismanOfResonanceRM)
                            {
                                // The talisman value is subtracted from TemporalStabilityDrain
                                // below. If TemporalStabilityDrain is 3.9 or less, the comparison
                                // on the next check fails and meditating at a talisman drains
                                // nothing.
                                MeditationStabilityLoss = 3.9f;
                            }
                            else
                            {
                                MeditationStabilityLoss = 0.0f;
                            }

                            // Stability is only drained while the talisman reduction is smaller
                            // than the base drain. Mana regeneration further down does not depend
                            // on this check.
                            if (MeditationStabilityLoss < TemporalStabilityDrain)
                            {
                                // A player counts as enlightened if either the extra-traits list
                                // holds the enlightenment trait or the character class watched
                                // attribute equals the rust mage class name.
                                bool playerHasTraitEnlightened = false;

                                if (playerIn.WatchedAttributes.HasAttribute("extraTraits"))
                                {
                                    // Trait entries are compared with case-sensitive Equals, so a
                                    // differently cased trait name does not match.
                                    string[] extraTraits = playerIn.WatchedAttributes.GetStringArray("extraTraits");
                                    foreach (string extratrait in extraTraits)
                                    {
                                        if (extratrait.Equals(EnlightenmentTraitName))
                                        {
                                            playerHasTraitEnlightened = true;
                                            break;
                                        }
                                    }

                                }

                                // The class check can set the flag even when the extra-traits
                                // attribute is absent.
                                if (this.entity.WatchedAttributes.HasAttribute(WACharacterClassStringName) && this.entity.WatchedAttributes.GetString(WACharacterClassStringName).Equals(RustMageClassName)) { playerHasTraitEnlightened = true; }


                                // The drain amount is only sent from the client side, so a
                                // server-side run of this method changes nothing here.
                                if (this.entity.World.Side.IsClient())
                                {

                                    // With a hypothetical TemporalStabilityDrain of 5, aiming at a
                                    // talisman gives 5 − 3.9 = 1.1, which is sent as 0.011.
                                    // Without a talisman it is 5, sent as 0.05.
                                    float tempStabDrain = TemporalStabilityDrain - MeditationStabilityLoss;

                                    // The enlightened reduction of 2 only applies away from a
                                    // talisman, so the two reductions never stack. With the same
                                    // base of 5, an enlightened player away from a talisman loses
                                    // 3, sent as 0.03.
                                    if (playerHasTraitEnlightened && MeditationStabilityLoss <= 0.0f) { tempStabDrain = TemporalStabilityDrain - 2.0f; }

                                    // The amount is divided by 100 because the drain is expressed
                                    // in hundredths, while the stability attribute is compared
                                    // against fractions such as 0.03 below.
                                    RMHelpers.SendPacketPlayerTemporalStabilityDrained(this.entity.World, (tempStabDrain / 100.0f));

                                }

                            }

                            // Regeneration stops once stability falls below 0.03, whether or not
                            // the drain above ran this second. currentmanaIn is checked again
                            // because the outer condition has already been passed.
                            if (playerIn.WatchedAttributes.GetDouble("temporalStability") >= 0.03 && currentmanaIn < maxmanaIn)
                            {
                                // The off-hand focus adds one mana per second. The check requires
                                // a non-empty slot holding an item (not a block) whose item type
                                // is the mana-regen focus.
                                int wandmanaregenbonus = 0;

                                ItemSlot playerLeftHandItemSlot = playerIn.LeftHandItemSlot;

                                if (!playerLeftHandItemSlot.Empty && playerLeftHandItemSlot.Itemstack.Class == EnumItemClass.Item && playerLeftHandItemSlot.Itemstack.Item is ItemToolFocusManaRegenRM)
                                {
                                    wandmanaregenbonus = 1;
                                    // Each regenerating second costs the focus one durability
                                    // point. This call is not limited to the client, unlike the
                                    // replenish send below.
                                    playerLeftHandItemSlot.Itemstack.Item.DamageItem(playerIn.World, playerIn, playerLeftHandItemSlot, 1, true);
                                }

                                if (this.entity.World.Side.IsClient())
                                {
                                    // The blended manaregen stat is truncated before the bonus is
                                    // added. For example, a stat of 2.7 plus the focus bonus of 1
                                    // gives 2 + 1 = 3.
                                    int wandbonusmanaregeneration = (int)playerIn.Stats.GetBlended("manaregen") + wandmanaregenbonus;
                                    RMHelpers.SendPacketPlayerManaReplenished(this.entity.World, wandbonusmanaregeneration);
                                }
                            }

                        }

                    }
                    else
                    {
                        if (currentmanaIn < maxmanaIn && this.entity.World.Side.IsClient())
                        {
                            // Without the temporal stability setting, regeneration is just the
                            // truncated manaregen stat. The off-hand focus is neither checked nor
                            // damaged here.
                            RMHelpers.SendPacketPlayerManaReplenished(this.entity.World, (int)playerIn.Stats.GetBlended("manaregen"));
                        }
                    }

                }

                // Stopping meditation clears the creation progress once per regen second, so
                // leaving and re-entering meditation restarts the five-second count.
                if (!MeditationActive && MeditationCreationCounter > 0)
                {
                    MeditationCreationCounter = 0;
                }

                // check if player currentmana is bigger than maxmana and sets currentmana to maxmana

                if (currentmanaIn > maxmanaIn)
                {

                    // The overflow is detected from the passed-in values but corrected by writing
                    // the properties, so the caller's own copies are not updated until their next
                    // read.
                    CurrentMana = TotalMaxMana;

                }

            }

            // The creation clock runs on every call, separately from the regen accumulator, so a
            // creation second and a regen second can fall on different calls.
            MeditationCreationTicker += deltaTime;

            if (MeditationCreationTicker >= 1.0f)
            {

                // Keeps the remainder, like the regen accumulator. The else branch further down
                // zeroes it instead when not meditating.
                MeditationCreationTicker -= 1.0f;

                if (MeditationActive)
                {
                    ItemSlot heldSlot = playerIn.ActiveHandItemSlot;

                    // Only items from the base game or this mod's domain are considered. An item
                    // with a matching path from another mod's domain never transforms.
                    if (!heldSlot.Empty && (heldSlot.Itemstack.Collectible.Code.Domain.Equals("game") || heldSlot.Itemstack.Collectible.Code.Domain.Equals("dravolor")))
                    {
                        // The material must be a single item. Holding a stack of two or more
                        // cancels any progress through the subsides branch below.
                        if (heldSlot.Itemstack.StackSize == 1)
                        {



                            // The path decides the result, the mana cost (from config) and a mana
                            // type index. The index is passed unchanged to the mana-consumption
                            // packet. The same path lists are repeated in AsyncParticleSpawn, so a
                            // change to either list must be copied to the other.
                            string originalitem = heldSlot.Itemstack.Collectible.Code.Path;

                            string resultstringitem = null;

                            int manacost = 0;

                            int manatypeindex = 0;

                            if (originalitem.Equals("stick"))
                            {

                                // Result codes are written without a domain prefix. The domain
                                // "dravolor" is supplied separately when the slot is
                                // overwritten.
                                resultstringitem = "toolprotowand-stick-tier1";

                                manacost = DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_STICK;
                                manatypeindex = 3;
                            }
                            else if (originalitem.Equals("bamboostakes"))
                            {

                                resultstringitem = "toolprotowand-bamboo-tier1";

                                manacost = DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BAMBOO;
                                manatypeindex = 3;
                            }
                            else if (originalitem.Equals("bone"))
                            {

                                resultstringitem = "toolprotowand-bone-tier1";

                                manacost = DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BONE;
                                manatypeindex = 3;
                            }
                            else if (originalitem.Equals("gear-rusty"))
                            {

                                // A rusty gear is the only input that produces a fragment instead
                                // of a wand.
                                resultstringitem = "primordialfragment";

                                manacost = DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_PRIMORDIALFRAGMENT;
                                manatypeindex = 4;
                            }
                            else if (originalitem.Equals("plank-birch") || originalitem.Equals("plank-oak") || originalitem.Equals("plank-maple") || originalitem.Equals("plank-pine")
                               || originalitem.Equals("plank-acacia") || originalitem.Equals("plank-kapok") || originalitem.Equals("plank-baldcypress") || originalitem.Equals("plank-larch")
                               || originalitem.Equals("plank-redwood") || originalitem.Equals("plank-ebony") || originalitem.Equals("plank-walnut")
                               || originalitem.Equals("plank-purpleheart"))
                            {

                                // All twelve plank woods share one cost and index. Each listed
                                // wood has a matching result, so resultstringitem is always set
                                // once this branch is entered.
                                manacost = DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER2_WOODVARIANT;
                                manatypeindex = 6;

                                if (originalitem.Equals("plank-birch"))
                                {
                                    resultstringitem = "toolprotowand-birch-tier2";
                                }
                                else if (originalitem.Equals("plank-oak"))
                                {
                                    resultstringitem = "toolprotowand-oak-tier2";
                                }
                                else if (originalitem.Equals("plank-maple"))
                                {
                                    resultstringitem = "toolprotowand-maple-tier2";
                                }
                                else if (originalitem.Equals("plank-pine"))
                                {
                                    resultstringitem = "toolprotowand-pine-tier2";
                                }
                                else if (originalitem.Equals("plank-acacia"))
                                {
                                    resultstringitem = "toolprotowand-acacia-tier2";
                                }
                                else if (originalitem.Equals("plank-kapok"))
                                {
                                    resultstringitem = "toolprotowand-kapok-tier2";
                                }
                                else if (originalitem.Equals("plank-baldcypress"))
                                {
                                    resultstringitem = "toolprotowand-baldcypress-tier2";
                                }
                                else if (originalitem.Equals("plank-larch"))
                                {
                                    resultstringitem = "toolprotowand-larch-tier2";
                                }
                                else if (originalitem.Equals("plank-redwood"))
                                {
                                    resultstringitem = "toolprotowand-redwood-tier2";
                                }
                                else if (originalitem.Equals("plank-ebony"))
                                {
                                    resultstringitem = "toolprotowand-ebony-tier2";
                                }
                                else if (originalitem.Equals("plank-walnut"))
                                {
                                    resultstringitem = "toolprotowand-walnut-tier2";
                                }
                                else if (originalitem.Equals("plank-purpleheart"))
                                {
                                    resultstringitem = "toolprotowand-purpleheart-tier2";
                                }
                            }
                            else if(originalitem.Equals("rod-eldrathium") || originalitem.Equals("rod-silver") || originalitem.Equals("rod-bismuth") 
                                    || originalitem.Equals("rod-bismuthbronze") || originalitem.Equals("rod-cupronickel") || originalitem.Equals("rod-meteoriciron") 
                                    || originalitem.Equals("rod-electrum"))
                            {

                                // All seven metal rods share one tier-three cost and index. Each
                                // listed rod maps to its own wand code.
                                manacost = DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER3_METALVARIANT;
                                manatypeindex = 9;

                                if (originalitem.Equals("rod-eldrathium"))
                                {
                                    resultstringitem = "toolprotowand-eldrathium-tier3";
                                }
                                else if (originalitem.Equals("rod-silver"))
                                {
                                    resultstringitem = "toolprotowand-silver-tier3";
                                }
                                else if (originalitem.Equals("rod-bismuth"))
                                {
                                    resultstringitem = "toolprotowand-bismuth-tier3";
                                }
                                else if (originalitem.Equals("rod-bismuthbronze"))
                                {
                                    resultstringitem = "toolprotowand-bismuthbronze-tier3";
                                }
                                else if (originalitem.Equals("rod-cupronickel"))
                                {
                                    resultstringitem = "toolprotowand-cupronickel-tier3";
                                }
                                else if (originalitem.Equals("rod-meteoriciron"))
                                {
                                    resultstringitem = "toolprotowand-meteoriciron-tier3";
                                }
                                else if (originalitem.Equals("rod-electrum"))
                                {
                                    resultstringitem = "toolprotowand-electrum-tier3";
                                }

                            }

                            // Null means the held item has no recipe. That resets progress in the
                            // same way as failing the mana check.
                            if (resultstringitem != null)
                            {

                                // Mana is checked on every tick, not only at completion. Dropping
                                // below the cost partway through resets the counter to zero.
                                if (CurrentMana >= manacost)
                                {

                                    // The "mana reacts" message is sent once per attempt. The flag
                                    // stays true until the attempt finishes or fails, so later
                                    // seconds do not repeat it.
                                    if (!SendMeditationCreationMessage)
                                    {

                                        SendMeditationCreationMessage = true;

                                        RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-yourmanareactstotheheldobject");

                                    }

                                    // The counter rises by one for each creation second that
                                    // passes every check. Five consecutive passing seconds
                                    // complete the transformation.
                                    MeditationCreationCounter += 1;

                                    if (MeditationCreationCounter >= 5)
                                    {

                                        // The held slot is replaced before mana is consumed. Both
                                        // happen through packet helpers, so each side applies the
                                        // change when its handler runs.
                                        RMHelpers.SendPacketActiveHandItemSlotItemStackOverwrite(playerIn.World, "dravolor", resultstringitem);

                                        RMHelpers.SendPacketPlayerManaConsumed(playerIn.World, manacost, manatypeindex);

                                        RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-theheldobjecthasbeentransformedintosomethingnew");

                                        RMHelpers.SendPacketPlayerMagicalAchievementUnlock(playerIn.World, EAchievementTriggers.achievementmanainfusioncraftwand.ToString(), true);

                                        if (SendMeditationCreationMessage)
                                        {
                                            SendMeditationCreationMessage = false;
                                        }

                                        // This watched flag is the signal AsyncParticleSpawn looks
                                        // for to play the finish sound and particles. That method
                                        // clears it again, so it fires once per success.
                                        this.entity.WatchedAttributes.SetBool("player-watchedattribute-meditationcreation-success_rm", true);
                                        this.entity.WatchedAttributes.MarkPathDirty("player-watchedattribute-meditationcreation-success_rm");

                                        // Meditation ends automatically after a creation.
                                        RMHelpers.SendPacketPlayerMeditationActive(this.entity.World, false);

                                        MeditationActive = false;

                                        // Storing the end time starts the cooldown checked by
                                        // TimeLapseCanStartMeditating, so the player cannot resume
                                        // meditating straight away.
                                        lastSitTimerTotalMs = this.entity.World.ElapsedMilliseconds;

                                        // Reset here as well, so that a later meditation starts
                                        // counting from zero.
                                        MeditationCreationCounter = 0;

                                    }
                                }
                                else
                                {

                                    // Running out of mana partway through sends "subsides" only if
                                    // the "reacts" message was sent earlier, so an attempt that
                                    // never started stays silent.
                                    if (SendMeditationCreationMessage)
                                    {

                                        SendMeditationCreationMessage = false;

                                        RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-yourmanareactionsubsides");

                                    }

                                    MeditationCreationCounter = 0;
                                }

                            }
                            else
                            {

                                // The same one-message-then-reset pattern is used for every
                                // failure: an item with no recipe here, a stack larger than one
                                // next, and an empty or foreign-domain slot after that.
                                if (SendMeditationCreationMessage)
                                {

                                    SendMeditationCreationMessage = false;

                                    RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-yourmanareactionsubsides");

                                }

                                MeditationCreationCounter = 0;
                            }

                        }
                        else
                        {

                            if (SendMeditationCreationMessage)
                            {

                                SendMeditationCreationMessage = false;

                                RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-yourmanareactionsubsides");

                            }

                            MeditationCreationCounter = 0;
                        }

                    }
                    else
                    {

                        if (SendMeditationCreationMessage)
                        {

                            SendMeditationCreationMessage = false;

                            RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-yourmanareactionsubsides");

                        }

                        MeditationCreationCounter = 0;
                    }

                }
                else
                {
                    // secondary safety check

                    MeditationCreationTicker = 0.0f;
                }



            }
        }

        /// <summary>
        /// Returns true once the configured number of seconds has passed since lastSitTimerTotalMs,
        /// counted in milliseconds. With a setting of 3 and a last end at 10000 ms, meditation is
        /// allowed again from 13000 ms. The 1000L keeps the multiplication in long arithmetic.
        /// </summary>
        private bool TimeLapseCanStartMeditating()
        {
            return (lastSitTimerTotalMs + DravoLor.config.ENTITYBEHAVIOR_MEDITATION_TIMETOACTIVATE * 1000L <= entity.World.ElapsedMilliseconds);
        }

        /// <summary>
        /// Assumes a client API. On a server the cast yields null and the next line throws, so
        /// callers must only run this on the client.
        /// </summary>
        private void InitParticleEffects()
        {

            capi = entity.Api as ICoreClientAPI;
            // isSelf records whether this behavior belongs to the locally controlled player.
            // UpdateSounds uses it so cast sounds play only for one's own character.
            isSelf = ((EntityPlayer)capi.World.Player.Entity).EntityId == entity.EntityId;
            capi.Event.RegisterAsyncParticleSpawner(AsyncParticleSpawn);

        }

        /// <summary>
        /// Runs as the registered async particle spawner. It first handles the one-shot success
        /// effect, then spawns continuous meditation particles. Creation particles are added only
        /// when the held item and current mana would pass the same checks RunMeditationManaRegen
        /// uses.
        /// </summary>
        public bool AsyncParticleSpawn(float dt, IAsyncParticleManager manager)
        {

            // The default of false covers entities on which the flag was never set.
            if (this.entity.WatchedAttributes.GetBool("player-watchedattribute-meditationcreation-success_rm", false))
            {

                // The finish sound is played from the spawner, so it plays alongside the finish
                // particles whenever the success flag is seen.
                RMHelpers.SendPacketPlaySoundAtLocation(this.entity.World, "game:sounds/tutorialstepsuccess.ogg", entity.Pos.X, entity.Pos.Y, entity.Pos.Z, 1.0f, 8.0f, 2.0f);

                ParticleSystem.SpawnParticlePlayerMeditationCreationFinishShell(manager, entity, true);

                ParticleSystem.SpawnParticlePlayerMeditationCreationFinishMovement(manager, entity, true);

                // The flag is cleared and marked dirty so later spawner calls skip this block.
                // Without this the finish effect would repeat every call.
                this.entity.WatchedAttributes.SetBool("player-watchedattribute-meditationcreation-success_rm", false);
                this.entity.WatchedAttributes.MarkPathDirty("player-watchedattribute-meditationcreation-success_rm");
            }



            if (MeditationActive)
            {

                // Basic meditation particles appear whenever meditation is active, whatever the
                // player is holding.
                ParticleSystem.SpawnParticlePlayerMeditationBasic(manager, entity, true);

                if (MeditationActive)
                {
                    if (entity != null && entity is EntityPlayer entityPlayer)
                    {
                        if (entityPlayer != null)
                        {
                            ItemSlot heldSlot = entityPlayer.ActiveHandItemSlot;
                            if (heldSlot != null)
                            {


                                ItemStack heldItem = heldSlot.Itemstack;
                                if (heldItem != null)
                                {


                                    AssetLocation heldItemCode = heldItem.Collectible.Code;

                                    // Uses the same domain and single-item rules as the creation
                                    // logic, so particles only hint at items that could actually
                                    // transform.
                                    if ((heldItemCode.Domain.Equals("game") || heldItemCode.Domain.Equals("dravolor"))
                                         && heldItem?.StackSize == 1)
                                    {


                                        // Each recipe branch is a separate check, but the item
                                        // paths do not overlap, so at most one spawn call runs per
                                        // frame. The mana threshold matches the creation cost, so
                                        // particles stop once mana no longer covers it.
                                        if (heldItemCode.Path.Equals("stick") && CurrentMana >= DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_STICK)
                                        {
                                            ParticleSystem.SpawnParticlePlayerMeditationCreation(manager, entity, true);
                                        }
                                        if (heldItemCode.Path.Equals("bamboostakes") && CurrentMana >= DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BAMBOO)
                                        {
                                            ParticleSystem.SpawnParticlePlayerMeditationCreation(manager, entity, true);
                                        }
                                        if (heldItemCode.Path.Equals("bone") && CurrentMana >= DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BONE)
                                        {
                                            ParticleSystem.SpawnParticlePlayerMeditationCreation(manager, entity, true);
                                        }
                                        if ((heldItemCode.Path.Equals("plank-birch") || heldItemCode.Path.Equals("plank-oak") || heldItemCode.Path.Equals("plank-maple") || heldItemCode.Path.Equals("plank-pine")
                                           || heldItemCode.Path.Equals("plank-acacia") || heldItemCode.Path.Equals("plank-kapok") || heldItemCode.Path.Equals("plank-baldcypress") || heldItemCode.Path.Equals("plank-larch")
                                           || heldItemCode.Path.Equals("plank-redwood") || heldItemCode.Path.Equals("plank-ebony") || heldItemCode.Path.Equals("plank-walnut")
                                           || heldItemCode.Path.Equals("plank-purpleheart")) && CurrentMana >= DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER2_WOODVARIANT)
                                        {

                                            ParticleSystem.SpawnParticlePlayerMeditationCreation(manager, entity, true);
                                        }
                                        if ((heldItemCode.Path.Equals("rod-eldrathium") || heldItemCode.Path.Equals("rod-silver") || heldItemCode.Path.Equals("rod-bismuth")
                                           || heldItemCode.Path.Equals("rod-bismuthbronze") || heldItemCode.Path.Equals("rod-cupronickel") || heldItemCode.Path.Equals("rod-meteoriciron")
                                           || heldItemCode.Path.Equals("rod-electrum")) && CurrentMana >= DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER3_METALVARIANT)
                                        {
                                            ParticleSystem.SpawnParticlePlayerMeditationCreation(manager, entity, true);
                                        }
                                        if (heldItemCode.Path.Equals("gear-rusty") && CurrentMana >= DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_PRIMORDIALFRAGMENT)
                                        {
                                            ParticleSystem.SpawnParticlePlayerMeditationCreation(manager, entity, true);
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }

            return true;

        }

        /// <summary>
        /// Only acts for the local player. While a spell is being cast with time remaining, it
        /// starts the cast sound if it is not playing. Otherwise it fades the sound to zero over
        /// 0.1425 seconds, with Dispose as the completion callback.
        /// </summary>
        public void UpdateSounds(float dt)
        {


            if (isSelf)
            {
                if (IsCastingSpell && CurrentSpellCastTimer > 0)
                {


                    // Returns early when the sound object was never created, so the Start and
                    // FadeTo calls below are only reached with a sound object to act on.
                    if (!isSelf || spellCastingStart == null) return;
                    if (!spellCastingStart.IsPlaying)
                    {
                        spellCastingStart.Start();
                    }
                    spellCastingStart.FadeTo(0.5, 0, (s) => s.Dispose());

                }
                else
                {
                    spellCastingStart?.FadeTo(0, 0.1425f, (s) => s.Dispose());
                }
            }

        }

        /// <summary>
        /// Plays only on the server. The call passes no player, a pitch randomization of 1.0, a
        /// range of 12 and a volume of 0.15, at the entity's position.
        /// </summary>
        public void UpdateSoundsForTierLevelUp()
        {
            if (entity.World.Side == EnumAppSide.Server)
            {
                // Loaded from the mod's own sound assets through an AssetLocation with the
                // dravolor domain.
                entity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/leveluptier.ogg"), entity.Pos.X, entity.Pos.Y, entity.Pos.Z, null, EnumSoundType.Entity, 1.0f, 12.0f, 0.15f);
            }
        }

        /// <summary>
        /// Chooses how to send the opening spell effect from the temporal stability setting, then
        /// unlocks tier one. RunUnlocksForMagicTier1 sends its own effect packet with the player's
        /// UID, so both paths send the effect twice.
        /// </summary>
        public void FirstTimeTryToUnlockMagic()
        {

            // extra startup checks for a specific cases

            if (this.entity.Api.World.Config.HasAttribute("temporalStability")
                       && this.entity.Api.World.Config.GetBool("temporalStability"))
            {


                // With the setting on, the first effect packet carries an empty player UID. The
                // setting-off branch passes the player's UID instead.
                RMHelpers.SendPacketSpellEffectEntityPos(this.entity.World, this.entity.Pos, entity.EntityId, 5f, ESpellSchool.world.ToString(), "");

                // Non-player entities get the effect packet but no unlock.
                if (this.entity is EntityPlayer playerbase1)
                {


                    RunUnlocksForMagicTier1(playerbase1);

                }

            }
            else
            {

                if (entity is EntityPlayer player)
                {


                    RMHelpers.SendPacketSpellEffectEntityPos(this.entity.World, this.entity.Pos, entity.EntityId, 5f, ESpellSchool.world.ToString(), player.PlayerUID);



                    RunUnlocksForMagicTier1(player);
                }
            }
        }


        /// <summary>
        /// Resets the player to a fresh tier-one state. It recomputes total maximum mana from the
        /// player, armor and researched parts plus the configured starting mana, fills current mana
        /// and clears the experience counter. It also selects the nospell entry, so
        /// DravoLor.FullSpellDictionary must contain a nospell key or the lookups throw.
        /// </summary>
        public void RunUnlocksForMagicTier1(EntityPlayer player)
        {

            RMHelpers.SendPacketSpellEffectEntityPos(this.entity.World, this.entity.Pos, entity.EntityId, 5f, ESpellSchool.world.ToString(), player.PlayerUID);

            // The level-up sound only plays when this runs on the server, because
            // UpdateSoundsForTierLevelUp checks the side.
            UpdateSoundsForTierLevelUp();

            // A new AchievementSystemRM is made for each call to register the unlock achievement
            // for this player.
            var achivementValidator = new AchievementSystemRM();

            achivementValidator.AddAchievement(EAchievementTriggers.achievementunlockmagic.ToString(), player, true);

            IsMagicUnlocked = true;

            // The player's own share of maximum mana restarts at zero. The total then comes only
            // from armor, research and the configured starting amount.
            PlayerMaxMana = 0;

            // For example, armor 10, research 5 and a starting value of 20 give a total and
            // current mana of 35.
            TotalMaxMana = PlayerMaxMana + ArmorMaxMana + ResearchedMaxMana + DravoLor.config.ENTITYBEHAVIOR_MAXMANA_STARTINGPLAYERMANA;

            CurrentMana = TotalMaxMana;

            CurrentExpToNextMaxManaLevel = 0f;

            // The experience threshold is taken for level 1, matching the experience reset above.
            MaxExpToNextMaxManaLevel = GetMaxExpToNextMaxManaLevel(1);

            CastingToolCurrentlySelectedSpellName = ESpellNames.nospell.ToString();

            CastingToolCurrentlySelectedSpellSanctumSlot = 0;

            CastingToolCurrentlySelectedSpellManaCost = DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].ManaCost;

            CastingToolCurrentlySelectedSpellCastTime = DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].CastTime;

            CastingToolCurrentlySelectedSpellRange = DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].Range;

            if (entity.World.Side == EnumAppSide.Server && entity is EntityPlayer)
            {

                // The lookup by UID is cast to IServerPlayer. The result is used without a null
                // check for the two notification messages.
                IServerPlayer serverPlayer = entity.World.PlayerByUid((entity as EntityPlayer).PlayerUID) as IServerPlayer;

                serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-youpeeredintotheabyssthishasbeennoticed"), EnumChatType.Notification);

                serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-playermagictierincreased"), EnumChatType.Notification);



            }

            // update client manabar

            if (entity.World.Side == EnumAppSide.Client)
            {

                // ToList takes a snapshot of the loaded dialogs before looping. Only the mana bar
                // HUD is rebuilt, and its "manabar" composer is recomposed so the new maximum
                // shows at once.
                foreach (var val in capi.Gui.LoadedGuis.ToList<GuiDialog>())
                {
                    if (val is HudPlayerManaBarRM manabar)
                    {
                        manabar.ComposeGuisManaBar();
                        string key = "manabar";
                        manabar.Composers[key].ReCompose();
                    }
                }

            }


            if (entity.World.Side == EnumAppSide.Server)
            {

                // The selected spell's name and stats are copied from the nospell entry into
                // watched attributes. The MarkPathDirty calls that follow queue each path for
                // syncing to clients.
                this.entity.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", ESpellNames.nospell.ToString());

                this.entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].ManaCost);

                this.entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].CastTime);

                this.entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-duration_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].Duration);

                this.entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-damage_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].Damage);

                this.entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-stats_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].Stats);

                this.entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-effect_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].Effect);

                this.entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-range_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].Range);


                this.entity.WatchedAttributes.MarkPathDirty("entitybehavior-castingtool-currentlyselectedspell-name_rm");

                this.entity.WatchedAttributes.MarkPathDirty("entitybehavior-castingtool-currentlyselectedspell-manacost_rm");

                this.entity.WatchedAttributes.MarkPathDirty("entitybehavior-castingtool-currentlyselectedspell-casttime_rm");

                this.entity.WatchedAttributes.MarkPathDirty("entitybehavior-castingtool-currentlyselectedspell-duration_rm");

                this.entity.WatchedAttributes.MarkPathDirty("entitybehavior-castingtool-currentlyselectedspell-damage_rm");

                this.entity.WatchedAttributes.MarkPathDirty("entitybehavior-castingtool-currentlyselectedspell-stats_rm");

                this.entity.WatchedAttributes.MarkPathDirty("entitybehavior-castingtool-currentlyselectedspell-effect_rm");

                this.entity.WatchedAttributes.MarkPathDirty("entitybehavior-castingtool-currentlyselectedspell-range_rm");

            }


            // This second mana bar rebuild repeats the one above. On the client both loops run,
            // because the server block between them is skipped.
            if (entity.World.Side == EnumAppSide.Client)
            {

                foreach (var val in capi.Gui.LoadedGuis.ToList<GuiDialog>())
                {
                    if (val is HudPlayerManaBarRM manabar)
                    {
                        manabar.ComposeGuisManaBar();
                        string key = "manabar";
                        manabar.Composers[key].ReCompose();
                    }
                }

            }
        }

        /// <summary>
        /// Admin variant that skips the temporal stability check. It always sends the effect with
        /// the player's UID before unlocking, and does nothing for non-player entities.
        /// </summary>
        public void FirstTimeTryToUnlockMagicAdminTool()
        {


            if (this.entity is EntityPlayer entityPlayer)
            {


                RMHelpers.SendPacketSpellEffectEntityPos(this.entity.World, this.entity.Pos, entity.EntityId, 5f, ESpellSchool.world.ToString(), entityPlayer.PlayerUID);

                RunUnlocksForMagicTier1(entityPlayer);

            }

        }
    }
}
