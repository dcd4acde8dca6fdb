/*
 * Runs the per-tick upkeep of a player's magic state and damages the bound sanctum's grimoires
 * after death. OnGameTick first does one-time login setup, then returns early until the client has
 * fired PlayerReady or the server connection is Playing. After that it restores the familiar and
 * saved buffs once, adjusts climb speeds on elevator blocks, and reloads character classes about
 * once a second. Mana bookkeeping runs only while the magic-unlocked watched attribute is true, on
 * separate accumulators of roughly half a second and nine tenths of a second.
 * DamageGrimoireFromDeath reads the sanctum position from watched attributes and rolls durability
 * loss for each of the first six station slots.
 */
using Cairo;
using Newtonsoft.Json.Linq;
using dravolor.src.client;
using dravolor.src.common.block.tool;
using dravolor.src.common.block.utility.extras;
using dravolor.src.common.blockbehavior;
using dravolor.src.common.blockentity;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.entity;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.effects;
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
using Vintagestory.API.Util;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;
using Vintagestory.Server;
using Attribute = Vintagestory.API.Datastructures.Attribute;
using dravolor.src.common.block.station;

namespace dravolor.src.common.entitybehavior
{
    public partial class EntityBehaviorMagicKnowledgeRM : EntityBehavior
    {
        public override void OnGameTick(float deltaTime) 
        {
            if (entity is not null && entity is EntityPlayer)
            {
                EntityPlayer player = entity as EntityPlayer;

                // One-time setup; the flag is cleared only at the end, so an early return from the
                // server branch repeats the whole block on the next tick.
                if (RunOnFirstLogin)
                {
                    // Storing the same value in prev keeps the periodic check further down from
                    // refreshing it again on the first pass.
                    MaxExpToNextMaxManaLevel = GetMaxExpToNextMaxManaLevel(1);
                    prevMaxExpToNextMaxManaLevel = MaxExpToNextMaxManaLevel;

                    // Total max mana is the sum of player, armor and researched mana plus the
                    // configured starting mana; the periodic check below recomputes it with the
                    // same formula.
                    TotalMaxMana = PlayerMaxMana + ArmorMaxMana + ResearchedMaxMana + DravoLor.config.ENTITYBEHAVIOR_MAXMANA_STARTINGPLAYERMANA;
                    IsCastingSpell = false;
                    CurrentSpellCastTimer = 0.0f;
                    TemporalStabilityDrain = 5.0f;

                    MeditationCreationCounter = 0;

                    ParticlesRM = new ParticleSystemRM();
                    ParticlesRM.InitEntityParticles();

                    if (player.World.Side == EnumAppSide.Client)
                    {
                        capi = player.Api as ICoreClientAPI;

                        InitParticleEffects();
                        // The channeling sound is loaded as a looping, non-disposing sound at
                        // volume 0 and is not started here.
                        spellCastingStart = capi.World.LoadSound(new SoundParams()
                        {
                            Location = new AssetLocation("dravolor:sounds/effects/spellcastchanneling.ogg"),
                            ShouldLoop = true,
                            RelativePosition = true,
                            DisposeOnFinish = false,
                            SoundType = EnumSoundType.Entity,
                            Volume = 0f
                        });
                    }
                    else
                    {
                        IServerPlayer serverPlayer = player.World.PlayerByUid(player.PlayerUID) as IServerPlayer;
                        // A null player or one whose connection is not yet Playing aborts before
                        // RunOnFirstLogin is cleared, so setup waits for the client to be fully
                        // connected.
                        if (serverPlayer is not { ConnectionState: EnumClientState.Playing })
                        {
                            return;
                        }

                        // Wearable magic stats are recomputed from the character (worn gear)
                        // inventory.
                        IInventory sh = serverPlayer.InventoryManager.GetOwnInventory(GlobalConstants.characterInvClassName);
                        ModSystemWearableMagicStats.UpdateWearableStats(sh, serverPlayer.Entity);
                    }

                    RunWatchedAttributeDefaultValuesIfNeeded();

                    // Both global cooldown attributes are removed, so no global cooldown is active
                    // when the player joins.
                    if (player.WatchedAttributes.HasAttribute(ESpellNames.globalcooldown.ToString()))
                    {
                        player.WatchedAttributes.RemoveAttribute(ESpellNames.globalcooldown.ToString());
                    }

                    if (player.WatchedAttributes.HasAttribute(ESpellNames.globalcooldownforgatewayteleport.ToString()))
                    {
                        player.WatchedAttributes.RemoveAttribute(ESpellNames.globalcooldownforgatewayteleport.ToString());
                    }

                    // A stored selected-spell name that is not a key of FullSpellDictionary is
                    // replaced with "nospell", and every cached stat of the selection is zeroed so
                    // no stale cost or cast time remains.
                    if (!DravoLor.FullSpellDictionary.ContainsKey(player.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", null)))
                    {
                        player.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", "nospell");
                        player.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0);
                        player.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 0);
                        player.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 0);
                        player.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-duration_rm", 0);
                        player.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-damage_rm", 0);
                        player.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-stats_rm", 0);
                        player.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-effect_rm", 0);
                        player.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-range_rm", 0);
                    }

                    // Next(1, 101) returns 1 to 100, so the check below passes for 80 through 100,
                    // which is 21 of the 100 values.
                    int adjustThis = this.entity.World.Rand.Next(1, 101);
                    if (adjustThis >= 80)
                    {
                        InitChecker(player);
                    }
                    
                    RunOnFirstLogin = false;
                }

                // Everything below waits until the client has fired PlayerReady or the server
                // player is Playing; unlike the login check, a null server player is let through
                // here.
                if (player.World.Side == EnumAppSide.Client)
                {
                    if (!(player.World.Api as ICoreClientAPI).PlayerReadyFired)
                    {
                        return;
                    }
                }
                else
                {
                    IServerPlayer serverPlayer = player.World.PlayerByUid(player.PlayerUID) as IServerPlayer;
                    if (serverPlayer is not null and not { ConnectionState: EnumClientState.Playing })
                    {
                        return;
                    }
                }

                // Only for the local player: if a familiar was active, a summon packet is sent
                // with the stored type, defaulting to "bear-1".
                if (RunOnFirstLoginForFamiliar && isSelf)
                {
                    if (player.WatchedAttributes.GetBool(PetIsActiveTextOnly, false)) 
                    {
                        RMHelpers.SendPacketPlayerSummonFamiliar(entity.World, player.WatchedAttributes.GetString(PetActiveTypeTextOnly, "bear-1"), player.PlayerUID);
                    }
                    RunOnFirstLoginForFamiliar = false;
                }
                
                if (RunOnFirstLoginForBuffs)
                {
                    if (HudPlayerBuffListRM.BuffList.Count > 0)
                    {
                        // Keys are collected into a list first so that entries are not removed
                        // while the Where query is still enumerating the buff list.
                        List<string> buffsToDelete = HudPlayerBuffListRM.BuffList.Where(buff => buff.Value is BuffRM).Select(buff => buff.Key).ToList();
                        foreach (var buffKey in buffsToDelete)
                        {
                            HudPlayerBuffListRM.BuffList.Remove(buffKey);
                        }
                    }

                    // Saved buffs are reapplied only on the client for the local player, and only
                    // when the stored name list is not empty; the durations string is passed along
                    // as stored.
                    if (isSelf && player.World.Side.IsClient())
                    {
                        string selectedBuffListNames = player.WatchedAttributes.GetString("player-watchedattributes-bufflistname-fromlastlogout_rm", "");
                        string selectedBuffListDurations = player.WatchedAttributes.GetString("player-watchedattributes-bufflistduration-fromlastlogout_rm", "");

                        if (selectedBuffListNames.Length > 0)
                        {
                            ReapplyBuffsOnFirstLogin(player, selectedBuffListNames, selectedBuffListDurations);
                        }
                    }
                    RunOnFirstLoginForBuffs = false;
                }

                // The block at the entity's position, with coordinates truncated to int, decides
                // the climb speeds.
                if (entity.HasBehavior<EntityBehaviorControlledPhysics>())
                {
                    Block block1 = this.entity.World.BlockAccessor.GetBlock(new BlockPos((int)entity.Pos.X, (int)entity.Pos.Y, (int)entity.Pos.Z, 0));
                    // On an elevator, speeds at or below the normal values are raised to 0.3; for
                    // example, the off-elevator values 0.07 and 0.035 both become 0.3.
                    if (block1 is BlockElevatorRM)
                    {
                        if (entity.GetBehavior<EntityBehaviorControlledPhysics>().climbUpSpeed <= 0.08f)
                        {
                            entity.GetBehavior<EntityBehaviorControlledPhysics>().climbUpSpeed = 0.3f;
                        }
                        if (entity.GetBehavior<EntityBehaviorControlledPhysics>().climbDownSpeed <= 0.04f)
                        {
                            entity.GetBehavior<EntityBehaviorControlledPhysics>().climbDownSpeed = 0.3f;
                        }
                    }
                    else
                    {
                        // Off an elevator, speeds of at least 0.08 are set back to 0.07 up and
                        // 0.035 down; these results are below 0.08, so they are not changed again
                        // on later ticks.
                        if (entity.GetBehavior<EntityBehaviorControlledPhysics>().climbUpSpeed >= 0.08f)
                        {
                            entity.GetBehavior<EntityBehaviorControlledPhysics>().climbUpSpeed = 0.07f;
                        }
                        if (entity.GetBehavior<EntityBehaviorControlledPhysics>().climbDownSpeed >= 0.08f)
                        {
                            entity.GetBehavior<EntityBehaviorControlledPhysics>().climbDownSpeed = 0.035f;
                        }
                    }
                }

                UpdateSounds(deltaTime);

                // The accumulator is reset to 0 rather than reduced by 1, so leftover time is
                // dropped and each reload comes slightly more than a second apart.
                oneSecAccum2 += deltaTime;
                if (oneSecAccum2 > 1f)
                {
                    oneSecAccum2 = 0f;

                    Dictionary<AssetLocation, JToken> GuiCharClasses = entity.Api.Assets.GetMany<JToken>(entity.Api.Logger, "config/characterclasses", "dravolor");
                    // The list is cleared before reloading from the dravolor
                    // config/characterclasses assets so repeated reloads do not duplicate classes;
                    // only JObject entries are converted.
                    characterClasses.Clear();
                    foreach (var val in GuiCharClasses)
                    {
                        AssetLocation key = val.Key;
                        JToken value = val.Value;

                        if (value is JObject)
                        {
                            CharacterClass characterClass = value.ToObject<CharacterClass>(key.Domain, null);
                            characterClasses.Add(characterClass);
                        }
                    }
                }

                // All mana logic below runs only while the magic-unlocked attribute exists and is
                // true.
                if (player.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
                {
                    oneSecAccum3 += deltaTime;
                    if (oneSecAccum3 > 0.51f)
                    {
                        oneSecAccum3 = 0f;

                        if (player == null)
                        {
                            IsCastingSpell = false;
                            CurrentSpellCastTimer = 0.0f;
                        }

                        // Moving during a cast, or while the cast timer is above 0, cancels the
                        // cast and resets the timer.
                        if (player.Controls.TriesToMove && (IsCastingSpell || CurrentSpellCastTimer > 0))
                        {
                            IsCastingSpell = false;
                            CurrentSpellCastTimer = 0.0f;
                        }

                        // Total max mana is rebuilt when it is 0 or no longer equals the sum, for
                        // example after armor mana changes.
                        if (TotalMaxMana == 0 || (TotalMaxMana != (PlayerMaxMana + ArmorMaxMana + ResearchedMaxMana + DravoLor.config.ENTITYBEHAVIOR_MAXMANA_STARTINGPLAYERMANA)))
                        {
                            TotalMaxMana = PlayerMaxMana + ArmorMaxMana + ResearchedMaxMana + DravoLor.config.ENTITYBEHAVIOR_MAXMANA_STARTINGPLAYERMANA;
                        }

                        IncreasePlayerMaxManaByOne();
                    }

                    RunMeditationLogic(player, deltaTime);

                    oneSecAccumEntityPlayerLogic += deltaTime;
                    if (oneSecAccumEntityPlayerLogic > 0.90f)
                    {
                        oneSecAccumEntityPlayerLogic = 0f;

                        // Current mana is clamped into the range 0 to TotalMaxMana; a value of 120
                        // with a total of 100 becomes 100.
                        if (CurrentMana < 0)
                        {
                            CurrentMana = 0;
                        }
                        if (CurrentMana > TotalMaxMana)
                        {
                            CurrentMana = TotalMaxMana;
                        }

                        // The experience needed for the next max-mana level is recomputed only
                        // when GetMaxExpToNextMaxManaLevel(1) differs from the last stored value.
                        if (prevMaxExpToNextMaxManaLevel != GetMaxExpToNextMaxManaLevel(1))
                        {
                            MaxExpToNextMaxManaLevel = GetMaxExpToNextMaxManaLevel(1);
                            prevMaxExpToNextMaxManaLevel = MaxExpToNextMaxManaLevel;
                        }

                        CurrentExpToNextMaxManaLevelStopIfNeeded();
                    }
                }
            }
        }

