/*
 * Paired static handlers for the mod's network messages. Each message type has a server method,
 * which takes the sending player and the message, and a client method, which takes only the
 * message. Client handlers maintain the shared static HudPlayerBuffListRM.BuffList dictionary,
 * keyed by effect id. Server handlers change the sender's WatchedAttributes and then mark each
 * changed path dirty so the game syncs it to clients, or they edit blocks at message-supplied
 * coordinates after a land-claim check. Admin-tool handlers return at once unless
 * RMUtilities.IsAdmin accepts the sender.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Server;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using dravolor.src.client;
using Vintagestory.API.Datastructures;
using dravolor.src.system.traits;
using dravolor.src.common.entity;
using Vintagestory.GameContent;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.blockentity;
using dravolor.src.common.blockentity.plant;
using dravolor.src.common.block.station;
using System.Runtime;
using dravolor.src.system.effects;
using Vintagestory.API.Client.NoObf;

namespace dravolor.src.system
{
	public class NetworkMessageRM
	{
		public static void ServerPacketToPlayerBuffListClearWholeList(IPlayer fromPlayer, PCSendMessageToPlayerBuffListClearWholeList networkMessage)
		{
			return;
		}

		public static void ClientPacketToPlayerBuffListClearWholeList(PCSendMessageToPlayerBuffListClearWholeList networkMessage)
		{
			// Empties the HUD buff dictionary for every effect id and player, and does not set
			// SaveBuffToPlayer.
			HudPlayerBuffListRM.BuffList.Clear();
		}

		public static void ServerPacketToPlayerBuffListRemoveOnly(IPlayer fromPlayer, PCSendMessageToPlayerBuffListRemoveOnly networkMessage)
		{
			return;
		}

		public static void ClientPacketToPlayerBuffListRemoveOnly(PCSendMessageToPlayerBuffListRemoveOnly networkMessage)
		{
			// The entry is removed only when the effect id is present and its stored
			// EffectedPlayerID matches the message's PlayerUID. A matching id owned by a different
			// player is left alone, and an unknown id does nothing.
			if (HudPlayerBuffListRM.BuffList.ContainsKey(networkMessage.EffectId))
			{
				if (HudPlayerBuffListRM.BuffList[networkMessage.EffectId].EffectedPlayerID.Equals(networkMessage.PlayerUID))
				{
					HudPlayerBuffListRM.BuffList.Remove(networkMessage.EffectId);
				}
			}
		}

		public static void ServerPacketToPlayerBuffListRemoveAndAdd(IPlayer fromPlayer, PCSendMessageToPlayerBuffListRemoveAndAdd networkMessage)
		{
			return;
		}

		/// <summary>
		/// Replaces a buff timer with a fresh one built from the message. The remove step follows
		/// the same rule as ClientPacketToPlayerBuffListRemoveOnly.
		/// </summary>
		public static void ClientPacketToPlayerBuffListRemoveAndAdd(PCSendMessageToPlayerBuffListRemoveAndAdd networkMessage)
		{
			if (HudPlayerBuffListRM.BuffList.ContainsKey(networkMessage.EffectId))
			{
				if (HudPlayerBuffListRM.BuffList[networkMessage.EffectId].EffectedPlayerID.Equals(networkMessage.PlayerUID))
				{
					HudPlayerBuffListRM.BuffList.Remove(networkMessage.EffectId);
				}
			}

			// The presence test is repeated after the removal step. If the id still exists here,
			// the removal was skipped because the entry belongs to another player's UID. In that
			// case the old timer is kept and nothing new is added. Example: effect 7 stored for
			// player A and a message for player B leaves A's timer untouched.
			if (!HudPlayerBuffListRM.BuffList.ContainsKey(networkMessage.EffectId))
			{
                // Duration is passed for both timer arguments, so a new timer starts with the
                // message's duration in each slot.
                HudPlayerBuffListRM.BuffList.Add(networkMessage.EffectId, new BuffTimersRM(networkMessage.EffectId, networkMessage.Duration, networkMessage.Duration, networkMessage.PlayerUID));
                // This flag is raised only when an entry was actually added, not on a plain
                // removal.
                HudPlayerBuffListRM.SaveBuffToPlayer = true;
			}
        }

		

		public static void ServerPacketToPlayerBuffListRemoveFromEffectList(IPlayer fromPlayer, PCSendMessageToPlayerBuffListRemoveFromEffectList networkMessage)
		{
			// A fresh StatusEffects instance is created for every message rather than reusing
			// shared state.
			StatusEffects statusEffects = new StatusEffects();
			// Only spell ids found in DravoLor.FullSpellDictionary reset the sender's stats. Any
			// other id is ignored and both paths simply return.
			if(DravoLor.FullSpellDictionary.ContainsKey(networkMessage.inputStringSpellNameID))
			{
                statusEffects.ResetStatsForSpecificSpell(fromPlayer.Entity, networkMessage.inputStringSpellNameID);
				return;
            }
			return;
		}

		public static void ClientPacketToPlayerBuffListRemoveFromEffectList(PCSendMessageToPlayerBuffListRemoveFromEffectList networkMessage)
		{
			return;
		}

		public static void ServerPacketPlayerApplyDebuffFromManaVault(IPlayer fromPlayer, PCPlayerApplyDebuffFromManaVault networkMessage)
		{
			// Fatigue with 5 and weakness with 30 are applied to the sender in that order, through
			// RMHelpers rather than directly.
			RMHelpers.SendPacketApplyDebuffFatigue(5, fromPlayer.Entity);
			RMHelpers.SendPacketApplyDebuffWeakness(30, fromPlayer.Entity);
		}

		public static void ClientPacketPlayerApplyDebuffFromManaVault(PCPlayerApplyDebuffFromManaVault networkMessage)
		{
			return;
		}

		public static void ServerPacketPlaySoundAtLocation(IPlayer fromPlayer, PCPlaySoundAtLocation networkMessage)
		{
            // The sound plays only when this code runs on the server side of the world.
            if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
            {
                // The sound asset and sound type are fixed here. The message supplies only
                // position, pitch, range and volume, so every sender hears the same sound.
                fromPlayer.Entity.World.PlaySoundAt(new AssetLocation("game:sounds/tutorialstepsuccess.ogg"), networkMessage.inputDoublePosX, networkMessage.inputDoublePosY, networkMessage.inputDoublePosZ, null, EnumSoundType.AmbientInEffectsLoop, networkMessage.inputFloatPitch, networkMessage.inputFloatRange, networkMessage.inputFloatVolume);
            }
        }

		public static void ClientPacketPlaySoundAtLocation(PCPlaySoundAtLocation networkMessage)
		{
			return;
		}

		public static void ServerPacketPlayerMessage(IPlayer fromPlayer, PCSendMessageToPlayer networkMessage)
		{
            // Only the server-side world has IServerPlayer instances to send chat to.
            if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
			{
                // The recipient is looked up by the sender's own UID, so the notice goes back to
                // the player who sent the packet.
                IServerPlayer recipientPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
				// The message text is treated as a language key under the "dravolor:" domain and
				// translated before sending, not shown as raw text.
				recipientPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:" + networkMessage.inputMessage), EnumChatType.Notification);
            }
        }

		public static void ClientPacketPlayerMessage(PCSendMessageToPlayer networkMessage)
		{
			return;
		}

		public static void ServerPacketPlayerMessageWithVariable(IPlayer fromPlayer, PCSendMessageToPlayerWithVariable networkMessage)
		{
            if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
            {
                IServerPlayer recipientPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                // Same flow as ServerPacketPlayerMessage, but the single variable is passed to
                // Lang.Get as a format argument for the translated string.
                recipientPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:" + networkMessage.inputStringMessage, networkMessage.inputStringVariable), EnumChatType.Notification);
            }
        }

        public static void ClientPacketPlayerMessageWithVariable(PCSendMessageToPlayerWithVariable networkMessage)
		{
			return;
		}

		public static void ServerPacketPlayerMagicalAchievementUnlock(IPlayer fromPlayer, PCPlayerMagicalAchievementUnlock networkMessage)
		{
            // A new AchievementSystemRM is built per message. The sound-and-particles flag from
            // the message is forwarded unchanged.
            AchievementSystemRM achievementSystemRM = new AchievementSystemRM();
			achievementSystemRM.AddAchievement(networkMessage.inputStringAchievement, fromPlayer.Entity, networkMessage.inputBoolSoundAndParticles);
		}

		public static void ClientPacketPlayerMagicalAchievementUnlock(PCPlayerMagicalAchievementUnlock networkMessage)
		{
			return;
		}

		public static void ServerPacketAdminToolUnlockAllSpells(IPlayer fromPlayer, PCAdminToolPlayerUnlockAllSpells networkMessage)
		{
			// Non-admin senders are ignored silently, with no reply.
			if (!RMUtilities.IsAdmin(fromPlayer))
			{
				return;
			}
            // Unlocks magic and sets both current and base max mana to 200, with leveling
            // experience reset to 0.
            fromPlayer.Entity.WatchedAttributes.SetBool("entitybehavior-player-ismagicunlocked_rm", true);
            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", 200);
            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-resource-playermaxmana_rm", 200);
            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", 0);
            // The max-experience threshold is read back from the base max mana just written, so
            // this line must stay after the SetInt calls. The formula is maxMana^1.35 truncated to
            // an int: 200^1.35 ≈ 1277.59, stored as 1277.
            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-resource-maxexptonextmaxmanalevel_rm", (float)(int)Math.Pow(fromPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-playermaxmana_rm", 0), 1.35));

            // Each written path is marked dirty separately. Any path left out of this list would
            // not be synced to clients.
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("entitybehavior-player-ismagicunlocked_rm");
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("entitybehavior-resource-playermaxmana_rm");
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentexptonextmaxmanalevel_rm");
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("entitybehavior-resource-maxexptonextmaxmanalevel_rm");
        }

		public static void ClientPacketAdminToolUnlockAllSpells(PCAdminToolPlayerUnlockAllSpells networkMessage)
		{
			return;
		}

		public static void ServerPacketAdminToolForgetAllSpells(IPlayer fromPlayer, PCAdminToolPlayerForgetAllSpells networkMessage)
		{
			if (!RMUtilities.IsAdmin(fromPlayer))
			{
				return;
			}
            // Reverses the unlock: magic is disabled and current mana, base max mana and
            // experience are all zeroed.
            fromPlayer.Entity.WatchedAttributes.SetBool("entitybehavior-player-ismagicunlocked_rm", false);
            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", 0);
            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-resource-playermaxmana_rm", 0);
            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", 0);
            // The base max mana was just set to 0, and 0^1.35 is 0, so the threshold ends up as 0.
            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-resource-maxexptonextmaxmanalevel_rm", (float)(int)Math.Pow(fromPlayer.Entity.WatchedAttributes.GetFloat("entitybehavior-resource-playermaxmana_rm", 0), 1.35));

			fromPlayer.Entity.WatchedAttributes.MarkPathDirty("entitybehavior-player-ismagicunlocked_rm");
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("entitybehavior-resource-playermaxmana_rm");
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentexptonextmaxmanalevel_rm");
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("entitybehavior-resource-maxexptonextmaxmanalevel_rm");
        }

		public static void ClientPacketAdminToolForgetAllSpells(PCAdminToolPlayerForgetAllSpells networkMessage)
		{
            return;
        }

		public static void ServerPacketAdminToolPlayerManaReplenishToMax(IPlayer fromPlayer, PCAdminToolPlayerManaReplenishToMax networkMessage)
		{
            if (!RMUtilities.IsAdmin(fromPlayer))
            {
                return;
            }
            // Current mana is set from the total max mana attribute, which is separate from the
            // base max mana, not from playermaxmana. If that attribute is missing, the default of
            // 0 empties mana instead.
            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", fromPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm", 0));
			fromPlayer.Entity.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");
        }

		public static void ClientPacketAdminToolPlayerManaReplenishToMax (PCAdminToolPlayerManaReplenishToMax networkMessage)
		{
			return;
		}

		public static void ServerPacketAdminToolPlayerMaxManaIncrease(IPlayer fromPlayer, PCAdminToolPlayerMaxManaIncrease networkMessage)
		{
            if (!RMUtilities.IsAdmin(fromPlayer))
            {
                return;
            }
            // Base max mana grows by 5 per message, for example 200 becomes 205. Current mana and
            // the experience threshold are not recomputed here.
            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-resource-playermaxmana_rm", fromPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-playermaxmana_rm", 0) + 5);
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("entitybehavior-resource-playermaxmana_rm");
        }

		public static void ClientPacketAdminToolPlayerMaxManaIncrease(PCAdminToolPlayerMaxManaIncrease networkMessage)
		{
			return;
		}

        public static void ServerPacketBlockEntityNexusIsInLacrimaStorageMode(IPlayer fromPlayer, PCBlockEntityNexusIsInLacrimaStorageMode networkMessage)
        {
            // The block entity at the given position is tried against three station types in turn.
            // Each "as" cast that does not match gives null and is skipped, so only a matching
            // type receives the storage-mode flag.
            BlockEntityStationObeliskRM blockEntity = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0)) as BlockEntityStationObeliskRM;
            if (blockEntity != null)
            {
                blockEntity.IsInLacrimaStorageMode = networkMessage.inputBoolInLacrimaStorageMode;
            }

            BlockEntityStationCelestialPrismRM blockEntity2 = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0)) as BlockEntityStationCelestialPrismRM;
            if (blockEntity2 != null)
            {
                blockEntity2.IsInLacrimaStorageMode = networkMessage.inputBoolInLacrimaStorageMode;
            }

            BlockEntityStationDevouringVoidRM blockEntity3 = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0)) as BlockEntityStationDevouringVoidRM;
            if (blockEntity3 != null)
            {
                blockEntity3.IsInLacrimaStorageMode = networkMessage.inputBoolInLacrimaStorageMode;
            }
        }

        public static void ClientPacketBlockEntityNexusIsInLacrimaStorageMode(PCBlockEntityNexusIsInLacrimaStorageMode networkMessage)
		{
			return;
		}

		public static void ServerPacketRiftbloomBlockChange(IPlayer fromPlayer, PCRiftbloomBlockChange networkMessage)
		{
			// Mod id and block name are joined with no separator added, so inputStringModID must
			// already carry whatever domain separator AssetLocation expects.
			Block block = fromPlayer.Entity.World.GetBlock(new AssetLocation(networkMessage.inputStringModID + networkMessage.inputStringBlockItem));
			// The sender must have build-or-break rights at the target position under land claims,
			// or nothing changes.
			if (!fromPlayer.Entity.World.Claims.TryAccess(fromPlayer, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), EnumBlockAccessFlags.BuildOrBreak))
			{
				return;
			}

            // ExchangeBlock swaps the block id in place instead of calling SetBlock. The position
            // is then marked dirty for both block and block entity so clients receive the change.
            fromPlayer.Entity.World.BlockAccessor.ExchangeBlock(block.Id, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
			fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
			fromPlayer.Entity.World.BlockAccessor.MarkBlockEntityDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
        }

		public static void ClientPacketRiftbloomBlockChange(PCRiftbloomBlockChange networkMessage)
		{
			return;
		}

		public static void ServerPacketRiftBlockChangeToUnstableBlock(IPlayer fromPlayer, PCRiftBlockChangeToUnstableBlock networkMessage)
		{
            // The current block is captured before any change so its light value can be removed
            // after the replacement.
            Block riftBlock = fromPlayer.Entity.World.GetBlock(new AssetLocation(networkMessage.inputStringModID + networkMessage.inputStringBlockItem));
			Block oldBlock = fromPlayer.Entity.World.BlockAccessor.GetBlock(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
			// A lookup that finds no block, or a claim refusal, aborts before the world is
			// touched.
			if(riftBlock == null || !fromPlayer.Entity.World.Claims.TryAccess(fromPlayer, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), EnumBlockAccessFlags.BuildOrBreak))
			{
				return;
			}

			fromPlayer.Entity.World.BlockAccessor.SetBlock(riftBlock.Id, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
			fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
			if(oldBlock != null)
			{
				// Clears the old block's light emission, which SetBlock alone does not undo here.
				fromPlayer.Entity.World.BlockAccessor.RemoveBlockLight(oldBlock.LightHsv, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
            }

            // The block entity is fetched after SetBlock, so this is the one belonging to the
            // newly placed block, if it has one.
            BlockEntityRiftbloomRM blockEntityRiftbloomRM = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0)) as BlockEntityRiftbloomRM;
           
			if(blockEntityRiftbloomRM != null)
			{
                TreeAttribute attributes = new TreeAttribute();
                // Round-trips the entity through a TreeAttribute to inject the old block's domain
                // and path. The current state is saved first, the two strings are added, and
                // everything is loaded back, so other stored fields survive. MarkDirty then syncs
                // the result.
                blockEntityRiftbloomRM.ToTreeAttributes(attributes);
                attributes.SetString("blockentity-riftbloom-oldblockdomain_rm", networkMessage.inputStringOldBlockDomain);
                attributes.SetString("blockentity-riftbloom-oldblockpath_rm", networkMessage.inputStringOldBlockPath);
                blockEntityRiftbloomRM.FromTreeAttributes(attributes, fromPlayer.Entity.World);
                blockEntityRiftbloomRM.MarkDirty();
            }

            BlockEntityElementalCrystalRM blockEntityElementalCrystalRM = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0)) as BlockEntityElementalCrystalRM;
            if (blockEntityElementalCrystalRM != null)
            {
                TreeAttribute attributes = new TreeAttribute();
                blockEntityElementalCrystalRM.ToTreeAttributes(attributes);
                // The elemental crystal reuses the same riftbloom attribute keys, so both entity
                // types store the old block under identical names.
                attributes.SetString("blockentity-riftbloom-oldblockdomain_rm", networkMessage.inputStringOldBlockDomain);
                attributes.SetString("blockentity-riftbloom-oldblockpath_rm", networkMessage.inputStringOldBlockPath);
                blockEntityElementalCrystalRM.FromTreeAttributes(attributes, fromPlayer.Entity.World);
                blockEntityElementalCrystalRM.MarkDirty();
            }
        }

		public static void ClientPacketRiftBlockChangeToUnstableBlock(PCRiftBlockChangeToUnstableBlock networkMessage)
		{
			return;
		}

		public static void ServerPacketRiftBlockChangeToFlower(IPlayer fromPlayer, PCRiftBlockChangeToFlower networkMessage)
		{
			Block riftBlock = fromPlayer.Entity.World.GetBlock(new AssetLocation(networkMessage.inputStringModID + networkMessage.inputStringBlockItem));
			if (!fromPlayer.Entity.World.Claims.TryAccess(fromPlayer, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0), EnumBlockAccessFlags.BuildOrBreak))
			{
				return;
			}
			// "replacewithair" is a sentinel block name. Instead of placing a looked-up block, the
			// position is set to block id 0, which is air in this game.
			if (networkMessage.inputStringBlockItem.Equals("replacewithair"))
			{
                Block oldBlock = fromPlayer.Entity.World.BlockAccessor.GetBlock(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
                fromPlayer.Entity.World.BlockAccessor.SetBlock(0, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
                fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
                // In both branches the block entity is removed and the old block's light is
                // cleared, so no stale entity or light stays behind after the swap.
                fromPlayer.Entity.World.BlockAccessor.RemoveBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
				if(oldBlock != null)
				{
                    fromPlayer.Entity.World.BlockAccessor.RemoveBlockLight(oldBlock.LightHsv, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
                }
				
            }
			else
			{
				Block oldBlock = fromPlayer.Entity.World.BlockAccessor.GetBlock(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
                // Places the looked-up block. Unlike the air branch, this depends on riftBlock
                // having been resolved from the mod id and block name.
                fromPlayer.Entity.World.BlockAccessor.SetBlock(riftBlock.Id, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
                fromPlayer.Entity.World.BlockAccessor.MarkBlockDirty(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
                fromPlayer.Entity.World.BlockAccessor.RemoveBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
                if (oldBlock != null)
                {
                    fromPlayer.Entity.World.BlockAccessor.RemoveBlockLight(oldBlock.LightHsv, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
                }
            }
		}

		public static void ClientPacketRiftBlockChangeToFlower(PCRiftBlockChangeToFlower networkMessage)
		{
			return;
		}

		public static void ServerPacketPlayerRenameFamiliar(IPlayer fromPlayer, PCPlayerRenameFamiliar networkMessage)
		{
			// Stores the familiar's name on the sender's watched attributes exactly as received.
			// Marking the path dirty syncs it to clients.
			fromPlayer.Entity.WatchedAttributes.SetString("player-watchedattribute-pet-storedname_rm", networkMessage.inputStringName);
			fromPlayer.Entity.WatchedAttributes.MarkPathDirty("player-watchedattribute-pet-storedname_rm");
        }

		public static void ClientPacketPlayerRenameFamiliar(PCPlayerRenameFamiliar networkMessage)
		{
			return;
		}

    }
}
