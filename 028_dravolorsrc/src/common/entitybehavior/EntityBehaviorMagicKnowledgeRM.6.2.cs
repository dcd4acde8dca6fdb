/*
 * Runs a player's meditation on a per-call time step. Once a second it asks for mana regeneration
 * and, when the world uses temporal stability, a stability drain; these are sent as packets from
 * the client side. On a separate once-a-second cycle it watches the single item in the active
 * hand, and after five qualifying seconds with enough mana it asks for that item to be replaced by
 * a wand or fragment. Both cycles share the MeditationActive flag, MeditationCreationCounter and
 * the message flag, and a successful conversion ends meditation. The regen checks use the mana
 * values passed in, while conversion costs are checked against the CurrentMana field.
 */
using dravolor.src.common.block.utility;
using dravolor.src.common.item.tool;
using dravolor.src.common.item.tool.wipdisabled;
using dravolor.src.system;
using dravolor.src.system.enums;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.entitybehavior
{
    public partial class EntityBehaviorMagicKnowledgeRM : EntityBehavior
    {
        #region Regen Logic

        /// <summary>
        /// Meant to be called repeatedly with the seconds elapsed since the last call, and returns
        /// nothing. currentmanaIn and maxmanaIn gate regeneration and the item-reaction message.
        /// Results leave as packets or as changes to fields of this behavior.
        /// </summary>
        private void RunMeditationManaRegen(EntityPlayer playerIn, int currentmanaIn, int maxmanaIn, float deltaTime)
        {
            // Frame time builds up until more than one second has passed, and the ticker is then
            // set to zero rather than reduced by one, so leftover time is dropped. With steps of
            // 0.3 the total goes 0.3, 0.6, 0.9, 1.2, the block runs on the fourth call, and
            // counting restarts from zero.
            oneSecAccumMeditationTicker += deltaTime;
            if (oneSecAccumMeditationTicker > 1.0f)
            {
                oneSecAccumMeditationTicker = 0;

                // Regeneration only happens while meditating and below the maximum. When
                // currentmanaIn is equal to or above maxmanaIn, the whole branch is skipped,
                // including the stability drain and the talisman check.
                if (MeditationActive && currentmanaIn < maxmanaIn)                                       //setting up for meditation regen
                {
                    // There are two modes. If the world config has temporalStability switched on,
                    // regen is tied to the player's stability and to the talisman bonus. Otherwise
                    // the else branch further down replenishes mana with no stability checks.
                    if (entity.Api.World.Config.HasAttribute("temporalStability") && entity.Api.World.Config.GetBool("temporalStability"))
                    {
                        // When the world uses stability but this entity has no temporalStability
                        // watched attribute, no drain or regen is requested this second and
                        // MeditationStabilityLoss keeps its old value.
                        if (entity.WatchedAttributes.HasAttribute("temporalStability"))
                        {
                            // MeditationStabilityLoss is recomputed every second from what the
                            // player is looking at. It becomes 3.9 when the targeted block is a
                            // BlockTalismanOfResonanceRM, and 0 when it is another block or
                            // nothing is hit within picking range.
                            if(RayTraceDestinationSelectedBlockPosition(playerIn, GlobalConstants.DefaultPickingRange) != null)       //for special magic boosters placed in the world
                            {
                                BlockPos destblockposition = RayTraceDestinationSelectedBlockPosition(playerIn, 5.0f);
                                // The is test also accepts subclasses of
                                // BlockTalismanOfResonanceRM.
                                if (playerIn.World.BlockAccessor.GetBlock(destblockposition) is BlockTalismanOfResonanceRM)
                                {
                                    // This class check and its else branches all assign the same
                                    // 3.9. The talisman therefore gives the same loss whether or
                                    // not the player has the RustMageClassName class, or any class
                                    // attribute at all.
                                    if (entity.WatchedAttributes.HasAttribute(WACharacterClassStringName))
                                    {
                                        if (entity.WatchedAttributes.GetString(WACharacterClassStringName).Equals(RustMageClassName))
                                        {
                                            if(MeditationStabilityLoss != 3.9f)
                                                MeditationStabilityLoss = 3.9f;
                                        }
                                        else
                                        {
                                            if (MeditationStabilityLoss != 3.9f)
                                                MeditationStabilityLoss = 3.9f;
                                        }
                                    }
                                    else
                                    {
                                        if (MeditationStabilityLoss != 3.9f)
                                            MeditationStabilityLoss = 3.9f;
                                    }
                                }
                                else
                                {
                                    // Looking at any block other than the talisman clears the
                                    // bonus back to 0.
                                    if (MeditationStabilityLoss != 0.0f)
                                        MeditationStabilityLoss = 0.0f;
                                }
                            }
                            else
                            {
                                // With nothing targeted in range the bonus is cleared as well.
                                if (MeditationStabilityLoss != 0.0f)
                                    MeditationStabilityLoss = 0.0f;
                            }

                            // While the talisman loss is below TemporalStabilityDrain, a reduced
                            // drain is sent; once the loss reaches or exceeds the drain, no
                            // stability is drained this second. For example, with a drain of 5 a
                            // loss of 3.9 still passes. A drain of 3.9 or less would send nothing
                            // while the player looks at the talisman.
                            if(MeditationStabilityLoss < TemporalStabilityDrain)          //turned off if the numbers match here
                            {
                                // Enlightenment counts if the trait appears anywhere in the
                                // extraTraits array. The loop does not stop at the first match,
                                // and a missing attribute leaves the flag false.
                                bool resulttraitenlightenment = false;
                                if (playerIn.WatchedAttributes.HasAttribute("extraTraits"))
                                {
                                    string[] toconvert = playerIn.WatchedAttributes.GetStringArray("extraTraits");
                                    foreach (string toeval in toconvert)
                                        if (toeval.Equals(EnlightenmentTraitName))
                                            resulttraitenlightenment = true;
                                }

                                //get class and do logic with traits if enabled
                                if (entity.WatchedAttributes.HasAttribute(WACharacterClassStringName) && entity.WatchedAttributes.GetString(WACharacterClassStringName).Equals(RustMageClassName))
                                    resulttraitenlightenment = true;

                                // RustMageClassName players count as enlightened even without the
                                // trait, through the class check just above. Enlightenment only
                                // lowers the drain when no talisman is targeted: with a drain of 5
                                // that is (5 - 2) / 100 = 0.03 instead of 0.05. At a talisman both
                                // groups send the talisman figure, such as (5 - 3.9) / 100 =
                                // 0.011.
                                if (resulttraitenlightenment)
                                {
                                    // Drain packets are only sent from the client side; on the
                                    // server this step sends nothing.
                                    if (entity.World.Side.IsClient())
                                    {
                                        // MeditationStabilityLoss is either 0 or 3.9 here, so this
                                        // test separates the talisman case from the plain one.
                                        if (MeditationStabilityLoss > 0)
                                            RMHelpers.SendPacketPlayerTemporalStabilityDrained(entity.World, (TemporalStabilityDrain - MeditationStabilityLoss) / 100.0f);
                                        else
                                            RMHelpers.SendPacketPlayerTemporalStabilityDrained(entity.World, (TemporalStabilityDrain - 2.0f) / 100.0f);
                                    }
                                }
                                else
                                {
                                    // Without enlightenment and without a talisman, the full drain
                                    // is requested, for example 5 / 100 = 0.05.
                                    if (entity.World.Side.IsClient())
                                    {
                                        if(MeditationStabilityLoss > 0)
                                            RMHelpers.SendPacketPlayerTemporalStabilityDrained(entity.World, (TemporalStabilityDrain - MeditationStabilityLoss) / 100.0f);
                                        else
                                            RMHelpers.SendPacketPlayerTemporalStabilityDrained(entity.World, TemporalStabilityDrain / 100.0f);
                                    }
                                }
                                    
                            }

                            // Mana is only restored while the player's stability is at least 0.03,
                            // and a missing attribute reads as 0 through the default. The drain
                            // requested above does not lower the value read here within the same
                            // call, because it only goes out as a packet.
                            if (playerIn.WatchedAttributes.GetDouble("temporalStability", 0) >= 0.03)
                            {
                                if (currentmanaIn < maxmanaIn)       //only recover magic to max buffer at most and only when there is temporal stability
                                {
                                    // A mana focus tool (ItemToolFocusManaRegenRM) in the left
                                    // hand adds one point per second to the regen amount. It also
                                    // loses durability through DamageItem each second it
                                    // contributes. That damage call has no side check, so it runs
                                    // on whichever side executes this method.
                                    int consumemognificationobject = 0;
                                    // The left hand is read through EntityAgent, while the
                                    // conversions below use the active hand slot.
                                    ItemSlot lefthandslot = ((EntityAgent)playerIn).LeftHandItemSlot;
                                    if (lefthandslot.Empty == false)
                                    {
                                        // Blocks held in the left hand are skipped before the tool
                                        // type is tested.
                                        if (lefthandslot.Itemstack.Class == EnumItemClass.Item)
                                        {
                                            if (lefthandslot.Itemstack.Item is ItemToolFocusManaRegenRM)           //left hand mana siphoning tool
                                            {
                                                consumemognificationobject = 1;
                                                lefthandslot.Itemstack.Item.DamageItem(playerIn.World, playerIn, lefthandslot);
                                            }
                                        }
                                    }

                                    // The blended manaregen stat is truncated by the int cast
                                    // before the focus bonus is added. A blended 1.7 gives 1, or 2
                                    // with the focus, and a stat below 1 gives 0 without a focus.
                                    if (entity.World.Side.IsClient())
                                        RMHelpers.SendPacketPlayerManaReplenished(entity.World, (int)playerIn.Stats.GetBlended("manaregen") + consumemognificationobject);
                                }
                            }

                        }
                    }
                    else
                    {
                        // Without world stability, regen is limited only by the mana cap, and the
                        // focus tool bonus and its durability loss do not apply.
                        if (currentmanaIn < maxmanaIn)       //only recover magic to max buffer at most
                        {
                            if (entity.World.Side.IsClient())
                                RMHelpers.SendPacketPlayerManaReplenished(entity.World, (int)playerIn.Stats.GetBlended("manaregen"));
                        }
                    }

                    
                }

                // Leaving meditation clears the conversion progress, so the next meditation starts
                // the five-second count from zero.
                if (!MeditationActive)                      //resetting for meditation regen
                {
                    if (MeditationCreationCounter > 0)
                        MeditationCreationCounter = 0;
                }

                // If the passed mana exceeds the passed maximum, the CurrentMana field is set to
                // TotalMaxMana. This runs whether or not meditation is active, but only on the
                // once-per-second tick.
                if(currentmanaIn > maxmanaIn)       //more errorchecking
                {
                    CurrentMana = TotalMaxMana;
                }
            }

            // Conversion has its own ticker, so its one-second cycle is separate from the regen
            // cycle above and keeps running even when mana is full.
            MeditationCreationTicker += deltaTime;
            if (MeditationCreationTicker > 1.0f)
            {
                MeditationCreationTicker = 0;

                if (MeditationActive)                                       //setting up for meditation conversions
                {
                    // This is true when a single held item from the game or dravolor domain has
                    // one of the convertible paths, and currentmanaIn already covers that path's
                    // configured cost. A stack of two or more never qualifies. The result only
                    // drives the two messages below, not the conversion itself.
                    bool manareactstoheldobject = playerIn.ActiveHandItemSlot.Empty == false && (playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Domain.Equals("game") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Domain.Equals("dravolor")) && playerIn.ActiveHandItemSlot.Itemstack.StackSize == 1 &&
                        ((playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("stick") && currentmanaIn >= DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_STICK) ||
                        (playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("bamboostakes") && currentmanaIn >= DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BAMBOO) ||
                        (playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("bone") && currentmanaIn >= DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BONE) ||
                        ((playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-birch") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-oak") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-maple") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-pine") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-acacia") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-kapok") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-baldcypress") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-larch") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-redwood") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-ebony") || 
                        playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-walnut") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-purpleheart")) && currentmanaIn >= DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER2_WOODVARIANT) ||
                        ((playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-eldrathium") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-silver") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-bismuth") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-bismuthbronze") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-cupronickel") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-meteoriciron") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-electrum")) && currentmanaIn >= DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER3_METALVARIANT) ||
                        (playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("gear-rusty") && currentmanaIn >= DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_PRIMORDIALFRAGMENT));

                    // The flag makes each message fire once per change. The reacts message is sent
                    // when the held item starts to qualify, and the subsides message only when it
                    // stops after having qualified, not every second.
                    if (manareactstoheldobject)
                    {
                        if (!SendMeditationCreationMessage)
                        {
                            SendMeditationCreationMessage = true;
                            RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-yourmanareactstotheheldobject");
                        }
                    }
                    else
                    {
                        if (SendMeditationCreationMessage)
                        {
                            SendMeditationCreationMessage = false;
                            RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-yourmanareactionsubsides");
                        }
                    }

                    //try conversions
                    if (playerIn.ActiveHandItemSlot.Empty == false && (playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Domain.Equals("game") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Domain.Equals("dravolor")) && playerIn.ActiveHandItemSlot.Itemstack.StackSize == 1 && (playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("stick") || 
                        playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("bamboostakes") ||
                        playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("bone") ||
                        playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-birch") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-oak") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-maple") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-pine") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-acacia") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-kapok") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-baldcypress") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-larch") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-redwood") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-ebony") || 
                        playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-walnut") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-purpleheart") ||
                        playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-eldrathium") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-silver") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-bismuth") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-bismuthbronze") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-cupronickel") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-meteoriciron") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-electrum") ||
                        playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("gear-rusty")))       //sticks    //magic wand tiers
                    {
                        // The counter grows by one each second a convertible item is held, even
                        // when mana is short. The cost is only checked once the counter reaches 5.
                        MeditationCreationCounter++;

                        // After five qualifying seconds, one conversion is attempted for the held
                        // path.
                        if (MeditationCreationCounter >= 5)
                        {
                            // These branches test the CurrentMana field rather than currentmanaIn.
                            // Each one also requires its own item path, so at most one can run per
                            // attempt.
                            if (CurrentMana >= DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_STICK && playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("stick"))
                            {
                                // The stick branch always produces the tier-one stick wand; the
                                // tochange check repeats the branch condition.
                                string tosend = "toolprotowand-stick-tier1";
                                string tochange = playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path;
                                if(tochange.Equals("stick"))
                                    tosend = "toolprotowand-stick-tier1";
                                // The client asks for the held stack to be replaced. The namespace
                                // is fixed to dravolor, whichever domain the input item had.
                                RMHelpers.SendPacketActiveHandItemSlotItemStackOverwrite(playerIn.World, "dravolor", tosend);
                                // The configured cost goes out in a mana-consumed request. The
                                // second argument differs between branches: 3 here and for bamboo
                                // and bone, 4 for the fragment, 6 for planks and 9 for rods.
                                RMHelpers.SendPacketPlayerManaConsumed(playerIn.World, DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_STICK, 3);
                                RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-theheldobjecthasbeentransformedintosomethingnew");
                                // The stick, bamboo, bone and rusty gear conversions all report
                                // the same wand-crafting achievement trigger. The plank and rod
                                // branches send no achievement packet.
                                RMHelpers.SendPacketPlayerMagicalAchievementUnlock(playerIn.World, EAchievementTriggers.achievementmanainfusioncraftwand.ToString(), true);

                                // Clearing the flag stops a subsides message from being sent for
                                // the converted item. If a qualifying item is held in a later
                                // meditation, the reacts message is sent again.
                                if (SendMeditationCreationMessage)
                                    SendMeditationCreationMessage = false;

                                // The success flag is set in the entity's watched attributes and
                                // its path is marked dirty so the change is synced. Nothing in
                                // this method sets it back to false.
                                entity.WatchedAttributes.SetBool("player-watchedattribute-meditationcreation-success_rm", true);
                                entity.WatchedAttributes.MarkPathDirty("player-watchedattribute-meditationcreation-success_rm");

                                // Meditation is ended both by packet and locally. With
                                // MeditationActive false, the next creation tick skips the
                                // conversion block, so no second conversion can follow in this
                                // meditation.
                                RMHelpers.SendPacketPlayerMeditationActive(entity.World, false);
                                MeditationActive = false;
                                // The world time of the conversion is stored in
                                // lastSitTimerTotalMs.
                                lastSitTimerTotalMs = entity.World.ElapsedMilliseconds;
                                if (MeditationCreationCounter > 0)
                                    MeditationCreationCounter = 0;
                            }
                            else if (CurrentMana >= DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BAMBOO && playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("bamboostakes"))
                            {
                                // Bamboo stakes become the tier-one bamboo wand. The cost,
                                // message, achievement and shutdown steps are the same as in the
                                // stick branch.
                                string tosend = "toolprotowand-bamboo-tier1";
                                string tochange = playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path;
                                if (tochange.Equals("bamboostakes"))
                                    tosend = "toolprotowand-bamboo-tier1";
                                RMHelpers.SendPacketActiveHandItemSlotItemStackOverwrite(playerIn.World, "dravolor", tosend);
                                RMHelpers.SendPacketPlayerManaConsumed(playerIn.World, DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BAMBOO, 3);
                                RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-theheldobjecthasbeentransformedintosomethingnew");
                                RMHelpers.SendPacketPlayerMagicalAchievementUnlock(playerIn.World, EAchievementTriggers.achievementmanainfusioncraftwand.ToString(), true);

                                if (SendMeditationCreationMessage)
                                    SendMeditationCreationMessage = false;

                                entity.WatchedAttributes.SetBool("player-watchedattribute-meditationcreation-success_rm", true);
                                entity.WatchedAttributes.MarkPathDirty("player-watchedattribute-meditationcreation-success_rm");

                                RMHelpers.SendPacketPlayerMeditationActive(entity.World, false);
                                MeditationActive = false;
                                lastSitTimerTotalMs = entity.World.ElapsedMilliseconds;
                                if (MeditationCreationCounter > 0)
                                    MeditationCreationCounter = 0;
                            }
                            else if (CurrentMana >= DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BONE && playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("bone"))
                            {
                                // For a bone, the first value assigned is always replaced by the
                                // bone wand, because this branch already requires the bone path.
                                string tosend = "toolprotowand-stick-tier1";
                                string tochange = playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path;
                                if (tochange.Equals("bone"))
                                    tosend = "toolprotowand-bone-tier1";
                                RMHelpers.SendPacketActiveHandItemSlotItemStackOverwrite(playerIn.World, "dravolor", tosend);
                                RMHelpers.SendPacketPlayerManaConsumed(playerIn.World, DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BONE, 3);
                                RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-theheldobjecthasbeentransformedintosomethingnew");
                                RMHelpers.SendPacketPlayerMagicalAchievementUnlock(playerIn.World, EAchievementTriggers.achievementmanainfusioncraftwand.ToString(), true);

                                if (SendMeditationCreationMessage)
                                    SendMeditationCreationMessage = false;

                                entity.WatchedAttributes.SetBool("player-watchedattribute-meditationcreation-success_rm", true);
                                entity.WatchedAttributes.MarkPathDirty("player-watchedattribute-meditationcreation-success_rm");

                                RMHelpers.SendPacketPlayerMeditationActive(entity.World, false);
                                MeditationActive = false;
                                lastSitTimerTotalMs = entity.World.ElapsedMilliseconds;
                                if (MeditationCreationCounter > 0)
                                    MeditationCreationCounter = 0;
                            }
                            else if (CurrentMana >= DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_PRIMORDIALFRAGMENT && playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("gear-rusty"))
                            {
                                // A rusty gear becomes a primordial fragment instead of a wand, at
                                // its own configured cost.
                                string tosend = "primordialfragment";
                                string tochange = playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path;
                                if (tochange.Equals("gear-rusty"))
                                    tosend = "primordialfragment";
                                RMHelpers.SendPacketActiveHandItemSlotItemStackOverwrite(playerIn.World, "dravolor", tosend);
                                RMHelpers.SendPacketPlayerManaConsumed(playerIn.World, DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_PRIMORDIALFRAGMENT, 4);
                                RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-theheldobjecthasbeentransformedintosomethingnew");
                                RMHelpers.SendPacketPlayerMagicalAchievementUnlock(playerIn.World, EAchievementTriggers.achievementmanainfusioncraftwand.ToString(), true);

                                if (SendMeditationCreationMessage)
                                    SendMeditationCreationMessage = false;

                                entity.WatchedAttributes.SetBool("player-watchedattribute-meditationcreation-success_rm", true);
                                entity.WatchedAttributes.MarkPathDirty("player-watchedattribute-meditationcreation-success_rm");

                                RMHelpers.SendPacketPlayerMeditationActive(entity.World, false);
                                MeditationActive = false;
                                lastSitTimerTotalMs = entity.World.ElapsedMilliseconds;
                                if (MeditationCreationCounter > 0)
                                    MeditationCreationCounter = 0;
                            }
                            
                            else if (CurrentMana >= DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER2_WOODVARIANT && (playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-birch") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-oak") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-maple") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-pine") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-acacia") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-kapok") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-baldcypress") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-larch") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-redwood") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-ebony") || 
                                playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-walnut") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("plank-purpleheart")))
                            {
                                // Each of the twelve plank species maps to the tier-two wand of
                                // the same wood, and every one of them costs the single
                                // wood-variant amount.
                                string tosend = "toolprotowand-stick-tier1";
                                string tochange = playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path;
                                if (tochange.Equals("plank-birch"))
                                    tosend = "toolprotowand-birch-tier2";
                                if (tochange.Equals("plank-oak"))
                                    tosend = "toolprotowand-oak-tier2";
                                if (tochange.Equals("plank-maple"))
                                    tosend = "toolprotowand-maple-tier2";
                                if (tochange.Equals("plank-pine"))
                                    tosend = "toolprotowand-pine-tier2";
                                if (tochange.Equals("plank-acacia"))
                                    tosend = "toolprotowand-acacia-tier2";
                                if (tochange.Equals("plank-kapok"))
                                    tosend = "toolprotowand-kapok-tier2";
                                if (tochange.Equals("plank-baldcypress"))
                                    tosend = "toolprotowand-baldcypress-tier2";
                                if (tochange.Equals("plank-larch"))
                                    tosend = "toolprotowand-larch-tier2";
                                if (tochange.Equals("plank-redwood"))
                                    tosend = "toolprotowand-redwood-tier2";
                                if (tochange.Equals("plank-ebony"))
                                    tosend = "toolprotowand-ebony-tier2";
                                if (tochange.Equals("plank-walnut"))
                                    tosend = "toolprotowand-walnut-tier2";
                                if (tochange.Equals("plank-purpleheart"))
                                    tosend = "toolprotowand-purpleheart-tier2";
                                RMHelpers.SendPacketActiveHandItemSlotItemStackOverwrite(playerIn.World, "dravolor", tosend);
                                RMHelpers.SendPacketPlayerManaConsumed(playerIn.World, DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER2_WOODVARIANT, 6);
                                RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-theheldobjecthasbeentransformedintosomethingnew");

                                if (SendMeditationCreationMessage)
                                    SendMeditationCreationMessage = false;

                                entity.WatchedAttributes.SetBool("player-watchedattribute-meditationcreation-success_rm", true);
                                entity.WatchedAttributes.MarkPathDirty("player-watchedattribute-meditationcreation-success_rm");

                                RMHelpers.SendPacketPlayerMeditationActive(entity.World, false);
                                MeditationActive = false;
                                lastSitTimerTotalMs = entity.World.ElapsedMilliseconds;
                                if (MeditationCreationCounter > 0)
                                    MeditationCreationCounter = 0;
                            }
                            else if (CurrentMana >= DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER3_METALVARIANT && (playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-eldrathium") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-silver") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-bismuth") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-bismuthbronze") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-cupronickel") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-meteoriciron") || playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("rod-electrum")))
                            {
                                // Each of the seven metal rods maps to the tier-three wand of the
                                // same metal, all at the single metal-variant cost.
                                string tosend = "toolprotowand-stick-tier1";
                                string tochange = playerIn.ActiveHandItemSlot.Itemstack.Collectible.Code.Path;
                                if (tochange.Equals("rod-eldrathium"))
                                    tosend = "toolprotowand-eldrathium-tier3";
                                if (tochange.Equals("rod-silver"))
                                    tosend = "toolprotowand-silver-tier3";
                                if (tochange.Equals("rod-bismuth"))
                                    tosend = "toolprotowand-bismuth-tier3";
                                if (tochange.Equals("rod-bismuthbronze"))
                                    tosend = "toolprotowand-bismuthbronze-tier3";
                                if (tochange.Equals("rod-cupronickel"))
                                    tosend = "toolprotowand-cupronickel-tier3";
                                if (tochange.Equals("rod-meteoriciron"))
                                    tosend = "toolprotowand-meteoriciron-tier3";
                                if (tochange.Equals("rod-electrum"))
                                    tosend = "toolprotowand-electrum-tier3";
                                RMHelpers.SendPacketActiveHandItemSlotItemStackOverwrite(playerIn.World, "dravolor", tosend);
                                RMHelpers.SendPacketPlayerManaConsumed(playerIn.World, DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER3_METALVARIANT, 9);
                                RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-theheldobjecthasbeentransformedintosomethingnew");

                                if (SendMeditationCreationMessage)
                                    SendMeditationCreationMessage = false;

                                entity.WatchedAttributes.SetBool("player-watchedattribute-meditationcreation-success_rm", true);
                                entity.WatchedAttributes.MarkPathDirty("player-watchedattribute-meditationcreation-success_rm");

                                RMHelpers.SendPacketPlayerMeditationActive(entity.World, false);
                                MeditationActive = false;
                                lastSitTimerTotalMs = entity.World.ElapsedMilliseconds;
                                if (MeditationCreationCounter > 0)
                                    MeditationCreationCounter = 0;
                            }
                            else
                            {
                                // This branch is reached when the held item qualifies by path but
                                // CurrentMana is below its cost. Zeroing the counter restarts the
                                // wait: with a cost of 10 and 8 mana, the counter runs from 1 to
                                // 5, resets, and repeats until mana is high enough.
                                if (MeditationCreationCounter > 0)
                                    MeditationCreationCounter = 0;
                            }
                        }
                    }
                    else
                    {
                        // Holding anything else, an empty hand or a stack larger than one clears
                        // progress, so switching items partway through the count starts it over.
                        if (MeditationCreationCounter > 0)
                            MeditationCreationCounter = 0;
                    }
                }
                else
                {
                    if (MeditationCreationTicker != 0)
                        MeditationCreationTicker = 0.0f;
                }
            }
        }

        #endregion

    }
}
