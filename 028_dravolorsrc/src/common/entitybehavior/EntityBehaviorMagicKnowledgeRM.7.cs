/*
 * Partial behaviour code that handles meditation timing, the client's meditation particle effects,
 * spell-casting and tier-up sounds, and the first unlocking of magic for a player. On the client,
 * InitParticleEffects registers AsyncParticleSpawn, which reads the behaviour's shared state
 * (MeditationActive, CurrentMana, watched attributes) every tick to pick effects. UpdateSounds
 * drives the casting loop from IsCastingSpell and CurrentSpellCastTimer, but only for the local
 * player's own entity. Both unlock entry points end in RunUnlocksForMagicTier1, which resets mana,
 * experience and the selected spell, then publishes the spell selection through watched attributes
 * and rebuilds the mana bar HUD.
 */
using System;
using System.Linq;
using dravolor.src.client;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.traits;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.common.entitybehavior;

public partial class EntityBehaviorMagicKnowledgeRM : EntityBehavior
{
    #region Boolean-Instructions

    private bool TimeLapseCanStartMeditating()
    {
        // Returns true only while fewer than the configured number of seconds have passed since
        // lastSitTimerTotalMs; the multiplication by 1000L turns seconds into milliseconds.
        // Example: a setting of 5 with the last sit at 10000 ms gives 15000, so the result is true
        // at 14000 ms and false from 15000 ms on.
        if (lastSitTimerTotalMs + DravoLor.config.ENTITYBEHAVIOR_MEDITATION_TIMETOACTIVATE * 1000L > entity.World.ElapsedMilliseconds) return true;
        return false;
    }

    #endregion Boolean-Instructions

    #region Particles

    /// <summary>
    /// Must run on the client, because it uses the client API and the local player.
    /// </summary>
    private void InitParticleEffects()
    {
        capi = entity.Api as ICoreClientAPI;
        // isSelf marks whether this behaviour belongs to the local player's own entity;
        // UpdateSounds plays casting audio only in that case.
        isSelf = capi.World.Player.Entity.EntityId == entity.EntityId;
        // The client calls AsyncParticleSpawn on its particle thread from now on.
        capi.Event.RegisterAsyncParticleSpawner(AsyncParticleSpawn);
    }

