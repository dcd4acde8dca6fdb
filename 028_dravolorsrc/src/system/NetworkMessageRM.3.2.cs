using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.API;
using dravolor.src.client;
using dravolor.src.common.entity;

namespace dravolor.src.system
{
    /// <summary>
    /// The class that controls all the network messages for the whole mod.
    /// </summary>
    public partial class NetworkMessageRM
    {
        // player entity attributes
        /// <summary>
        /// The Server gets the packet from the client
        /// </summary>
        public static void ServerPacketPlayerCurrentlySelectedSpellSlotNumber(IPlayer fromPlayer, PCPlayerCurrentlySelectedSpellSlotNumber networkMessage)
        {
            fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", networkMessage.inputStringName);
            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", networkMessage.inputIntSanctumSlot);
        }

        /// <summary>
        /// The Client gets the packet from the server
        /// </summary>
        public static void ClientPacketPlayerCurrentlySelectedSpellSlotNumber(PCPlayerCurrentlySelectedSpellSlotNumber networkMessage)
        {
            // ***OPTIONAL*** - This is if you need to send stuff back to the client, right now not used, so left blank
        }
        public static void ServerPacketPlayerCurrentlySelectedWandTier1SpellSlotNumber(IPlayer fromPlayer, PCPlayerCurrentlySelectedWandTier1SpellSlotNumber networkMessage)
        {
            fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtoolwandtier1-currentlyselectedspell-name_rm", networkMessage.inputStringName);
            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm", networkMessage.inputIntSanctumSlot);
        }

        /// <summary>
        /// The Client gets the packet from the server
        /// </summary>
        public static void ClientPacketPlayerCurrentlySelectedWandTier1SpellSlotNumber(PCPlayerCurrentlySelectedWandTier1SpellSlotNumber networkMessage)
        {
            // ***OPTIONAL*** - This is if you need to send stuff back to the client, right now not used, so left blank
        }

        public static void ServerPacketPlayerCurrentlySelectedWandTier2SpellSlotNumber(IPlayer fromPlayer, PCPlayerCurrentlySelectedWandTier2SpellSlotNumber networkMessage)
        {
            fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtoolwandtier2-currentlyselectedspell-name_rm", networkMessage.inputStringName);
            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtoolwandtier2-currentlyselectedspell-sanctumslot_rm", networkMessage.inputIntSanctumSlot);
        }

        /// <summary>
        /// The Client gets the packet from the server
        /// </summary>
        public static void ClientPacketPlayerCurrentlySelectedWandTier2SpellSlotNumber(PCPlayerCurrentlySelectedWandTier2SpellSlotNumber networkMessage)
        {
            // ***OPTIONAL*** - This is if you need to send stuff back to the client, right now not used, so left blank
        }

        public static void ServerPacketPlayerCurrentlySelectedWandTier3SpellSlotNumber(IPlayer fromPlayer, PCPlayerCurrentlySelectedWandTier3SpellSlotNumber networkMessage)
        {
            fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtoolwandtier3-currentlyselectedspell-name_rm", networkMessage.inputStringName);
            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtoolwandtier3-currentlyselectedspell-sanctumslot_rm", networkMessage.inputIntSanctumSlot);
        }

        /// <summary>
        /// The Client gets the packet from the server
        /// </summary>
        public static void ClientPacketPlayerCurrentlySelectedWandTier3SpellSlotNumber(PCPlayerCurrentlySelectedWandTier3SpellSlotNumber networkMessage)
        {
            // ***OPTIONAL*** - This is if you need to send stuff back to the client, right now not used, so left blank
        }
        //--------------------------------------------------------------------------------------------------------------------------------------------------------------------------------