        private void DamageGrimoireFromDeath(EntityPlayer playerIn)
        {
            if (playerIn is not null)
            {
                EntityPlayer player = playerIn;
                // All three sanctum coordinates must exist; a missing one skips the grimoire
                // damage entirely.
                if (player.WatchedAttributes.HasAttribute("entityplayer-watchedattributes-sanctumbound-posx_rm") && player.WatchedAttributes.HasAttribute("entityplayer-watchedattributes-sanctumbound-posy_rm") && player.WatchedAttributes.HasAttribute("entityplayer-watchedattributes-sanctumbound-posz_rm"))
                {
                    // The 'as' cast yields null when the block entity at that position is missing
                    // or of another type, which the null check below handles.
                    BlockEntityStationSanctumRM tileEntity = (player.World.BlockAccessor.GetBlockEntity(new BlockPos(player.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posx_rm", 0), player.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posy_rm", 0), player.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posz_rm", 0), 0)) as BlockEntityStationSanctumRM);

                    // The config switch is checked after the lookup; when disabled, nothing is
                    // damaged.
                    if (!DravoLor.config.ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_ENABLED)
                    {
                        return;
                    }

                    if (tileEntity is not null)
                    {
                        int minDurabilityDamage = DravoLor.config.ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MIN;
                        int maxDurabilityDamage = DravoLor.config.ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MAX + 1;

                        if (!tileEntity.inv[0].Empty)
                        {
                            // Next excludes the upper bound, which is max plus 1, so the damage
                            // ranges from min to max. For example, min 5 and max 10 give 5 to 10.
                            int randomAmount = player.World.Rand.Next(minDurabilityDamage, maxDurabilityDamage);
                            int slotID = 0;
                            ItemStack itemToBeDamaged = tileEntity.inv[slotID].Itemstack;
                            // A stack without a durability attribute is treated as 100; the
                            // destroyed message is sent when the roll is at least the durability,
                            // e.g. durability 7 and a roll of 8.
                            if (itemToBeDamaged.Attributes.GetInt("durability", 100) <= randomAmount)
                            {
                                SendMessageGrimoireDestroyed(playerIn, itemToBeDamaged, slotID);
                            }

                            // DamageItem is called after the message, so the message is built
                            // while the stack still has its current data.
                            itemToBeDamaged.Item.DamageItem(player.World, player, tileEntity.inv[slotID], randomAmount, true);
                        }

                        // Each slot rolls its own amount, so slots 0 to 5 can lose different
                        // durability in the same death.
                        if (!tileEntity.inv[1].Empty)
                        {
                            int randomAmount = player.World.Rand.Next(minDurabilityDamage, maxDurabilityDamage);
                            int slotID = 1;
                            ItemStack itemToBeDamaged = tileEntity.inv[slotID].Itemstack;
                            if (itemToBeDamaged.Attributes.GetInt("durability", 100) <= randomAmount)
                            {
                                SendMessageGrimoireDestroyed(playerIn, itemToBeDamaged, slotID);
                            }

                            itemToBeDamaged.Item.DamageItem(player.World, player, tileEntity.inv[slotID], randomAmount, true);
                        }

                        if (!tileEntity.inv[2].Empty)
                        {
                            int randomAmount = player.World.Rand.Next(minDurabilityDamage, maxDurabilityDamage);
                            int slotID = 2;
                            ItemStack itemToBeDamaged = tileEntity.inv[slotID].Itemstack;
                            if (itemToBeDamaged.Attributes.GetInt("durability", 100) <= randomAmount)
                            {
                                SendMessageGrimoireDestroyed(playerIn, itemToBeDamaged, slotID);
                            }

                            itemToBeDamaged.Item.DamageItem(player.World, player, tileEntity.inv[slotID], randomAmount, true);
                        }

                        if (!tileEntity.inv[3].Empty)
                        {
                            int randomAmount = player.World.Rand.Next(minDurabilityDamage, maxDurabilityDamage);
                            int slotID = 3;
                            ItemStack itemToBeDamaged = tileEntity.inv[slotID].Itemstack;
                            if (itemToBeDamaged.Attributes.GetInt("durability", 100) <= randomAmount)
                            {
                                SendMessageGrimoireDestroyed(playerIn, itemToBeDamaged, slotID);
                            }

                            itemToBeDamaged.Item.DamageItem(player.World, player, tileEntity.inv[slotID], randomAmount, true);
                        }

                        // Slots 4 and 5 repeat the same steps as slot 0: roll, send the message
                        // when durability is at or below the roll, then damage.
                        if (!tileEntity.inv[4].Empty)
                        {
                            int randomAmount = player.World.Rand.Next(minDurabilityDamage, maxDurabilityDamage);
                            int slotID = 4;
                            ItemStack itemToBeDamaged = tileEntity.inv[slotID].Itemstack;
                            if (itemToBeDamaged.Attributes.GetInt("durability", 100) <= randomAmount)
                            {
                                SendMessageGrimoireDestroyed(playerIn, itemToBeDamaged, slotID);
                            }

                            itemToBeDamaged.Item.DamageItem(player.World, player, tileEntity.inv[slotID], randomAmount, true);
                        }

                        // Slot 5 is the last one checked; any slots above 5 in the station
                        // inventory are never damaged here.
                        if (!tileEntity.inv[5].Empty)
                        {
                            int randomAmount = player.World.Rand.Next(minDurabilityDamage, maxDurabilityDamage);
                            int slotID = 5;
                            ItemStack itemToBeDamaged = tileEntity.inv[slotID].Itemstack;
                            if (itemToBeDamaged.Attributes.GetInt("durability", 100) <= randomAmount)
                            {
                                SendMessageGrimoireDestroyed(playerIn, itemToBeDamaged, slotID);
                            }

                            itemToBeDamaged.Item.DamageItem(player.World, player, tileEntity.inv[slotID], randomAmount, true);
                        }
                    }
                }
            }
        }
    }
}
