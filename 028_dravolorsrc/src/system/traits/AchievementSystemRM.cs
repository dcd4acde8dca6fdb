/*
 * Keeps each player's magic achievements as a string array in the player entity's watched
 * attributes, always under the key "entitybehavior-player-magicalachievements_rm". AddAchievement
 * reads that array, refuses the new name when a listed prerequisite is missing or the name is
 * already present, then writes the grown array back and marks the path dirty so the change is
 * synced. On the server it also sends a localized chat notice, and on request it plays effects
 * through TriggerSoundsAndParticles. The remove methods rewrite the same key, and the two check
 * methods only test membership in it. The class holds no fields, so all state lives on the entity.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using static Vintagestory.API.Client.CompositeTexture;

namespace dravolor.src.system.traits
{
    /// <summary>
    /// Stateless helper: every method reads and writes the player's attribute tree directly, so one
    /// instance can serve any number of players.
    /// </summary>
    public class AchievementSystemRM
    {


        public AchievementSystemRM()
        {

        }

        /// <summary>
        /// Silently ignores a null player; refused achievements also return silently, with no
        /// attribute write, chat message or effects.
        /// </summary>
        public void AddAchievement(string achievementIn, EntityPlayer player, bool triggersoundsandparticlesIn = false)
        {
            if (player == null) return;

            string[] playerTraits = player.WatchedAttributes.GetStringArray("entitybehavior-player-magicalachievements_rm");

            // With no stored array the achievement becomes the sole entry and none of the
            // prerequisite checks below run, so a player with no stored array gets any achievement
            // as their first entry.
            if (playerTraits == null)
            {
                playerTraits = new string[1] { achievementIn };
            }
            else //append new trait
            {

                // Each gate below pairs one required achievement with the achievement it unlocks.
                // For example, achievementrunicscroll3 needs achievementrunicscroll2, which needs
                // achievementrunicscroll1, which needs achievementunlockmagic, so all three
                // scrolls must be earned in order.
                if (!playerTraits.Contains(EAchievementTriggers.achievementunlockmagic.ToString()) && achievementIn.Equals(EAchievementTriggers.achievementcraftgatewaycore.ToString()))
                {
                    return;
                }

                if (!playerTraits.Contains(EAchievementTriggers.achievementunlockmagic.ToString()) && achievementIn.Equals(EAchievementTriggers.achievementunlockplayermagictier2.ToString()))
                {
                    return;
                }

                if (!playerTraits.Contains(EAchievementTriggers.achievementunlockplayermagictier2.ToString()) && achievementIn.Equals(EAchievementTriggers.achievementunlockplayermagictier3.ToString()))
                {
                    return;
                }

                if (!playerTraits.Contains(EAchievementTriggers.achievementunlockmagic.ToString()) && achievementIn.Equals(EAchievementTriggers.achievementelementalcrystal.ToString()))
                {
                    return;
                }

                if (!playerTraits.Contains(EAchievementTriggers.achievementunlockmagic.ToString()) && achievementIn.Equals(EAchievementTriggers.achievementrunicscroll1.ToString()))
                {
                    return;
                }

                if (!playerTraits.Contains(EAchievementTriggers.achievementrunicscroll1.ToString()) && achievementIn.Equals(EAchievementTriggers.achievementrunicscroll2.ToString()))
                {
                    return;
                }

                if (!playerTraits.Contains(EAchievementTriggers.achievementrunicscroll2.ToString()) && achievementIn.Equals(EAchievementTriggers.achievementrunicscroll3.ToString()))
                {
                    return;
                }

                if (!playerTraits.Contains(EAchievementTriggers.achievementunlockmagic.ToString()) && achievementIn.Equals(EAchievementTriggers.achievementmanainfusioncraftwand.ToString()))
                {
                    return;
                }

                if (!playerTraits.Contains(EAchievementTriggers.achievementmanainfusioncraftwand.ToString()) && achievementIn.Equals(EAchievementTriggers.achievementcraftthaumicfoundry.ToString()))
                {
                    return;
                }

                if (!playerTraits.Contains(EAchievementTriggers.achievementcraftthaumicfoundry.ToString()) && achievementIn.Equals(EAchievementTriggers.achievementbasicrituals.ToString()))
                {
                    return;
                }

                if (!playerTraits.Contains(EAchievementTriggers.achievementbasicrituals.ToString()) && achievementIn.Equals(EAchievementTriggers.achievementessenceandleylines.ToString()))
                {
                    return;
                }

                // One prerequisite, achievementessenceandleylines, gates three achievements at
                // once; of these, only achievementcraftarclightfurnace leads further, to
                // achievementcreaterunestone.
                if (!playerTraits.Contains(EAchievementTriggers.achievementessenceandleylines.ToString()) && 
                (achievementIn.Equals(EAchievementTriggers.achievementcelestialprism.ToString()) 
                || achievementIn.Equals(EAchievementTriggers.achievementdevouringvoid.ToString()) 
                || achievementIn.Equals(EAchievementTriggers.achievementcraftarclightfurnace.ToString())
                ))
                {
                    return;
                }

                if (!playerTraits.Contains(EAchievementTriggers.achievementcraftarclightfurnace.ToString()) && achievementIn.Equals(EAchievementTriggers.achievementcreaterunestone.ToString()))
                {
                    return;
                }

                if (!playerTraits.Contains(EAchievementTriggers.achievementcreaterunestone.ToString()) && achievementIn.Equals(EAchievementTriggers.achievementspellforge.ToString()))
                {
                    return;
                }

                if (!playerTraits.Contains(EAchievementTriggers.achievementspellforge.ToString()) && achievementIn.Equals(EAchievementTriggers.achievementoculusandgrimoire.ToString()))
                {
                    return;
                }

                if (!playerTraits.Contains(EAchievementTriggers.achievementoculusandgrimoire.ToString()) && achievementIn.Equals(EAchievementTriggers.achievementsanctum.ToString()))
                {
                    return;
                }

                if (!playerTraits.Contains(EAchievementTriggers.achievementsanctum.ToString()) && achievementIn.Equals(EAchievementTriggers.achievementmagearmor.ToString()))
                {
                    return;
                }

                if (!playerTraits.Contains(EAchievementTriggers.achievementmagearmor.ToString()) && achievementIn.Equals(EAchievementTriggers.achievementspellduplication.ToString()))
                {
                    return;
                }

                // achievementlunarmagic depends on achievementastralith, which has no gate of its
                // own in this method, so it can be added at any time.
                if (!playerTraits.Contains(EAchievementTriggers.achievementastralith.ToString()) && achievementIn.Equals(EAchievementTriggers.achievementlunarmagic.ToString()))
                {
                    return;
                }

                // achievementsoulmagic is gated on achievementnetherite rather than on any step of
                // the main magic chain.
                if (!playerTraits.Contains(EAchievementTriggers.achievementnetherite.ToString())
                    && achievementIn.Equals(EAchievementTriggers.achievementsoulmagic.ToString()))
                {
                    return;
                }

                //meditation and problem solving items come later
                if (!playerTraits.Contains(EAchievementTriggers.achievementmeditationinsightfirstresearch.ToString()) && (
                    achievementIn.Equals(EAchievementTriggers.achievementmeditationinsightmagicalblockscomplete.ToString())
                    || achievementIn.Equals(EAchievementTriggers.achievementmeditationinsightancientartifactscomplete.ToString())))
                {
                    return;
                }

                //no dups!
                if (playerTraits.Contains(achievementIn))
                {
                    // The duplicate check comes after the gates, so a blocked name and an
                    // already-held name both end in the same silent return.
                    return;
                }

                //add new trait
                playerTraits = playerTraits.Concat(new string[] { achievementIn }).ToArray();

            }



            // Both branches reach this point: the new single-entry array or the appended one is
            // stored, and MarkPathDirty flags the key so the watched attribute change is sent out.
            player.WatchedAttributes.SetStringArray("entitybehavior-player-magicalachievements_rm", playerTraits);
            player.WatchedAttributes.MarkPathDirty("entitybehavior-player-magicalachievements_rm");

           

            // The chat notice is built only on the server; the language key is the prefix plus the
            // raw achievement name, e.g. "dravolor:msg-triggerachievement-achievementsanctum".
            if (player.World.Side.IsServer())
            {
                IServerPlayer sPlayer = player.World.PlayerByUid(player.PlayerUID) as IServerPlayer;

                sPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-triggerachievement-" + achievementIn), EnumChatType.Notification, null);
            }

            // Effects are opt-in per call and run after the attribute write, on whichever side
            // called this method.
            if (triggersoundsandparticlesIn == true)
            {
                TriggerSoundsAndParticles(player);
            }

        }

        /// <summary>
        /// Removes one entry by exact string match and rewrites the key. Nothing happens when the
        /// array is absent or lacks the name, and no chat message or effects follow.
        /// </summary>
        public void RemoveSpecificAchievement(string achievementIn, EntityPlayer playerIn)
        {
            string[] playerTraits = playerIn.WatchedAttributes.GetStringArray("entitybehavior-player-magicalachievements_rm");

            if (playerTraits == null) return;

            if (!playerTraits.Contains(achievementIn))
            {
                return;
            }


            // The list copy is what gets edited; the loop walks the original array, so removing
            // from the copy does not disturb the iteration.
            List<string> playertraitsempty = playerTraits.ToList();

            foreach (string achtmp in playerTraits)
            {
                if (achtmp.Equals(achievementIn))
                {
                    // List.Remove drops only the first equal element, and the break stops the
                    // loop, so if the name were stored twice, one copy would remain.
                    playertraitsempty.Remove(achtmp);
                    break;
                }
            }



            string[] playerTraits2 = playertraitsempty.ToArray();

            // Written and marked dirty the same way AddAchievement does, so the shortened array
            // syncs like an addition.
            playerIn.WatchedAttributes.SetStringArray("entitybehavior-player-magicalachievements_rm", playerTraits2);
            playerIn.WatchedAttributes.MarkPathDirty("entitybehavior-player-magicalachievements_rm");


        }

        //resets to none
        public void RemoveAllAchievements(EntityPlayer playerIn)
        {
            // Returns early when nothing is stored; otherwise the key always ends up holding an
            // empty array, whatever the earlier steps leave in it.
            string[] playerTraits = playerIn.WatchedAttributes.GetStringArray("entitybehavior-player-magicalachievements_rm");

            if (playerTraits == null) return;

            List<string> playertraitsempty = playerTraits.ToList();

            // For each EMagicalTraits member name that appears in the stored array, one matching
            // entry is taken out of the list copy; names not in that enum stay in the copy.
            foreach (string type in Enum.GetNames(typeof(EMagicalTraits)))
            {
                foreach (string achtmp in playerTraits)
                {
                    if (achtmp.ToString().Equals(type.ToString()))
                    {
                        playertraitsempty.Remove(type.ToString());
                        break;
                    }
                }

            }


            string[] playerTraits2 = playertraitsempty.ToArray();

            string[] playerTraits3 = new string[0];//reset to empty array to clear out player data

            // This write stores the filtered copy, but the next two lines replace it on the same
            // key.
            playerIn.WatchedAttributes.SetStringArray("entitybehavior-player-magicalachievements_rm", playerTraits2);
            playerIn.WatchedAttributes.MarkPathDirty("entitybehavior-player-magicalachievements_rm");

            // The final write stores a zero-length array, not null, so later reads get an empty
            // array and AddAchievement takes its append branch with every prerequisite gate
            // active.
            playerIn.WatchedAttributes.SetStringArray("entitybehavior-player-magicalachievements_rm", playerTraits3);
            playerIn.WatchedAttributes.MarkPathDirty("entitybehavior-player-magicalachievements_rm");
        }

        /// <summary>
        /// Splits effects by side: the client sends a spell-effect packet tied to the player's
        /// position, entity id and UID, and the server plays the level-up sound at the player's
        /// coordinates.
        /// </summary>
        public void TriggerSoundsAndParticles(EntityPlayer player)
        {
            if (player == null) return;

            if (player.World.Side.IsClient())
            {
                // Passes the world school name and the value 6.0 on to RMHelpers, which decides
                // how the effect is shown.
                RMHelpers.SendPacketSpellEffectEntityPos(player.World, player.Pos, player.EntityId, 6.0f, ESpellSchool.world.ToString(), player.PlayerUID);

            }

            if (player.World.Side.IsServer())
            {
                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/leveluptier.ogg"), player.Pos.X, player.Pos.Y, player.Pos.Z, null, EnumSoundType.Entity, 1.0f, 12.0f, 0.35f);
            }


        }



        //CHECK KNOWN TRAITS------------------------------------------------------------

        public bool CheckIfTraitIsKnownForWorkbenchRecipe(IPlayer playerIn, string traitIn)
        {
            // Returns false when the player has no entity or no stored array, so a missing entity
            // counts as not knowing the trait.
            EntityPlayer player = playerIn.Entity;

            if (player == null) return false;

            string[] playerTraits = player.WatchedAttributes.GetStringArray("entitybehavior-player-magicalachievements_rm");

            if (playerTraits == null) return false;

            // This is an exact, case-sensitive string match against the stored names; the rest of
            // this method only turns the result into true or false.
            if (playerTraits.Contains(traitIn))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Performs the same membership test as the workbench check; it is kept separate for the
        /// max-mana research callers.
        /// </summary>
        public bool CheckIfTraitIsKnownForResearchedMaxMana(IPlayer playerIn, string traitIn)
        {
            EntityPlayer player = playerIn.Entity;

            if (player == null) return false;

            // Reads the same key as every other method, so an achievement added by AddAchievement
            // counts here as soon as the attribute holds it.
            string[] playerTraits = player.WatchedAttributes.GetStringArray("entitybehavior-player-magicalachievements_rm");

            if (playerTraits == null) return false;

            if (playerTraits.Contains(traitIn))
            {
                return true;
            }


            return false;
        }


    }
}