    /// <summary>
    /// Always returns true, so the spawner stays registered for as long as the entity does.
    /// </summary>
    public bool AsyncParticleSpawn(float dt, IAsyncParticleManager manager)
    {
        #region Meditation

        // A one-shot flag: when it is set, the success sound and finish particles fire, then the
        // flag is cleared, so each setting of the flag gives a single burst.
        if (entity.WatchedAttributes.GetBool("player-watchedattribute-meditationcreation-success_rm", false))
        {
            RMHelpers.SendPacketPlaySoundAtLocation(entity.World, "game:sounds/tutorialstepsuccess.ogg", entity.Pos.X, entity.Pos.Y, entity.Pos.Z, 1, 8, 2);
            ParticlesRM.SpawnParticlePlayerMeditationCreationFinishShell(manager, entity, true);
            ParticlesRM.SpawnParticlePlayerMeditationCreationFinishMovement(manager, entity, true);
            entity.WatchedAttributes.SetBool("player-watchedattribute-meditationcreation-success_rm", false);
            entity.WatchedAttributes.MarkPathDirty("player-watchedattribute-meditationcreation-success_rm");
        }

        if (MeditationActive)
        {
            // Basic meditation particles spawn on every call while meditation is active, whatever
            // the player holds.
            ParticlesRM.SpawnParticlePlayerMeditationBasic(manager, entity, true);

            if (MeditationActive)
            {
            bool SomethingIsBeingManaInfused = false;

            if (entity != null && entity is EntityPlayer player)
            {
              EntityPlayer eplr = player as EntityPlayer;
                if (eplr != null)
                {
                   // Creation particles depend on the item in the active hand; an empty slot or an
                   // empty stack gives only the basic effect.
                   ItemSlot activeSlot = eplr.ActiveHandItemSlot;

                        if (activeSlot != null)
                        {
                            ItemStack itemstack = activeSlot.Itemstack;

                            if (itemstack != null)
                            {
                        // Only single items from the "game" or "dravolor" domains qualify.
                        // The non-short-circuit "|" evaluates both domain checks, which has no
                        // effect on the result.
                        if ((itemstack.Collectible.Code.Domain.Equals("game") | itemstack.Collectible.Code.Domain.Equals("dravolor")) &&
                            itemstack != null && itemstack.StackSize == 1)
                        {
                            // Each item path has a mana threshold, and the particles appear only
                            // when CurrentMana is at least that cost. Example: with a cost of 50,
                            // mana of 50 spawns them and mana of 49 does not. The item paths in
                            // these checks don't overlap, so at most one creation effect spawns
                            // per call.
                            if (itemstack.Collectible.Code.Path.Equals("stick") && !(CurrentMana < DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_STICK))
                            {
                                ParticlesRM.SpawnParticlePlayerMeditationCreation(manager, entity, true);
                            }
                            if (itemstack.Collectible.Code.Path.Equals("bamboostakes") && !(CurrentMana < DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BAMBOO))
                            {
                                ParticlesRM.SpawnParticlePlayerMeditationCreation(manager, entity, true);
                            }
                            if (itemstack.Collectible.Code.Path.Equals("bone") && !(CurrentMana < DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BONE))
                            {
                                ParticlesRM.SpawnParticlePlayerMeditationCreation(manager, entity, true);
                            }
                            // All twelve plank wood types share the tier 2 cost.
                            if ((itemstack.Collectible.Code.Path.Equals("plank-birch") || itemstack.Collectible.Code.Path.Equals("plank-oak") || itemstack.Collectible.Code.Path.Equals("plank-maple") || itemstack.Collectible.Code.Path.Equals("plank-pine") || itemstack.Collectible.Code.Path.Equals("plank-acacia") || itemstack.Collectible.Code.Path.Equals("plank-kapok") || itemstack.Collectible.Code.Path.Equals("plank-baldcypress") || itemstack.Collectible.Code.Path.Equals("plank-larch") || itemstack.Collectible.Code.Path.Equals("plank-redwood") || itemstack.Collectible.Code.Path.Equals("plank-ebony") || itemstack.Collectible.Code.Path.Equals("plank-walnut") || itemstack.Collectible.Code.Path.Equals("plank-purpleheart")) && !(CurrentMana < DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER2_WOODVARIANT))
                            {
                                ParticlesRM.SpawnParticlePlayerMeditationCreation(manager, entity, true);
                            }
                            // All seven listed metal rods share the tier 3 cost.
                            if ((itemstack.Collectible.Code.Path.Equals("rod-eldrathium") || itemstack.Collectible.Code.Path.Equals("rod-silver") || itemstack.Collectible.Code.Path.Equals("rod-bismuth") || itemstack.Collectible.Code.Path.Equals("rod-bismuthbronze") || itemstack.Collectible.Code.Path.Equals("rod-cupronickel") || itemstack.Collectible.Code.Path.Equals("rod-meteoriciron") || itemstack.Collectible.Code.Path.Equals("rod-electrum")) && !(CurrentMana < DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER3_METALVARIANT))
                            {
                                ParticlesRM.SpawnParticlePlayerMeditationCreation(manager, entity, true);
                            }
                            // The rusty gear has its own primordial fragment cost, separate from
                            // the wand tiers.
                            if (itemstack.Collectible.Code.Path.Equals("gear-rusty") && !(CurrentMana < DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_PRIMORDIALFRAGMENT))
                            {
                                ParticlesRM.SpawnParticlePlayerMeditationCreation(manager, entity, true);
                            }
                        }
                            }
                        }
                }
            }
        }
        }

        #endregion Meditation


        return true;
    }

    #endregion Particles

    #region Sounds

