/*
 * Runs a player's magic state every game tick: a one-time first-login pass, then recurring upkeep
 * of mana, spell channelling and elevator climbing. The first-login pass loads character classes,
 * resets cast and cooldown state, checks that the selected spell still exists, and does
 * side-specific setup: a channelling sound on the client, wearable stats on the server. After
 * that, the familiar and buff restore flags each fire once, and only when the client is ready or
 * the server player is in the Playing state. Several float accumulators throttle the work to
 * roughly 0.2, 0.5 and 0.9 second intervals. DamageGrimoireFromDeath is a separate path that wears
 * down each grimoire in the six slots of the sanctum the player is bound to.
 */
using System;
using Newtonsoft.Json.Linq;
using dravolor.src.common.block.utility.extras;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using dravolor.src.system.modsystems;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.entitybehavior
{
    public partial class EntityBehaviorMagicKnowledgeRM : EntityBehavior
    {
        /// <summary>
        /// Called on both client and server for the same entity, so every branch below either
        /// checks World.Side or does work that is valid on both sides.
        /// </summary>
        public override void OnGameTick(float deltaTime)
        {
            // The pattern check already rejects null, so the null test is redundant but harmless;
            // non-player entities skip everything.
            if (entity != null && entity is EntityPlayer) //double check entity is not null
            {
                EntityPlayer player = entity as EntityPlayer;
                // The whole block runs until RunOnFirstLogin is cleared at its end. A server-side
                // early return below leaves the flag set, so the block repeats on later ticks
                // until the player is fully connected.
                if (RunOnFirstLogin)
                {
                    // The previous-value copy lets the periodic 0.9 second check below spot when
                    // the level curve's result changes and refresh only then.
                    MaxExpToNextMaxManaLevel = GetMaxExpToNextMaxManaLevel(1);

                    prevMaxExpToNextMaxManaLevel = MaxExpToNextMaxManaLevel;

                    // Every JSON asset under config/characterclasses in the dravolor domain
                    // is deserialized. Non-object tokens such as arrays are skipped rather than
                    // failing the load.
                    var classes = entity.Api.Assets.GetMany<JToken>(entity.Api.Logger, "config/characterclasses", "dravolor");
                    characterClasses.Clear();
                    foreach (var val in classes)
                    {
                        var loc = val.Key;
                        var jobj = val.Value;
                        if (jobj is not JObject) continue;
                        var charClass = JsonUtil.ToObject<CharacterClass>(jobj, loc.Domain);
                        // The list is emptied before loading, so a rerun of this block after a
                        // server-side early return rebuilds it rather than growing it.
                        characterClasses.Add(charClass);
                    }

                    // The same four-term sum is recomputed in the periodic block, so any change to
                    // the formula must be made in both places to keep them agreeing.
                    TotalMaxMana = PlayerMaxMana + ArmorMaxMana + ResearchedMaxMana + DravoLor.config.ENTITYBEHAVIOR_MAXMANA_STARTINGPLAYERMANA;
                    // Clearing cast state ensures a channel interrupted by logout does not resume
                    // half-finished.
                    IsCastingSpell = false;
                    CurrentSpellCastTimer = 0;
                    TemporalStabilityDrain = 5f;
                    MeditationCreationCounter = 0;

                    ParticleSystem.InitEntityParticles();

                    if (player.World.Side == EnumAppSide.Client) //only has to run on the client
                    {
                        capi = player.Api as ICoreClientAPI;
                        InitParticleEffects();
                        // The looping channelling sound is loaded at volume 0 and kept after
                        // finishing, so the sound update can raise and lower its volume instead of
                        // recreating it.
                        SoundParams paramsStart = new SoundParams
                        {
                            Location = new AssetLocation("dravolor:sounds/effects/spellcastchanneling.ogg"),
                            ShouldLoop = true,
                            RelativePosition = true,
                            DisposeOnFinish = false,
                            SoundType = EnumSoundType.Environment,
                            Volume = 0
                        };
                        spellCastingStart = capi.World.LoadSound(paramsStart);
                    }
                    else //only has to run on server
                    {
                        IServerPlayer sentfromserverplayer = player.World.PlayerByUid(player.PlayerUID) as IServerPlayer;
                        // Returning here skips the flag reset at the end of the block, so the
                        // first-login pass simply retries on a later tick once the server player
                        // reaches the Playing state.
                        if (sentfromserverplayer == null || sentfromserverplayer.ConnectionState != EnumClientState.Playing) return;
                        IInventory inv = sentfromserverplayer.InventoryManager.GetOwnInventory("character");
                        // Recomputes armor and wearable mana bonuses from the character inventory,
                        // which feed ArmorMaxMana in the total above.
                        ModSystemWearableMagicStats.UpdateWearableStats(inv, sentfromserverplayer.Entity);
                    }

                    RunWatchedAttributeDefaultValuesIfNeeded();

                    //if effect is still active from a recent spell cast, remove it to set it back to normal. This could be done more many ways but is quick and easy
                    if (StatusEffects.IsEffectActive(entity, ESpellNames.globalcooldown.ToString()))
                    {
                        // Removing the watched attribute directly clears a cooldown that was left
                        // over from before logout, so the player does not log in still locked out.
                        entity.WatchedAttributes.RemoveAttribute(ESpellNames.globalcooldown.ToString());
                    }
                    if (StatusEffects.IsEffectActive(entity, ESpellNames.globalcooldownforgatewayteleport.ToString()))
                    {
                        entity.WatchedAttributes.RemoveAttribute(ESpellNames.globalcooldownforgatewayteleport.ToString());
                    }

                    //make sure current spell is still valid, if not, remove spell
                    if (!DravoLor.FullSpellDictionary.ContainsKey(player.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", null))) //make sure key exists
                    {
                        // A null or removed spell name fails the lookup. The selection then falls
                        // back to nospell, and every cached stat is zeroed so the hud and caster
                        // don't use stale values.
                        player.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", ESpellNames.nospell.ToString());
                        player.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0);
                        player.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 0);
                        player.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 0);
                        player.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-duration_rm", 0);
                        player.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-damage_rm", 0);
                        player.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-stats_rm", 0);
                        player.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-effect_rm", 0);
                        player.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-range_rm", 0);
                    }

                    //chance to start a checker mob
                    int randomChanceMob = entity.World.Rand.Next(1, 101);
                    // Next(1, 101) returns 1 to 100 inclusive, so values 80 through 100 pass,
                    // which gives a 21 in 100 chance on each first-login pass.
                    if (randomChanceMob >= 80)
                    {
                        InitChecker(player);
                    }

                    // Cleared last, so everything above has completed once before the recurring
                    // logic treats the player as initialised.
                    RunOnFirstLogin = false;
                }

                if (player.World.Side == EnumAppSide.Client)
                {
                    // On the client nothing past this point runs until the player-ready event has
                    // fired, which keeps hud and particle work from starting before the world is
                    // loaded.
                    if (!(player.World.Api as ICoreClientAPI).PlayerReadyFired) //this could cause fail if player enters via a new world and their had been an issue loading or something,
                                                                                //however if they quit back to main menu and into that same world to where they reload data again instead,
                                                                                //it will be fine as this would be set to true again
                    {
                        return;
                    }
                }
                else
                {
                    IServerPlayer snetfromserverplayer = (player as EntityPlayer).Player as IServerPlayer;
                    // The server likewise waits for the Playing state, which also holds back the
                    // familiar and buff restores below.
                    if (snetfromserverplayer == null || snetfromserverplayer.ConnectionState != EnumClientState.Playing) return;
                }

                // Only the locally owned player, where isSelf applies, sends the familiar summon
                // packet, so one login produces one summon request.
                if (RunOnFirstLoginForFamiliar && isSelf)
                {
                    if (player.WatchedAttributes.GetBool(PetIsActiveTextOnly)) //if tame pet info set to true, run the summon pet with info provided
                    {
                        // Falls back to the type string "bear-1" if the pet is marked active but
                        // no type was stored.
                        dravolor.src.system.RMHelpers.
                            SendPacketPlayerSummonFamiliar(entity.World, player.WatchedAttributes.GetString(PetActiveTypeTextOnly, "bear-1"), (player as EntityPlayer).PlayerUID);
                    }

                    // The flag is cleared even when no pet was active, so this check happens at
                    // most once per load.
                    RunOnFirstLoginForFamiliar = false; //for server and client player to always do these checks.
                                                        //These both need to happen as one helps show on player hud and other summons the familiar entities

                }

                // The server restores the buff effects themselves, and the owning client rebuilds
                // only its hud. On a client for another player neither branch runs, so the flag
                // stays set and is rechecked harmlessly each tick.
                if (RunOnFirstLoginForBuffs)
                {
                    if (entity.World.Side.IsServer())
                    {
                        RestorePersistentBuffsOnLogin(player);
                        RunOnFirstLoginForBuffs = false;
                    }
                    else if (isSelf)
                    {
                        RestorePersistentBuffHudOnLogin(player);
                        RunOnFirstLoginForBuffs = false;
                    }
                }

                elevatorCheckAccum += deltaTime;
                // The block lookup runs about five times a second instead of every tick. The
                // accumulator is reset to zero rather than reduced, so leftover time is dropped.
                if (elevatorCheckAccum >= 0.2f)
                {
                    elevatorCheckAccum = 0f;

                    //controlling the speed of the players climb up/climb down when interacting with elevator control panel to go down or up
                    EntityBehaviorControlledPhysics behavior = entity.GetBehavior<EntityBehaviorControlledPhysics>();
                    if (behavior != null)
                    {
                        Block block = entity.World.BlockAccessor.GetBlock(entity.Pos.AsBlockPos);
                        if (block is BlockElevatorRM)
                        {
                            // The thresholds sit just above the off-elevator values, so each state
                            // is applied only once. Off the elevator, up speed is 0.07 and down
                            // speed 0.035; on one, the at-or-below checks raise both to 0.3.
                            if (behavior.climbUpSpeed <= 0.08f) behavior.climbUpSpeed = 0.3f;
                            if (behavior.climbDownSpeed <= 0.04f) behavior.climbDownSpeed = 0.3f;
                        }
                        else
                        {
                            // 0.3 passes the at-or-above checks, which puts the speeds back to
                            // 0.07 and 0.035. Those values then fail the same checks, so they are
                            // not rewritten every pass.
                            if (behavior.climbUpSpeed >= 0.08f) behavior.climbUpSpeed = 0.07f;
                            if (behavior.climbDownSpeed >= 0.08f) behavior.climbDownSpeed = 0.035f;
                        }
                    }
                }

                // Runs every tick, before the magic-unlocked gate, so channelling audio can still
                // fade out for a player without magic.
                UpdateSounds(deltaTime);

                // Everything below, including mana upkeep and meditation, applies only to players
                // whose magic-unlocked flag is present and true.
                if (player.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
                {
                    oneSecAccum3 += deltaTime;
                    // Roughly twice a second, for example at 0.52 seconds accumulated, the pass
                    // runs and the counter restarts from zero.
                    if (oneSecAccum3 > 0.51f)
                    {
                        oneSecAccum3 = 0f;
                        //cancel any channels the player is doing if they are moving
                        if (player.Controls.TriesToMove)
                        {
                            // Any movement input during a pass cancels a channel by zeroing its
                            // timer, so a cast must be completed while standing still.
                            if (IsCastingSpell || CurrentSpellCastTimer > 0)
                            {
                                IsCastingSpell = false;
                                CurrentSpellCastTimer = 0;
                            }
                        }

                        // Rebuilds the total when it is zero or differs from its components, which
                        // picks up armor, research or config changes made since the last pass.
                        if (TotalMaxMana == 0 || TotalMaxMana != (PlayerMaxMana + ArmorMaxMana + ResearchedMaxMana + DravoLor.config.ENTITYBEHAVIOR_MAXMANA_STARTINGPLAYERMANA))
                        {
                            TotalMaxMana = PlayerMaxMana + ArmorMaxMana + ResearchedMaxMana + DravoLor.config.ENTITYBEHAVIOR_MAXMANA_STARTINGPLAYERMANA;
                        }

                        // Called on each half-second pass; it drives max-mana progression.
                        IncreasePlayerMaxManaByOne(); // this is how our current "leveling up" functions. else its just able to cast and max mana is 0
                    }

                    // Meditation is given the raw tick delta every tick rather than on a throttled
                    // interval, so any timing it needs is handled inside it.
                    RunMeditationLogic(player, deltaTime);

                    oneSecAccumEntityPlayerLogic += deltaTime;
                    if (oneSecAccumEntityPlayerLogic > 0.9f)
                    {
                        oneSecAccumEntityPlayerLogic = 0f;
                        //prevents mana from some how being less than 0 after spending
                        if (CurrentMana < 0) { CurrentMana = 0; }
                        if (CurrentMana > TotalMaxMana) { CurrentMana = TotalMaxMana; }
                        //if levelstatuswindow is open, update the hud exp bar as well //right now on here works to update hud bar in real time
                        if (prevMaxExpToNextMaxManaLevel != GetMaxExpToNextMaxManaLevel(1))
                        {
                            // The level curve is called again to store its new result only when it
                            // differs from the cached previous value, so the hud experience bar
                            // refreshes only on a change.
                            MaxExpToNextMaxManaLevel = GetMaxExpToNextMaxManaLevel(1);

                            prevMaxExpToNextMaxManaLevel = MaxExpToNextMaxManaLevel;
                        }

                        CurrentExpToNextMaxManaLevelStopIfNeeded();
                    }
                }
            }
        }

        /// <summary>
        /// Wears down every grimoire held in the sanctum block bound to the player. Nothing happens
        /// if the player is null, the binding coordinates are missing, the block at that position
        /// is not a sanctum, or the feature is disabled in config.
        /// </summary>
        private void DamageGrimoireFromDeath(EntityPlayer playerIn)
        {
            if (playerIn != null)
            {
                EntityPlayer player = playerIn as EntityPlayer;

                // All three coordinate attributes must be present. A partial binding would
                // otherwise resolve to GetInt's default of 0 for the missing axis and point at the
                // wrong block.
                if (player.WatchedAttributes.HasAttribute("entityplayer-watchedattributes-sanctumbound-posx_rm") &&
                    player.WatchedAttributes.HasAttribute("entityplayer-watchedattributes-sanctumbound-posy_rm") &&
                    player.WatchedAttributes.HasAttribute("entityplayer-watchedattributes-sanctumbound-posz_rm"))
                {

                    // The as-cast gives null when the bound position no longer holds a sanctum,
                    // for example after it was broken, and the null check below skips damage in
                    // that case.
                    BlockEntityStationSanctumRM beess = player.World.BlockAccessor.GetBlockEntity(new BlockPos(
                                            player.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posx_rm"),
                                            player.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posy_rm"),
                                            player.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posz_rm"))) as BlockEntityStationSanctumRM;

                    // Checked after the lookup but before any slot is touched, so disabling the
                    // feature changes no items.
                    if (!DravoLor.config.ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_ENABLED) { return; }

                    if (beess != null)
                    {
                        int min = DravoLor.config.ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MIN;
                        int max = DravoLor.config.ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MAX + 1;

                        // The six slot blocks below are identical apart from the index, and each
                        // rolls its own independent damage value.
                        if (!beess.inv[0].Empty)
                        {
                            //create durability hit
                            int durabilityThowHit = player.World.Rand.Next(min, max);
                            int slot0 = 0;
                            ItemStack itemStack0 = beess.inv[slot0].Itemstack;
                            // A stack with no stored durability attribute is treated as 100. The
                            // destroyed message goes out when the hit is at least the remaining
                            // durability. For example, durability 10 with a roll of 10 triggers
                            // it.
                            if (itemStack0.Attributes.GetInt("durability", 100) <= durabilityThowHit)
                            {
                                // The message is sent before DamageItem is called, while the stack
                                // still holds its pre-damage state and is still in the slot.
                                SendMessageGrimoireDestroyed(playerIn, itemStack0, slot0);
                            }

                            // The rolled amount goes through the item's own DamageItem with the
                            // sanctum's slot, so the item's normal durability handling applies to
                            // the stored stack.
                            itemStack0.Item.DamageItem(player.World, player, beess.inv[slot0], durabilityThowHit);
                        }
                        if (!beess.inv[1].Empty)
                        {
                            //create durability hit
                            int durabilityThowHit = player.World.Rand.Next(min, max);
                            int slot1 = 1;
                            ItemStack itemStack1 = beess.inv[slot1].Itemstack;
                            if (itemStack1.Attributes.GetInt("durability", 100) <= durabilityThowHit)
                            {
                                SendMessageGrimoireDestroyed(playerIn, itemStack1, slot1);
                            }

                            itemStack1.Item.DamageItem(player.World, player, beess.inv[slot1], durabilityThowHit);
                        }
                        if (!beess.inv[2].Empty)
                        {
                            //create durability hit
                            int durabilityThowHit = player.World.Rand.Next(min, max);
                            int slot2 = 2;
                            ItemStack itemStack2 = beess.inv[slot2].Itemstack;
                            if (itemStack2.Attributes.GetInt("durability", 100) <= durabilityThowHit)
                            {
                                SendMessageGrimoireDestroyed(playerIn, itemStack2, slot2);
                            }

                            itemStack2.Item.DamageItem(player.World, player, beess.inv[slot2], durabilityThowHit);
                        }
                        if (!beess.inv[3].Empty)
                        {
                            //create durability hit
                            int durabilityThowHit = player.World.Rand.Next(min, max);
                            int slot3 = 3;
                            ItemStack itemStack3 = beess.inv[slot3].Itemstack;
                            if (itemStack3.Attributes.GetInt("durability", 100) <= durabilityThowHit)
                            {
                                SendMessageGrimoireDestroyed(playerIn, itemStack3, slot3);
                            }

                            itemStack3.Item.DamageItem(player.World, player, beess.inv[slot3], durabilityThowHit);
                        }
                        if (!beess.inv[4].Empty)
                        {
                            //create durability hit
                            int durabilityThowHit = player.World.Rand.Next(min, max);
                            int slot4 = 4;
                            ItemStack itemStack4 = beess.inv[slot4].Itemstack;
                            if (itemStack4.Attributes.GetInt("durability", 100) <= durabilityThowHit)
                            {
                                SendMessageGrimoireDestroyed(playerIn, itemStack4, slot4);
                            }

                            itemStack4.Item.DamageItem(player.World, player, beess.inv[slot4], durabilityThowHit);
                        }
                        if (!beess.inv[5].Empty)
                        {
                            //create durability hit
                            int durabilityThowHit = player.World.Rand.Next(min, max);
                            int slot5 = 5;
                            ItemStack itemStack5 = beess.inv[slot5].Itemstack;
                            if (itemStack5.Attributes.GetInt("durability", 100) <= durabilityThowHit)
                            {
                                SendMessageGrimoireDestroyed(playerIn, itemStack5, slot5);
                            }

                            itemStack5.Item.DamageItem(player.World, player, beess.inv[slot5], durabilityThowHit);
                        }
                    }
                }
            }
        }
    }
}
