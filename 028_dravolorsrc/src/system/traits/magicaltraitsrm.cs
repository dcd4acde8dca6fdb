/*
 * Records which magical traits a player has learned, as string arrays in the player entity's
 * WatchedAttributes: "extraTraits" for the recipe path and "extraResearchedMaxManaTraits" for the
 * research path, where each newly added entry also raised the integer
 * "entitybehavior-resource-researchedmaxmana_rm" once. Each MagicalTraitsRM instance carries one
 * trait name. Its add methods act only while the player has magic unlocked and a meditation is
 * active. They append the name if it is absent, mark the attribute path dirty, send a chat notice
 * on the server side and can play effects. The research path also ends the meditation and grants
 * completion achievements for two fixed sets of names. The remove and lookup methods work on the
 * same two arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Server;

#nullable disable

namespace dravolor.src.system.traits;

/// <summary>
/// Holds no player state of its own: every method reads and writes the player's WatchedAttributes,
/// so one instance per trait name can be shared across players.
/// </summary>
public class MagicalTraitsRM
{
    /// <summary>
    /// The name stored in, compared against and removed from both arrays; also used as the key into
    /// DravoLor.MeditationInsightResearch and as the suffix of the recipe chat message's lang key.
    /// </summary>
    public string Trait { get; protected set; }

    public MagicalTraitsRM(string trait)
    {
        Trait = trait;
    }

    /// <summary>
    /// Adds Trait to "extraTraits" while the player has magic unlocked and a meditation is active.
    /// If Trait is already present, it returns before writing, messaging or playing effects. Unlike
    /// the research path, it leaves the meditation flag set, so several recipe traits can be added
    /// in one meditation.
    /// </summary>
    public void AddMagicalTraitForWorkbenchRecipe(IPlayer playerIn, bool triggersoundsandparticlesIn = false)
    {
        EntityPlayer playerServerWorldEntity = playerIn.Entity;
        // A player without a loaded entity has no attributes to change, so the call is a no-op.
        if (playerServerWorldEntity is null) return;
        // Both the presence check and a true value are required, so a player whose unlock flag was
        // never written is treated as locked.
        if (playerServerWorldEntity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && playerServerWorldEntity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
        {
            // GetBool yields false when the attribute is missing, so a player who never meditated
            // is skipped.
            if (playerServerWorldEntity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm"))
            {
                string[] extraTraitsStrInstanceServer = playerServerWorldEntity.WatchedAttributes.GetStringArray("extraTraits");
                // A null array means no recipe trait has been stored yet, so a one-element array
                // is created instead of concatenating onto null.
                if (extraTraitsStrInstanceServer is null)
                {
                    extraTraitsStrInstanceServer = [Trait];
                }
                else
                {
                    // Checking for duplicates keeps each name at most once, which the remove
                    // methods rely on when they drop only the first match.
                    if (extraTraitsStrInstanceServer.Contains(Trait)) return;
                    // Concat builds a new array, and SetStringArray below stores it in the
                    // attribute tree.
                    extraTraitsStrInstanceServer = extraTraitsStrInstanceServer.Concat(new[] { Trait }).ToArray();
                }
                playerServerWorldEntity.WatchedAttributes.SetStringArray("extraTraits", extraTraitsStrInstanceServer);
                // Marking the path dirty flags the changed array so the watched attributes are
                // sent to clients again; without it other sides keep the old list.
                playerServerWorldEntity.WatchedAttributes.MarkPathDirty("extraTraits");
                // Chat messages can only be sent from the server, so on the client this step is
                // skipped and only the effects call below can run.
                if (playerServerWorldEntity.World.Side.IsServer())
                {
                    IServerPlayer sPlayer = playerServerWorldEntity.World.PlayerByUid(playerServerWorldEntity.PlayerUID) as IServerPlayer;
                    // The lang key is built from Trait, so each trait name needs its own
                    // "dravolor:msg-meditationinsight-<trait>" entry in the language files.
                    sPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-meditationinsight-" + Trait), EnumChatType.Notification, null);
                }
                // Passes the same IPlayer on, and TriggerSoundsAndParticles repeats the unlock
                // check and picks its work by side.
                if (triggersoundsandparticlesIn) TriggerSoundsAndParticles(playerIn);
            }
        }
    }

    /// <summary>
    /// Research path: adds Trait to "extraResearchedMaxManaTraits" once and raises the researched
    /// max mana by that trait's value from DravoLor.MeditationInsightResearch. It then grants the
    /// first-research achievement, ends the meditation, notifies the player and optionally plays
    /// effects. Finally, typeIn 0 checks the 32-name block set and typeIn 1 checks the 64-name
    /// artifact set; any other value skips both checks.
    /// </summary>
    public void AddMagicalTraitForResearchedMaxMana(IPlayer playerIn, bool triggersoundsandparticlesIn = false, int typeIn = 0)
    {
        EntityPlayer playerServerWorldEntity = playerIn.Entity;
        if (playerServerWorldEntity is null) return;
        if (playerServerWorldEntity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && playerServerWorldEntity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
        {
            if (playerServerWorldEntity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm"))
            {
                // The lookup runs before the duplicate check below, so Trait must be a key in
                // DravoLor.MeditationInsightResearch even when it is already researched. Example:
                // a value of 50 raises a stored 100 to 150.
                int extraManaToAdd = DravoLor.MeditationInsightResearch[Trait];

                string[] extraResearchedMaxManaTraitsStrInstanceServer = playerServerWorldEntity.WatchedAttributes.GetStringArray("extraResearchedMaxManaTraits");
                // Both branches add extraManaToAdd exactly once, so the mana bonus is granted only
                // when Trait is newly recorded. GetInt yields 0 for a missing attribute, so the
                // first research starts from zero.
                if (extraResearchedMaxManaTraitsStrInstanceServer is null)
                {
                    extraResearchedMaxManaTraitsStrInstanceServer = [Trait];

                    playerServerWorldEntity.WatchedAttributes.SetInt("entitybehavior-resource-researchedmaxmana_rm",
                        playerServerWorldEntity.WatchedAttributes.GetInt("entitybehavior-resource-researchedmaxmana_rm") + extraManaToAdd);
                }
                else
                {
                    // A repeat research returns here before the mana is added, the meditation is
                    // ended, the achievement is sent or any message is shown, so the meditation
                    // stays active.
                    if (extraResearchedMaxManaTraitsStrInstanceServer.Contains(Trait)) return;
                    extraResearchedMaxManaTraitsStrInstanceServer = extraResearchedMaxManaTraitsStrInstanceServer.Concat(new[] { Trait }).ToArray();

                    playerServerWorldEntity.WatchedAttributes.SetInt("entitybehavior-resource-researchedmaxmana_rm",
                        playerServerWorldEntity.WatchedAttributes.GetInt("entitybehavior-resource-researchedmaxmana_rm") + extraManaToAdd);
                }

                // Only the mana path is flagged here; the array is stored and flagged further
                // down, after the meditation flag.
                playerServerWorldEntity.WatchedAttributes.MarkPathDirty("entitybehavior-resource-researchedmaxmana_rm");

                // Sent on every successful research, not just the first one; the trailing true is
                // passed on to RMHelpers as is.
                RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(playerServerWorldEntity.World, playerServerWorldEntity, EAchievementTriggers.achievementmeditationinsightfirstresearch.ToString(), true);

                // Clearing the flag allows one research per meditation, because later calls fail
                // the active check above until the flag is set again.
                playerServerWorldEntity.WatchedAttributes.SetBool("entitybehavior-meditation-active_rm", false);
                playerServerWorldEntity.WatchedAttributes.MarkPathDirty("entitybehavior-meditation-active_rm");

                // The updated array must be stored before the completion checks below, because
                // they read it back from the attribute and would otherwise miss the trait just
                // added.
                playerServerWorldEntity.WatchedAttributes.SetStringArray("extraResearchedMaxManaTraits", extraResearchedMaxManaTraitsStrInstanceServer);
                playerServerWorldEntity.WatchedAttributes.MarkPathDirty("extraResearchedMaxManaTraits");
                if (playerServerWorldEntity.World.Side.IsServer())
                {
                    IServerPlayer sPlayer = playerServerWorldEntity.World.PlayerByUid(playerServerWorldEntity.PlayerUID) as IServerPlayer;
                    // The amount is passed as a format argument, so the message reports this
                    // trait's bonus and not the new total.
                    sPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-meditationinsight-maxmanaincreased", extraManaToAdd),
                        EnumChatType.Notification, null);
                }
                if (triggersoundsandparticlesIn) TriggerSoundsAndParticles(playerIn);

                // typeIn 0 checks the block and crystal set. The achievement is sent whenever all
                // 32 names are present after this research, whichever trait completed the set.
                if (typeIn == 0)
                {
                    // Re-reads the attribute just written instead of reusing the local array, so
                    // the check sees exactly what was stored.
                    string[] extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer = playerServerWorldEntity.WatchedAttributes.GetStringArray("extraResearchedMaxManaTraits");
                    if (extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer is not null)
                    {
                        // All 32 names must be present; the order does not matter, and names
                        // outside this set do not count.
                        if (extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchriftbloom.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchsmallcrystalfire.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchsmallcrystalwater.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchsmallcrystalwind.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchsmallcrystalearth.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchsmallcrystallightning.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchsmallcrystalfrost.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchsmallcrystalnature.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchsmallcrystalarcane.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchenchantedstone.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchobelisk.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchcelestialprism.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchdevouringvoid.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchbasicrunestone.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchutilityblock.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchxegonite.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchastralith.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchnetherite.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchadvancedrunestone.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchmastercraftrunestone.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchlargecrystalfire.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchlargecrystalwater.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchlargecrystalwind.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchlargecrystalearth.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchlargecrystallightning.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchlargecrystalfrost.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchlargecrystalnature.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchlargecrystalarcane.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researcheldrathium.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchabysium.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchmoonstone.ToString()) &&
                            extraResearchedMaxManaTraitsCheckTraitsStrInstanceServer.Contains(EMagicalTraits.researchbloodstone.ToString()))
                        {
                            RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(playerServerWorldEntity.World, playerServerWorldEntity, EAchievementTriggers.achievementmeditationinsightmagicalblockscomplete.ToString(), true);
                        }
                    }
                }

                // typeIn 1 checks the artifact set: monolith, spire, marker and pylon entries
                // numbered 1 to 16 each, 64 names in total.
                if (typeIn == 1)
                {
                    string[] extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer = playerServerWorldEntity.WatchedAttributes.GetStringArray("extraResearchedMaxManaTraits");
                    if (extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer is not null)
                    {
                        // Like the block check, this needs every one of the 64 names, matched as
                        // exact enum name strings.
                        if (extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmonolith1.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmonolith2.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmonolith3.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmonolith4.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmonolith5.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmonolith6.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmonolith7.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmonolith8.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmonolith9.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmonolith10.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmonolith11.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmonolith12.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmonolith13.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmonolith14.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmonolith15.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmonolith16.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientspire1.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientspire2.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientspire3.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientspire4.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientspire5.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientspire6.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientspire7.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientspire8.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientspire9.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientspire10.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientspire11.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientspire12.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientspire13.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientspire14.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientspire15.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientspire16.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmarker1.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmarker2.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmarker3.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmarker4.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmarker5.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmarker6.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmarker7.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmarker8.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmarker9.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmarker10.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmarker11.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmarker12.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmarker13.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmarker14.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmarker15.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientmarker16.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientpylon1.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientpylon2.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientpylon3.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientpylon4.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientpylon5.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientpylon6.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientpylon7.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientpylon8.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientpylon9.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientpylon10.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientpylon11.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientpylon12.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientpylon13.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientpylon14.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientpylon15.ToString()) &&
                            extraResearchedMaxManaTraitsCheckArtifactsStrInstanceServer.Contains(EMagicalTraits.researchancientpylon16.ToString()))
                        {
                            RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(playerServerWorldEntity.World, playerServerWorldEntity, EAchievementTriggers.achievementmeditationinsightancientartifactscomplete.ToString(), true);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes one occurrence of Trait from "extraTraits". A null array or a missing name leaves
    /// the attributes untouched and unmarked. There are no meditation or unlock checks, so it works
    /// at any time on any player entity passed in.
    /// </summary>
    public void RemoveMagicalTraitForWorkbenchRecipe(EntityPlayer playerIn)
    {
        string[] extraTraitsStrInstanceServer = playerIn.WatchedAttributes.GetStringArray("extraTraits");
        if (extraTraitsStrInstanceServer is null) return;
        if (!extraTraitsStrInstanceServer.Contains(Trait)) return;

        List<string> extraTraitsLstrInstanceServer = extraTraitsStrInstanceServer.ToList<string>();
        // Breaking right after Remove is needed because changing a List while a foreach enumerates
        // it throws on the next step; only the first match is removed.
        foreach (string existingTrait in extraTraitsLstrInstanceServer)
        {
            if (existingTrait.Equals(Trait))
            {
                extraTraitsLstrInstanceServer.Remove(existingTrait);
                break;
            }
        }
        string[] updatedArrStrInstanceServer = extraTraitsLstrInstanceServer.ToArray();

        // The shortened array replaces the stored one, and the dirty mark sends the change to
        // clients.
        playerIn.WatchedAttributes.SetStringArray("extraTraits", updatedArrStrInstanceServer);
        playerIn.WatchedAttributes.MarkPathDirty("extraTraits");
    }

    /// <summary>
    /// Removes one occurrence of Trait from "extraResearchedMaxManaTraits", with the same null and
    /// absence early returns as the recipe version. The mana added when the trait was researched
    /// stays in "entitybehavior-resource-researchedmaxmana_rm", and a later research of the same
    /// trait adds its value again.
    /// </summary>
    public void RemoveMagicalTraitForResearchedMaxMana(EntityPlayer playerIn)
    {
        string[] extraResearchedMaxManaTraitsStrInstanceServer = playerIn.WatchedAttributes.GetStringArray("extraResearchedMaxManaTraits");
        if (extraResearchedMaxManaTraitsStrInstanceServer is null) return;
        if (!extraResearchedMaxManaTraitsStrInstanceServer.Contains(Trait)) return;

        List<string> extraResearchedMaxManaTraitsLstrInstanceServer = extraResearchedMaxManaTraitsStrInstanceServer.ToList<string>();
        // Break after the first removal for the same reason as in the recipe removal: the list
        // cannot change under a running foreach.
        foreach (string existingTrait in extraResearchedMaxManaTraitsLstrInstanceServer)
        {
            if (existingTrait.Equals(Trait))
            {
                extraResearchedMaxManaTraitsLstrInstanceServer.Remove(existingTrait);
                break;
            }
        }
        string[] updatedArrStrInstanceServer = extraResearchedMaxManaTraitsLstrInstanceServer.ToArray();

        playerIn.WatchedAttributes.SetStringArray("extraResearchedMaxManaTraits", updatedArrStrInstanceServer);
        playerIn.WatchedAttributes.MarkPathDirty("extraResearchedMaxManaTraits");
    }

    /// <summary>
    /// If the recipe list is null, it is treated as empty, and the research list is still cleared.
    /// </summary>
    public void RemoveAllMagicalTraits(EntityPlayer playerIn)
    {
        // Unlike the single removals, this writes both attributes and marks them dirty even if
        // nothing was stored before.
        string[] extraTraitsStrInstanceServer = playerIn.WatchedAttributes.GetStringArray("extraTraits");
        extraTraitsStrInstanceServer ??= [];

        List<string> extraTraitsLstrInstanceServer = extraTraitsStrInstanceServer.ToList<string>();
        // Walks every EMagicalTraits name and removes at most one matching entry per name. Entries
        // that are not enum names stay in "extraTraits". Example: ["researchobelisk", "custom"]
        // becomes ["custom"].
        foreach (string trait in Enum.GetNames(typeof(EMagicalTraits)))
        {
            foreach (string existingTrait in extraTraitsLstrInstanceServer)
            {
                // Both sides are already strings, so ToString changes nothing; the match is exact
                // and case-sensitive.
                if (existingTrait.ToString().Equals(trait.ToString()))
                {
                    // The break after removal leaves the inner foreach before the changed list is
                    // enumerated again.
                    extraTraitsLstrInstanceServer.Remove(trait.ToString());
                    break;
                }
            }
        }
        string[] updatedArrStrInstanceServer = extraTraitsLstrInstanceServer.ToArray();

        // The research list is reset to an empty array rather than null. Later adds then take the
        // Concat branch, which behaves the same, and
        // "entitybehavior-resource-researchedmaxmana_rm" is left unchanged.
        string[] updatedArrStrInstanceServerZero = [];

        playerIn.WatchedAttributes.SetStringArray("extraTraits", updatedArrStrInstanceServer);
        playerIn.WatchedAttributes.MarkPathDirty("extraTraits");
        playerIn.WatchedAttributes.SetStringArray("extraResearchedMaxManaTraits", updatedArrStrInstanceServerZero);
        playerIn.WatchedAttributes.MarkPathDirty("extraResearchedMaxManaTraits");
    }

    /// <summary>
    /// Plays the research feedback for a player with magic unlocked. On the client it sends a spell
    /// effect packet at the entity's position; on the server it plays a sound at that position.
    /// Which of the two runs depends on the side the caller is on.
    /// </summary>
    public void TriggerSoundsAndParticles(IPlayer playerIn)
    {
        EntityPlayer playerServerWorldEntity = playerIn.Entity;
        if (playerServerWorldEntity is null) return;
        if (playerServerWorldEntity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && playerServerWorldEntity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
        {
            if (playerServerWorldEntity.World.Side.IsClient())
            {
                // The effect is sent with the entity's position, its id, the value 6 * 1.0f, the
                // world school name and the player's UID.
                RMHelpers.SendPacketSpellEffectEntityPos(playerServerWorldEntity.World, playerServerWorldEntity.Pos, playerServerWorldEntity.EntityId, 6 * 1.0f, ESpellSchool.world.ToString(), playerIn.PlayerUID);
            }
            if (playerServerWorldEntity.World.Side.IsServer())
            {
                // The dualCallByPlayer argument is null, so no player is excluded from hearing the
                // sound; the trailing floats are passed as written.
                playerServerWorldEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/leveluptier.ogg"), playerServerWorldEntity.Pos.X, playerServerWorldEntity.Pos.Y, playerServerWorldEntity.Pos.Z, null, EnumSoundType.MusicGlitchunaffected, 1.0f, 12.0f, 0.35f);
            }
        }
    }

    /// <summary>
    /// Checks the traitIn argument, not this instance's Trait, so any instance can answer for any
    /// name. It returns false when the entity is missing or no recipe trait was ever stored.
    /// </summary>
    public bool CheckIfTraitIsKnownForWorkbenchRecipe(IPlayer playerIn, string traitIn)
    {
        EntityPlayer playerServerWorldEntity = playerIn.Entity;
        if (playerServerWorldEntity is null) return false;
        string[] extraTraitsStrInstanceServer = playerServerWorldEntity.WatchedAttributes.GetStringArray("extraTraits");
        if (extraTraitsStrInstanceServer is null) return false;
        if (extraTraitsStrInstanceServer.Contains(traitIn)) return true;
        return false;
    }

    /// <summary>
    /// Same lookup against the research array. A list emptied by RemoveAllMagicalTraits also
    /// returns false, since an empty array contains nothing.
    /// </summary>
    public bool CheckIfTraitIsKnownForResearchedMaxMana(IPlayer playerIn, string traitIn)
    {
        EntityPlayer playerServerWorldEntity = playerIn.Entity;
        if (playerServerWorldEntity is null) return false;
        string[] extraResearchedMaxManaTraitsStrInstanceServer = playerServerWorldEntity.WatchedAttributes.GetStringArray("extraResearchedMaxManaTraits");
        if (extraResearchedMaxManaTraitsStrInstanceServer is null) return false;
        if (extraResearchedMaxManaTraitsStrInstanceServer.Contains(traitIn)) return true;
        return false;
    }
}