    /// <summary>
    /// The dt argument is not used; the state of the sound depends only on the casting flags.
    /// </summary>
    public void UpdateSounds(float dt)
    {
        if (isSelf)
        {
            // While a cast is running, the loop is started if it has stopped and its volume is set
            // to 0.5. In every other case it fades out over 0.1425 seconds and is stopped once the
            // fade ends.
            if (IsCastingSpell && CurrentSpellCastTimer > 0)
            {
                // Returns without action if no casting sound was loaded.
                if (!isSelf || spellCastingStart == null)
                {
                    return;
                }

                if (!spellCastingStart.IsPlaying)
                {
                    spellCastingStart.Start();
                }

                spellCastingStart.FadeTo(0.5f, 0, (sound) => sound.SetVolume(0.5f));
            }
            else
            {
                // The null-conditional call means nothing happens when no casting sound exists.
                spellCastingStart?.FadeTo(0, 0.1425f, (sound) => spellCastingStart.Stop());
            }
            
        }
    }

    public void UpdateSoundsForTierLevelUp()
    {
        if (entity.World.Side == EnumAppSide.Server)
        {
            // Runs only on the server, which plays the sound for nearby players. The trailing
            // arguments give pitch randomization, a 12-block range and a volume of 0.15.
            entity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/leveluptier.ogg"), entity.Pos.X, entity.Pos.Y, entity.Pos.Z, null, EnumSoundType.MusicGlitchunaffected, 1.0f, 12, 0.15f);
        }
    }

    #endregion Sounds

    #region Achievements

    public void FirstTimeTryToUnlockMagic()
    {
        // Both branches send the spell effect packet before unlocking; they differ in the player
        // id passed with it. With temporalStability off, nothing happens unless the entity is a
        // player.
        if (entity.Api.World.Config.HasAttribute("temporalStability") && entity.Api.World.Config.GetBool("temporalStability", false) == true)
        {
            RMHelpers.SendPacketSpellEffectEntityPos(entity.World, entity.Pos, entity.EntityId, 5, ESpellSchool.world.ToString(), "");

            if (entity is EntityPlayer)
            {
                EntityPlayer player = entity as EntityPlayer;
                RunUnlocksForMagicTier1(player);
            }
        }
        else
        {
            if (entity is EntityPlayer)
            {
                EntityPlayer player = entity as EntityPlayer;
                RMHelpers.SendPacketSpellEffectEntityPos(entity.World, entity.Pos, entity.EntityId, 5, ESpellSchool.world.ToString(), player.PlayerUID);
                RunUnlocksForMagicTier1(player);
            }
        }
    }