        // Entity Server-Server
        /// <summary>
        /// The Server gets the packet from the client
        /// </summary>
        public static void ServerPacketActiveHandItemSlotItemStackOverwrite (IPlayer fromPlayer, PCActiveHandItemSlotItemStackOverwrite networkMessage)
        {
            Item item = fromPlayer.Entity.World.GetItem(new AssetLocation($"{networkMessage.inputStringModID}:{networkMessage.inputStringBlockItem}"));

            if (item != null)
            {
                fromPlayer.Entity.ActiveHandItemSlot.Itemstack = new ItemStack(item, 1);
                fromPlayer.Entity.ActiveHandItemSlot.MarkDirty();
                fromPlayer.InventoryManager.BroadcastHotbarSlot();
            }
        }

        /// <summary>
        /// The Client gets the packet from the server
        /// </summary>
        public static void ClientPacketActiveHandItemSlotItemStackOverwrite (PCActiveHandItemSlotItemStackOverwrite networkMessage)
        {
            // ***OPTIONAL*** - This is if you need to send stuff back to the client, right now not used, so left blank
        }
        //--------------------------------------------------------------------------------------------------------------------------------------------------------------------------------

        // Entity Dummy Spell Effects
        /// <summary>
        /// The Server gets the packet from the client
        /// </summary>
        public static void ServerPacketEntityDummySpellEffectBlockPos  (IPlayer fromPlayer, PCEntityDummySpellEffectBlockPos networkMessage)
        {
            EntityProperties entityType = fromPlayer.Entity.World.GetEntityType(new AssetLocation("dravolor:entitydummyspelleffects"));

            if (entityType == null) return;

            Entity entity = fromPlayer.Entity.World.ClassRegistry.CreateEntity(entityType);

            if (entity == null) return;

            Vec3d entityPosVec3dOverwrite = new Vec3d()
            {
                X = networkMessage.inputIntPosX + 0.5,
                Y = networkMessage.inputIntPosY,
                Z = networkMessage.inputIntPosZ + 0.5
            };

            entity.Pos.SetPos(entityPosVec3dOverwrite);
            entity.Pos.SetFrom(entity.Pos);
            entity.World = fromPlayer.Entity.World;

            EntityDummySpellEffectsRM entityDummySpellEffectsRM = entity as EntityDummySpellEffectsRM;
            entityDummySpellEffectsRM.TimeToLive = networkMessage.inputFloatTimeToLive;

            entity.WatchedAttributes.SetString("entity-watchedattributes-spelleffects_rm", networkMessage.inputStringWatchedAttribute);

            fromPlayer.Entity.World.SpawnEntity(entity);
        }

        /// <summary>
        /// The Client gets the packet from the server
        /// </summary>
        public static void ClientPacketEntityDummySpellEffectBlockPos  (PCEntityDummySpellEffectBlockPos networkMessage)
        {
            // ***OPTIONAL*** - This is if you need to send stuff back to the client, right now not used, so left blank
        }

        /// <summary>
        /// The Server gets the packet from the client
        /// </summary>
        public static void ServerPacketEntityDummySpellEffectVec3f (IPlayer fromPlayer, PCEntityDummySpellEffectVec3f networkMessage)
        {
            EntityProperties entityType = fromPlayer.Entity.World.GetEntityType(new AssetLocation("dravolor:entitydummyspelleffects"));
            Entity entity = fromPlayer.Entity.World.ClassRegistry.CreateEntity(entityType);
            Vec3d entityPosVec3dOverwrite = new Vec3d()
            {
                X = networkMessage.inputFloatPosX,
                Y = networkMessage.inputFloatPosY,
                Z = networkMessage.inputFloatPosZ
            };
            entity.Pos.SetPos(entityPosVec3dOverwrite);
            entity.Pos.SetFrom(entity.Pos);
            entity.World = fromPlayer.Entity.World;
            EntityDummySpellEffectsRM entityDummySpellEffectsRM = entity as EntityDummySpellEffectsRM;
            entityDummySpellEffectsRM.TimeToLive = networkMessage.inputFloatTimeToLive;
            entity.WatchedAttributes.SetString("entity-watchedattributes-spelleffects_rm", networkMessage.inputStringWatchedAttribute);
            fromPlayer.Entity.World.SpawnEntity(entity);
        }