    /// <summary>
    /// Grants tier 1 magic: effect packet, level-up sound, achievement, the unlock flag, then a
    /// full reset of the mana pool, experience and selected spell.
    /// </summary>
    public void RunUnlocksForMagicTier1(EntityPlayer player)
    {
        RMHelpers.SendPacketSpellEffectEntityPos(entity.World, entity.Pos, entity.EntityId, 5, ESpellSchool.world.ToString(), player.PlayerUID);
        UpdateSoundsForTierLevelUp();

        AchievementSystemRM achievementSystemRM = new AchievementSystemRM();
        achievementSystemRM.AddAchievement(EAchievementTriggers.achievementunlockmagic.ToString(), player, true);

        IsMagicUnlocked = true;

        // Player-earned max mana starts at zero, so the pool is armor plus researched plus the
        // configured starting mana. Example: armor 10, researched 0 and a starting mana of 100
        // give a TotalMaxMana of 110, and CurrentMana is filled to 110.
        PlayerMaxMana = 0;
        TotalMaxMana = PlayerMaxMana + ArmorMaxMana + ResearchedMaxMana + DravoLor.config.ENTITYBEHAVIOR_MAXMANA_STARTINGPLAYERMANA;

        CurrentMana = TotalMaxMana;
        CurrentExpToNextMaxManaLevel = 0;
        // Experience restarts at 0, and the threshold for the next max-mana level is taken from
        // level 1.
        MaxExpToNextMaxManaLevel = GetMaxExpToNextMaxManaLevel(1);

        // The selected spell is reset to the nospell entry, taking its cost, cast time and range
        // from FullSpellDictionary, so that entry must be present.
        CastingToolCurrentlySelectedSpellName = ESpellNames.nospell.ToString();
        CastingToolCurrentlySelectedSpellSanctumSlot = 0;
        CastingToolCurrentlySelectedSpellManaCost = DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].ManaCost;
        CastingToolCurrentlySelectedSpellCastTime = DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].CastTime;
        CastingToolCurrentlySelectedSpellRange = DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].Range;

        if (entity.World.Side == EnumAppSide.Server && entity is EntityPlayer)
        {
            // Looks up the server player by uid to send the two notification messages to the
            // general chat group.
            IServerPlayer serverPlayer = entity.World.PlayerByUid((entity as EntityPlayer).PlayerUID) as IServerPlayer;
            serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-youpeeredintotheabyssthishasbeennoticed"), EnumChatType.Notification);
            serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-playermagictierincreased"), EnumChatType.Notification);
        }

        if (entity.World.Side.IsClient())
        {
            // Iterates a snapshot of the loaded dialogs and rebuilds each mana bar HUD, then
            // recomposes its "manabar" composer so the new pool is drawn.
            foreach (GuiDialog dialog in capi.Gui.LoadedGuis.ToList())
            {
                if (dialog is HudPlayerManaBarRM hud)
                {
                    hud.ComposeGuisManaBar();
                    string cid = "manabar";
                    dialog.Composers[cid].ReCompose();
                }
            }
        }

        if (entity.World.Side.IsServer())
        {
            // The server publishes current mana as the full pool that CurrentMana was set to
            // above. The watched value only reaches clients on the next sync, and only the
            // spell paths are marked dirty here.
            entity.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", (int)CurrentMana);
            // Mirrors every nospell stat into the watched attributes and marks each path dirty, so
            // clients see a cleared spell selection.
            entity.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", ESpellNames.nospell.ToString());
            entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].ManaCost);
            entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].CastTime);
            entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-duration_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].Duration);
            entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-damage_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].Damage);
            entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-stats_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].Stats);
            entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-effect_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].Effect);
            entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-range_rm", DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()].Range);
            entity.WatchedAttributes.MarkPathDirty("entitybehavior-castingtool-currentlyselectedspell-name_rm");
            entity.WatchedAttributes.MarkPathDirty("entitybehavior-castingtool-currentlyselectedspell-manacost_rm");
            entity.WatchedAttributes.MarkPathDirty("entitybehavior-castingtool-currentlyselectedspell-casttime_rm");
            entity.WatchedAttributes.MarkPathDirty("entitybehavior-castingtool-currentlyselectedspell-duration_rm");
            entity.WatchedAttributes.MarkPathDirty("entitybehavior-castingtool-currentlyselectedspell-damage_rm");
            entity.WatchedAttributes.MarkPathDirty("entitybehavior-castingtool-currentlyselectedspell-stats_rm");
            entity.WatchedAttributes.MarkPathDirty("entitybehavior-castingtool-currentlyselectedspell-effect_rm");
            entity.WatchedAttributes.MarkPathDirty("entitybehavior-castingtool-currentlyselectedspell-range_rm");
        }

        // Rebuilds the mana bar HUD again with the same steps as above.
        if (entity.World.Side.IsClient())
        {
            foreach (GuiDialog dialog in capi.Gui.LoadedGuis.ToList())
            {
                if (dialog is HudPlayerManaBarRM hud)
                {
                    hud.ComposeGuisManaBar();
                    string cid = "manabar";
                    dialog.Composers[cid].ReCompose();
                }
            }
        }
    }

    /// <summary>
    /// Unlocks magic without checking the temporalStability world setting, and does so only when
    /// the entity is a player.
    /// </summary>
    public void FirstTimeTryToUnlockMagicAdminTool()
    {
        if (entity is EntityPlayer)
        {
            EntityPlayer player = entity as EntityPlayer;
            RMHelpers.SendPacketSpellEffectEntityPos(entity.World, entity.Pos, entity.EntityId, 5, ESpellSchool.world.ToString(), player.PlayerUID);
            RunUnlocksForMagicTier1(player);
        }
    }

    #endregion Achievements
}