        /// <summary>
        /// The Client gets the packet from the server
        /// </summary>
        public static void ClientPacketEntityDummySpellEffectVec3f (PCEntityDummySpellEffectVec3f networkMessage)
        {
            // ***OPTIONAL*** - This is if you need to send stuff back to the client, right now not used, so left blank
        }

        /// <summary>
        /// The Server gets the packet from the client
        /// </summary>
        public static void ServerPacketEntityDummySpellEffectEntityPos (IPlayer fromPlayer, PCEntityDummySpellEffectEntityPos networkMessage)
        {
            EntityProperties entityType = fromPlayer.Entity.World.GetEntityType(new AssetLocation("dravolor:entitydummyspelleffects"));
            Entity entity = fromPlayer.Entity.World.ClassRegistry.CreateEntity(entityType);
            Vec3d entityPosVec3dOverwrite = new Vec3d()
            {
                X = networkMessage.inputDoublePosX,
                Y = networkMessage.inputDoublePosY,
                Z = networkMessage.inputDoublePosZ
            };
            entity.Pos.SetPos(entityPosVec3dOverwrite);
            entity.Pos.SetFrom(entity.Pos);
            entity.World = fromPlayer.Entity.World;
            EntityDummySpellEffectsRM entityDummySpellEffectsRM = entity as EntityDummySpellEffectsRM;
            entityDummySpellEffectsRM.SpellcastingStop = networkMessage.inputBooleanSpellcastingStop;
            entityDummySpellEffectsRM.TimeToLive = networkMessage.inputFloatTimeToLive;
            entityDummySpellEffectsRM.EntityToAttachTo = networkMessage.inputLongEntityID;
            entityDummySpellEffectsRM.EntityPlayerToAttachTo = networkMessage.inputStringEntityPlayerToAttachTo;
            entityDummySpellEffectsRM.SpecificSpellID = networkMessage.inputStringSpecificSpellID;
            entity.WatchedAttributes.SetString("entity-watchedattributes-spelleffects_rm", networkMessage.inputStringWatchedAttribute);
            fromPlayer.Entity.World.SpawnEntity(entity);
        }

        /// <summary>
        /// The Client gets the packet from the server
        /// </summary>
        public static void ClientPacketEntityDummySpellEffectEntityPos (PCEntityDummySpellEffectEntityPos networkMessage)
        {
            // ***OPTIONAL*** - This is if you need to send stuff back to the client, right now not used, so left blank
        }

        /// <summary>
        /// The Server gets the packet from the client
        /// </summary>
        public static void ServerPacketEntityDummySpellEffectEntityPosCastingGenericSpell (IPlayer fromPlayer, PCEntityDummySpellEffectEntityPosCastingGenericSpell networkMessage)
        {
            EntityProperties entityType = fromPlayer.Entity.World.GetEntityType(new AssetLocation("dravolor:entitydummyspelleffectscastinggeneric-" + networkMessage.inputStringEssenceSpellType));
            Entity entity = fromPlayer.Entity.World.ClassRegistry.CreateEntity(entityType);
            Vec3d entityPosVec3dOverwrite = new Vec3d()
            {
                X = networkMessage.inputDoublePosX,
                Y = networkMessage.inputDoublePosY,
                Z = networkMessage.inputDoublePosZ
            };
            entity.Pos.SetPos(entityPosVec3dOverwrite);
            entity.Pos.SetPosWithDimension(entity.Pos.XYZ);
            entity.Pos.SetFrom(entity.Pos);
            entity.World = fromPlayer.Entity.World;
            EntityDummySpellEffectsRM entityDummySpellEffectsRM = entity as EntityDummySpellEffectsRM;
            entityDummySpellEffectsRM.SpellcastingStop = networkMessage.inputBooleanSpellcastingStop;
            entityDummySpellEffectsRM.TimeToLive = networkMessage.inputFloatTimeToLive;
            entityDummySpellEffectsRM.EntityToAttachTo = networkMessage.inputLongEntityID;
            entityDummySpellEffectsRM.EntityPlayerToAttachTo = networkMessage.inputStringEntityPlayerToAttachTo;
            entity.WatchedAttributes.SetString("entity-watchedattributes-spelleffects_rm", networkMessage.inputStringWatchedAttribute);
            fromPlayer.Entity.World.SpawnEntity(entity);
        }

        /// <summary>
        /// The Client gets the packet from the server
        /// </summary>
        public static void ClientPacketEntityDummySpellEffectEntityPosCastingGenericSpell (PCEntityDummySpellEffectEntityPosCastingGenericSpell networkMessage)
        {
            // ***OPTIONAL*** - This is if you need to send stuff back to the client, right now not used, so left blank
        }

        /// <summary>
        /// The Server gets the packet from the client
        /// </summary>
        public static void ServerPacketEntityDummySpellEffectEntityPosCastingAOESpell (IPlayer fromPlayer, PCEntityDummySpellEffectEntityPosCastingAOESpell networkMessage)
        {
            EntityProperties entityType = fromPlayer.Entity.World.GetEntityType(new AssetLocation("dravolor:entitydummyspelleffectscastingaoe-" + networkMessage.inputStringEssenceSpellType));
            Entity entity = fromPlayer.Entity.World.ClassRegistry.CreateEntity(entityType);
            Vec3d entityPosVec3dOverwrite = new Vec3d()
            {
                X = networkMessage.inputDoublePosX,
                Y = networkMessage.inputDoublePosY,
                Z = networkMessage.inputDoublePosZ
            };
            entity.Pos.SetPos(entityPosVec3dOverwrite);
            entity.Pos.SetFrom(entity.Pos);
            entity.World = fromPlayer.Entity.World;
            EntityDummySpellEffectsRM entityDummySpellEffectsRM = entity as EntityDummySpellEffectsRM;
            entityDummySpellEffectsRM.SpellcastingStop = networkMessage.inputBooleanSpellcastingStop;
            entityDummySpellEffectsRM.TimeToLive = networkMessage.inputFloatTimeToLive;
            entityDummySpellEffectsRM.EntityToAttachTo = networkMessage.inputLongEntityID;
            entityDummySpellEffectsRM.EntityPlayerToAttachTo = networkMessage.inputStringEntityPlayerToAttachTo;
            entity.WatchedAttributes.SetString("entity-watchedattributes-spelleffects_rm", networkMessage.inputStringWatchedAttribute);
            fromPlayer.Entity.World.SpawnEntity(entity);
        }

        /// <summary>
        /// The Client gets the packet from the server
        /// </summary>
        public static void ClientPacketEntityDummySpellEffectEntityPosCastingAOESpell (PCEntityDummySpellEffectEntityPosCastingAOESpell networkMessage)
        {
            // ***OPTIONAL*** - This is if you need to send stuff back to the client, right now not used, so left blank
        }
        //--------------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        // Resource Bar Mana
        /// <summary>
        /// The Server gets the packet from the client
        /// </summary>
        public static void ServerPacketPlayerManaConsumed(IPlayer fromPlayer, PCPlayerManaConsumed networkMessage)
        {
            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", fromPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) - networkMessage.inputIntManaToConsume);
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");

            if (networkMessage.inputIntExpEarned > 0)
            {
                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", fromPlayer.Entity.WatchedAttributes.GetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", 0) + networkMessage.inputIntExpEarned);
                fromPlayer.Entity.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentexptonextmaxmanalevel_rm");
            }
        }

        /// <summary>
        /// The Client gets the packet from the server
        /// </summary>
        public static void ClientPacketPlayerManaConsumed(PCPlayerManaConsumed networkMessage)
        {
            // ***OPTIONAL*** - This is if you need to send stuff back to the client, right now not used, so left blank
        }

        /// <summary>
        /// The Server gets the packet from the client
        /// </summary>
        public static void ServerPacketPlayerManaReplenished(IPlayer fromPlayer, PCPlayerManaReplenished networkMessage)
        {
            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", fromPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) + networkMessage.inputIntManaToReplenished);

            if (fromPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) > fromPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm", 0))
            {
                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", fromPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm", 0));
            }

            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");
        }

        /// <summary>
        /// The Client gets the packet from the server
        /// </summary>
        public static void ClientPacketPlayerManaReplenished(PCPlayerManaReplenished networkMessage)
        {
            // ***OPTIONAL*** - This is if you need to send stuff back to the client, right now not used, so left blank
        }
        //--------------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        // Temporal Stability Drain

        /// <summary>
        /// The Server gets the packet from the client
        /// </summary>
        public static void ServerPacketPlayerTemporalStabilityDrain(IPlayer fromPlayer, PCPlayerTemporalStabilityDrain networkMessage)
        {
            fromPlayer.Entity.WatchedAttributes.SetDouble("temporalStability", fromPlayer.Entity.WatchedAttributes.GetDouble("temporalStability", 0) - networkMessage.inputDoubleTSToDrain);
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("temporalStability");
        }

        /// <summary>
        /// The Client gets the packet from the server
        /// </summary>
        public static void ClientPacketPlayerTemporalStabilityDrain(PCPlayerTemporalStabilityDrain networkMessage)
        {
            // ***OPTIONAL*** - This is if you need to send stuff back to the client, right now not used, so left blank
        }
        //--------------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        // Player Unlock Specific Spells

        /// <summary>
        /// The Server gets the packet from the client
        /// </summary>
        public static void ServerPacketPlayerUnlockSpecificSpells  (IPlayer fromPlayer, PCPlayerUnlockSpecificSpells networkMessage)
        {
            // Get the existing array of strings
            string[] existingSpells = fromPlayer.Entity.WatchedAttributes.GetStringArray("entitybehavior-player-knownspellciphersfromresearch_rm");

            // Convert to a list for easier manipulation
            List<string> spellList = existingSpells.ToList();

            // Add the new string to the list
            spellList.Add(networkMessage.inputStringSpellToUnlock);

            // Convert back to an array
            fromPlayer.Entity.WatchedAttributes.SetStringArray("entitybehavior-player-knownspellciphersfromresearch_rm", spellList.ToArray());

            // Notify the core to update the watched attributes
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("entitybehavior-player-knownspellciphersfromresearch_rm");

            // Decrease stack size by 1
            if (fromPlayer.Entity.RightHandItemSlot.Empty == false)
            {
                fromPlayer.Entity.RightHandItemSlot.TakeOut(1);
                fromPlayer.Entity.RightHandItemSlot.MarkDirty();
            }
        }

        /// <summary>
        /// The Client gets the packet from the server
        /// </summary>
        public static void ClientPacketPlayerUnlockSpecificSpells(PCPlayerUnlockSpecificSpells networkMessage)
        {
            // ***OPTIONAL*** - This is if you need to send stuff back to the client, right now not used, so left blank
        }
        //--------------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        // Block Growth Solvation Change Spell

        /// <summary>
        /// The Server gets the packet from the client
        /// </summary>
        public static void ServerPacketSpellGrowthUpdateBlockEntityTreeAttribute  (IPlayer fromPlayer, PCSpellGrowthUpdateBlockEntityTreeAttribute networkMessage)
        {
            if (fromPlayer.Entity.BlockSelection != null)
            {
                if (fromPlayer.Entity.BlockSelection.Block != null)
                {
                    if (fromPlayer.Entity.BlockSelection.Block is BlockCrop)
                    {
                        Block blockResult = fromPlayer.Entity.World.GetBlock(new AssetLocation($"{networkMessage.inputStringModID}{networkMessage.inputStringBlockItem}"));

                        fromPlayer.Entity.World.BlockAccessor.SetBlock(blockResult.Id, fromPlayer.Entity.BlockSelection.Position);
                    }

                    if (fromPlayer.Entity.BlockSelection.Block is BlockPlant)
                    {
                        BlockEntitySapling blockSaplingEntity = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(fromPlayer.Entity.BlockSelection.Position) as BlockEntitySapling;
                        if (blockSaplingEntity != null)
                        {
                            TreeAttribute ta = new TreeAttribute();
                            blockSaplingEntity.ToTreeAttributes(ta);

                            if (ta.HasAttribute("totalHoursTillGrowth"))
                            {
                                ta.SetDouble("totalHoursTillGrowth", ta.GetDouble("totalHoursTillGrowth", 0) - (24f * networkMessage.inputFloatStrength));
                                blockSaplingEntity.FromTreeAttributes(ta, fromPlayer.Entity.World);
                                blockSaplingEntity.MarkDirty(true);
                            }
                        }

                        BlockEntityBerryBush blockEntityBerryBush = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(fromPlayer.Entity.BlockSelection.Position) as BlockEntityBerryBush;
                        if (blockEntityBerryBush != null)
                        {
                            TreeAttribute ta = new TreeAttribute();
                            blockEntityBerryBush.ToTreeAttributes(ta);

                            if (ta.HasAttribute("lastCheckAtTotalDays"))
                            {
                                ta.SetDouble("lastCheckAtTotalDays", ta.GetDouble("lastCheckAtTotalDays", 0) - (1f * networkMessage.inputFloatStrength));
                                blockEntityBerryBush.FromTreeAttributes(ta, fromPlayer.Entity.World);
                                blockEntityBerryBush.MarkDirty(true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The Client gets the packet from the server
        /// </summary>
        public static void ClientPacketSpellGrowthUpdateBlockEntityTreeAttribute(PCSpellGrowthUpdateBlockEntityTreeAttribute networkMessage)
        {
            // ***OPTIONAL*** - This is if you need to send stuff back to the client, right now not used, so left blank
        }
        //--------------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        // Block Growth Fertilization Change Spell

        /// <summary>
        /// The Server gets the packet from the client
        /// </summary>
        public static void ServerPacketSpellFertilizeUpdateBlockEntityTreeAttribute  (IPlayer fromPlayer, PCSpellFertilizeUpdateBlockEntityTreeAttribute networkMessage)
        {
            if (fromPlayer.Entity.BlockSelection != null)
            {
                if (fromPlayer.Entity.BlockSelection.Block != null)
                {
                    if (fromPlayer.Entity.BlockSelection.Block is BlockFarmland)
                    {
                        BlockEntityFarmland blockEntityFarmland = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(fromPlayer.Entity.BlockSelection.Position) as BlockEntityFarmland;
                        if (blockEntityFarmland != null)
                        {
                            TreeAttribute ta = new TreeAttribute();
                            blockEntityFarmland.ToTreeAttributes(ta);
                            if (ta.HasAttribute("n"))
                            {
                                ta.SetFloat("n", ta.GetFloat("n", 0) + (100f * networkMessage.inputFloatStrength));
                                if (ta.GetFloat("n", 0) > 150)
                                {
                                    ta.SetFloat("n", 150);
                                }
                                blockEntityFarmland.FromTreeAttributes(ta, fromPlayer.Entity.World);
                            }
                            if (ta.HasAttribute("p"))
                            {
                                ta.SetFloat("p", ta.GetFloat("p", 0) + (100f * networkMessage.inputFloatStrength));
                                if (ta.GetFloat("p", 0) > 150)
                                {
                                    ta.SetFloat("p", 150);
                                }
                                blockEntityFarmland.FromTreeAttributes(ta, fromPlayer.Entity.World);
                            }
                            if (ta.HasAttribute("k"))
                            {
                                ta.SetFloat("k", ta.GetFloat("k", 0) + (100f * networkMessage.inputFloatStrength));
                                if (ta.GetFloat("k", 0) > 150)
                                {
                                    ta.SetFloat("k", 150);
                                }
                                blockEntityFarmland.FromTreeAttributes(ta, fromPlayer.Entity.World);
                            }
                            blockEntityFarmland.MarkDirty(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The Client gets the packet from the server
        /// </summary>
        public static void ClientPacketSpellFertilizeUpdateBlockEntityTreeAttribute(PCSpellFertilizeUpdateBlockEntityTreeAttribute networkMessage)
        {
            // ***OPTIONAL*** - This is if you need to send stuff back to the client, right now not used, so left blank
        }
        //--------------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        // Block Growth Hydrate Change Spell

        /// <summary>
        /// The Server gets the packet from the client
        /// </summary>
        public static void ServerPacketSpellHydrateCropsUpdateBlockEntityTreeAttribute  (IPlayer fromPlayer, PCSpellHydrateCropsUpdateBlockEntityTreeAttribute networkMessage)
        {
            if (fromPlayer.Entity.BlockSelection != null)
            {
                if (fromPlayer.Entity.BlockSelection.Block != null)
                {
                    if (fromPlayer.Entity.BlockSelection.Block is BlockFarmland)
                    {
                        BlockEntityFarmland blockEntityFarmland = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(fromPlayer.Entity.BlockSelection.Position) as BlockEntityFarmland;
                        if (blockEntityFarmland != null)
                        {
                            TreeAttribute ta = new TreeAttribute();
                            blockEntityFarmland.ToTreeAttributes(ta);
                            if (ta.HasAttribute("moistureLevel"))
                            {
                                ta.SetFloat("moistureLevel", ta.GetFloat("moistureLevel", 0) + (networkMessage.inputFloatModifier));
                                if (ta.GetFloat("moistureLevel", 0) > 1)
                                {
                                    ta.SetFloat("moistureLevel", 1);
                                }
                                blockEntityFarmland.FromTreeAttributes(ta, fromPlayer.Entity.World);
                            }
                            blockEntityFarmland.MarkDirty(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The Client gets the packet from the server
        /// </summary>
        public static void ClientPacketSpellHydrateCropsUpdateBlockEntityTreeAttribute(PCSpellHydrateCropsUpdateBlockEntityTreeAttribute networkMessage)
        {
            // ***OPTIONAL*** - This is if you need to send stuff back to the client, right now not used, so left blank
        }
        //--------------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        // Spawn Item Stack and Remove Item in Hand

        /// <summary>
        /// The Server gets the packet from the client
        /// </summary>
        public static void ServerPacketSpawnItemStackAndRemoveItemInHand  (IPlayer fromPlayer, PCSpawnItemStackAndRemoveItemInHand networkMessage)
        {
            ItemStack returnStack;

            if (networkMessage.inputBoolIsBlock == true)
            {
                returnStack    = new ItemStack(fromPlayer.Entity.World.GetBlock(new AssetLocation($"{networkMessage.inputStringModID}{networkMessage.inputStringBlockItem}")), 1);
            } else
            {
                returnStack    = new ItemStack(fromPlayer.Entity.World.GetItem(new AssetLocation($"{networkMessage.inputStringModID}{networkMessage.inputStringBlockItem}")), 1);
            }
                
            returnStack.Attributes.SetBool("item-attribute-soulbound_rm", true);
            returnStack.Attributes.SetString("item-attribute-soulbound-playerid_rm", fromPlayer.PlayerUID);

            fromPlayer.Entity.World.SpawnItemEntity(returnStack, new Vec3d(networkMessage.inputDoublePosX, networkMessage.inputDoublePosY, networkMessage.inputDoublePosZ), null);

            fromPlayer.Entity.RightHandItemSlot.TakeOut(1);
            fromPlayer.Entity.RightHandItemSlot.MarkDirty();
        }
    }
    //--------------------------------------------------------------------------------------------------------------------------------------------------------------------------------
}
