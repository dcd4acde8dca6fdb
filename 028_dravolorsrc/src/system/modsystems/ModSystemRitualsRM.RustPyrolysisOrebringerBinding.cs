/*
 * Runs the server-side completion of four sigil rituals. Each ritual follows the same path: it
 * counts matching dropped items near the sigil and checks the rune, torch and candle layout. If
 * both pass, it consumes the sigil and pattern blocks, consumes the reagents batch by batch,
 * grants experience, and plays effects. Pyrolysis also requires a firewood pile in front of the
 * sigil and drops charcoal. Binding instead sorts nearby drops into charged animus or training
 * weapon and checks mana, then either binds a companion or spawns a calling item.
 */
using dravolor.src.common;
using dravolor.src.common.entity.companion;
using dravolor.src.system.enums;
using dravolor.src.system.enums.companions;
using dravolor.src.system.rituals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.ServerMods;

namespace dravolor.src.system.modsystems

{
	public partial class ModSystemRitualsRM : ModSystem
	{
		// ****THIS IS SERVER SIDE ONLY****
		public void TriggerRitualOfTheRust1(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
		{
			// sumitemstack starts as the per-batch reagent count, so the error message below
			// reports that count minus what was found on the ground.
			bool shouldcastritual = false;
			int maxamount = 0;
			int craftcount = 0;
			int sumitemstack = reagentamountIn;
			string reagentIn1 = reagentIn;

			// Everything, including the messages, is skipped when the call is made on the client.
			if (worldIn.Api.Side == EnumAppSide.Server) //**don't delete**
			{
				//PRE-REQUISITE: CHECK REAGENT INPUT
				if (posIn != null)
				{
					BlockPos startPos = posIn.AddCopy(-3, 0, -3);
					BlockPos endPos = posIn.AddCopy(3, 0, 3);

					// Only dropped items whose code path equals the reagent path are counted,
					// within 3.5 blocks horizontally and vertically of the sigil block's centre,
					// so a reagent with the same path from another domain also counts.
					Entity[] entities = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, (e) => e is EntityItem && ((EntityItem)e).Itemstack.Collectible.Code.Path.Equals(reagentIn1));
					int sumitemstack1 = sumitemstack;
					int sumitemstack2 = 0;
					foreach (Entity entity in entities)
					{
						if (entity is EntityItem eI)
						{
							sumitemstack2 = sumitemstack2 + eI.Itemstack.StackSize;
						}

					}
					// The number of batches is the whole number of batches on the ground, capped
					// by batchamountIn. For example, 10 items at 3 per batch with a cap of 2 gives
					// min(3, 2) = 2. A per-batch amount of zero or less gives 0, which avoids
					// dividing by zero and always fails the ritual.
					int iMin = reagentamountIn > 0 ? Math.Min(sumitemstack2 / reagentamountIn, batchamountIn) : 0;
					// On failure the player is told the shortfall. For example, needing 4 with 1
					// dropped reports 3. The layout check below still runs either way.
					if (iMin > 0) shouldcastritual = true; else if (playerIn is EntityPlayer ePE) { SendMissingRitualReagentError(worldIn, ePE, reagentIn1, sumitemstack1 - sumitemstack2); }

					// The layout check comes first and runs even when reagents are short, but both
					// conditions must hold before anything is consumed.
					if ((RunPatternCheckForRitualOfTheRust1(worldIn, posIn)) && (shouldcastritual == true))
					{
						Block block = worldIn.BlockAccessor.GetBlock(posIn);
						// The sigil block at the centre is consumed before the pattern blocks. The
						// pattern offsets in the loops below are all relative to posIn.
						RunBlockConsumptionRitualSigil(playerIn, blockaccessorIn, block, posIn);

						foreach (Vec3i value in PatternForRitualOfTheRust1["runes"].Positions) // runes
						{
							BlockPos keyPos = posIn.AddCopy(value.X, value.Y, value.Z);
							Block blockchecked = worldIn.BlockAccessor.GetBlock(keyPos);
							AttemptBlockConsumption(playerIn, blockaccessorIn, blockchecked, keyPos);
						}

						foreach (Vec3i value in PatternForRitualOfTheRust1["torches"].Positions) // torches
						{
							BlockPos keyPos = posIn.AddCopy(value.X, value.Y, value.Z);
							Block blockchecked = worldIn.BlockAccessor.GetBlock(keyPos);
							AttemptBlockConsumption(playerIn, blockaccessorIn, blockchecked, keyPos);
						}

						foreach (Vec3i value in PatternForRitualOfTheRust1["magecandles"].Positions) // magecandles
						{
							BlockPos keyPos = posIn.AddCopy(value.X, value.Y, value.Z);
							Block blockchecked = worldIn.BlockAccessor.GetBlock(keyPos);
							AttemptBlockConsumption(playerIn, blockaccessorIn, blockchecked, keyPos);
						}

						// craftcount equals the batch count computed above, so no more than
						// batchamountIn batches' worth of reagent is ever taken.
						craftcount = iMin;

						{
							// Consumption walks the stacks in query order and takes greedily. For
							// example, needing 6 from stacks of 4 and 5 takes all 4, then 2, and
							// leaves 3 on the ground.
							int totalneeded = reagentamountIn * craftcount;
							foreach (Entity entity in entities)
							{
								if (entity is EntityItem eI)
								{
									int toConsume = Math.Min(eI.Itemstack.StackSize, totalneeded);
									ConsumeRitualEntityItem(eI, toConsume);
									totalneeded -= toConsume;
									// Stops once the total is met so that later stacks are left
									// untouched.
									if (totalneeded <= 0) break;
								}
							}
						}


						// Experience goes only to players, but the effects below still read
						// playerIn.World, so playerIn must not be null.
						if (playerIn is EntityPlayer ePC) ApplyPlayerMagicExpGain(ePC, exptierIn);

						RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
						RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());
						// The sound is played at the sigil corner with a 32-block range.
						worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.AmbientInEffect, 1f, 32f, 0.5f);

						{ 
							//Associate negative magical energy being drained from animus with rifts and rift weather
							if (worldIn.Side.IsServer()) RMHelpers.ServerSideTriggerRiftWeatherChange(api as ICoreServerAPI);
							// Whatever the weather call does, a rift is spawned at the sigil with
							// the arguments 3 and 150.
							SpawnRiftAtLocation(posIn, 3f, 150d);
						}
					}
				}
			}

		}
		// ****THIS IS SERVER SIDE ONLY****
		public void TriggerRitualOfPyrolysis1(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
		{
			// Adds a firewood precondition to the shared reagent and layout checks.
			bool shouldcastcheckfirewood = false;
			bool shouldcastritual = false;
			int maxamount = 0;
			int craftcount = 0;
			int sumitemstack = reagentamountIn;
			string reagentIn1 = reagentIn;

			if (worldIn.Api.Side == EnumAppSide.Server) //**don't delete**
			{
				//PRE-REQUISITE: CHECK REAGENT INPUT
				if (posIn != null)
				{
					// The sigil's facing is read from the last part of its block code. Any value
					// other than the four directions keeps the default position two blocks south.
					string eastNorthSouthWestString = worldIn.BlockAccessor.GetBlock(posIn).LastCodePart(0);
					BlockPos checkAdjacent = posIn.AddCopy(0, 0, 2); //default position is south
					if (eastNorthSouthWestString.Equals("north")) checkAdjacent = posIn.AddCopy(0, 0, -2);
					if (eastNorthSouthWestString.Equals("south")) checkAdjacent = posIn.AddCopy(0, 0, 2);
					if (eastNorthSouthWestString.Equals("east")) checkAdjacent = posIn.AddCopy(2, 0, 0);
					if (eastNorthSouthWestString.Equals("west")) checkAdjacent = posIn.AddCopy(-2, 0, 0);

					// The firewood pile must be a ground storage block whose block entity holds at
					// least one firewood item slot of 32 or more. Several smaller slots do not add
					// up.
					Block adjacentblock = worldIn.BlockAccessor.GetBlock(checkAdjacent);
					if (adjacentblock is BlockGroundStorage dpg)
					{
						if (blockaccessorIn.GetBlockEntity(checkAdjacent) is BlockEntityGroundStorage dpgb)
						{
							foreach (ItemSlot slot in dpgb.Inventory)
							{
								if (!slot.Empty)
								{
									if (slot.Itemstack.Class == EnumItemClass.Item && slot.Itemstack.Item is ItemFirewood && slot.StackSize >= 32)
									{
										shouldcastcheckfirewood = true;
									}
								}
							}
						}
					}

					{
						// The reagent scan is the same as in the rust ritual: an exact path match
						// within 3.5 blocks, summed across all stacks.
						Entity[] entities = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, (e) => e is EntityItem && ((EntityItem)e).Itemstack.Collectible.Code.Path.Equals(reagentIn1));
						int sumitemstack1 = sumitemstack;
						int sumitemstack2 = 0;
						foreach (Entity entity in entities)
						{
							if (entity is EntityItem eI)
							{
								sumitemstack2 = sumitemstack2 + eI.Itemstack.StackSize;
							}

						}
						int iMin = reagentamountIn > 0 ? Math.Min(sumitemstack2 / reagentamountIn, batchamountIn) : 0;
						if (iMin > 0) shouldcastritual = true; else if (playerIn is EntityPlayer ePE) { SendMissingRitualReagentError(worldIn, ePE, reagentIn1, sumitemstack1 - sumitemstack2); }

						// All three conditions must hold: a valid layout, enough reagent for at
						// least one batch, and the firewood pile.
						if ((RunPatternCheckForRitualOfPyrolysis1(worldIn, posIn)) && (shouldcastritual == true) && (shouldcastcheckfirewood == true))
						{
							Block block = worldIn.BlockAccessor.GetBlock(posIn);
							RunBlockConsumptionRitualSigil(playerIn, blockaccessorIn, block, posIn);

							foreach (Vec3i value in PatternForRitualOfPyrolysis1["runes"].Positions) // runes
							{
								BlockPos keyPos = posIn.AddCopy(value.X, value.Y, value.Z);
								Block blockchecked = worldIn.BlockAccessor.GetBlock(keyPos);
								AttemptBlockConsumption(playerIn, blockaccessorIn, blockchecked, keyPos);
							}

							foreach (Vec3i value in PatternForRitualOfPyrolysis1["torches"].Positions) // torches
							{
								BlockPos keyPos = posIn.AddCopy(value.X, value.Y, value.Z);
								Block blockchecked = worldIn.BlockAccessor.GetBlock(keyPos);
								AttemptBlockConsumption(playerIn, blockaccessorIn, blockchecked, keyPos);
							}

							foreach (Vec3i value in PatternForRitualOfPyrolysis1["magecandles"].Positions) // magecandles
							{
								BlockPos keyPos = posIn.AddCopy(value.X, value.Y, value.Z);
								Block blockchecked = worldIn.BlockAccessor.GetBlock(keyPos);
								AttemptBlockConsumption(playerIn, blockaccessorIn, blockchecked, keyPos);
							}

							{
								// The firewood pile is erased only after the sigil and pattern
								// blocks, and only on success.
								RunBlockConsumptionEraseBasedOnPos(playerIn, blockaccessorIn, adjacentblock, checkAdjacent); //erase the adjacent firewood pile
							}

							// As in the rust ritual, the batch count caps how much reagent is
							// taken.
							craftcount = iMin;

							{
								int totalneeded = reagentamountIn * craftcount;
								foreach (Entity entity in entities)
								{
									if (entity is EntityItem eI)
									{
										int toConsume = Math.Min(eI.Itemstack.StackSize, totalneeded);
										ConsumeRitualEntityItem(eI, toConsume);
										totalneeded -= toConsume;
										if (totalneeded <= 0) break;
									}
								}
							}


							if (playerIn is EntityPlayer ePC) ApplyPlayerMagicExpGain(ePC, exptierIn);

							// The effects and sound match the rust ritual, played at the sigil.
							RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
							RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());
							worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.AmbientInEffect, 1f, 32f, 0.5f);

							{ //outputitemstack
								AssetLocation checkPyreBarkCoalProduct = new AssetLocation("game:" + "charcoal");
								Item checkPyreBarkCoalCollectibleObject = worldIn.GetItem(checkPyreBarkCoalProduct);
								// The charcoal count comes from config and does not depend on the
								// number of batches, so two batches yield the same output as one.
								ItemStack outputItemStack = new ItemStack(checkPyreBarkCoalCollectibleObject, DravoLor.config.WORLDMAGIC_RITUALOFPYROLYSIS1_CONVERSION_AMOUNT);
								// The charcoal is dropped at the block's centre, 0.75 above its
								// base, with zero velocity.
								worldIn.SpawnItemEntity(outputItemStack, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d(0, 0, 0));
								// A neighbour update is triggered at the sigil position after the
								// blocks there have been consumed.
								blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
							}
						}
					}
				}
			}

		}

		// ****THIS IS SERVER SIDE ONLY****
		public void TriggerRitualOfOrebringer1(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
		{
			bool shouldcastritual = false;
			int maxamount = 0;
			int craftcount = 0;
			int sumitemstack = reagentamountIn;
			string reagentIn1 = reagentIn;

			if (worldIn.Api.Side == EnumAppSide.Server)
			{
				//PRE-REQUISITE: CHECK REAGENT INPUT
				if (posIn != null)
				{
					BlockPos startPos = posIn.AddCopy(-4, 0, -4);
					// The walk area spans 9 by 9 blocks around the sigil and runs downward from
					// the sigil level by the configured depth.
					BlockPos endPos = posIn.AddCopy(4, -DravoLor.config.WORLDMAGIC_RITUALOFOREBRINGER1_AREA_DEPTH, 4);

					// The reagent scan still uses the same 3.5-block radius as the other rituals,
					// not the 9 by 9 area.
					Entity[] entities = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, (e) => e is EntityItem && ((EntityItem)e).Itemstack.Collectible.Code.Path.Equals(reagentIn1));
					int sumitemstack1 = sumitemstack;
					int sumitemstack2 = 0;
					foreach (Entity entity in entities)
					{
						if (entity is EntityItem eI)
						{
							sumitemstack2 = sumitemstack2 + eI.Itemstack.StackSize;
						}

					}
					int iMin = reagentamountIn > 0 ? Math.Min(sumitemstack2 / reagentamountIn, batchamountIn) : 0;
					// As in the other rituals, a shortfall message is sent only to players, and
					// the layout check still runs.
					if (iMin > 0) shouldcastritual = true; else if (playerIn is EntityPlayer ePE) { SendMissingRitualReagentError(worldIn, ePE, reagentIn1, sumitemstack1 - sumitemstack2); }

					if ((RunPatternCheckForRitualOfOrebringer1(worldIn, posIn)) && (shouldcastritual == true))
					{
						Block block = worldIn.BlockAccessor.GetBlock(posIn);
						RunBlockConsumptionRitualSigil(playerIn, blockaccessorIn, block, posIn);

						foreach (Vec3i value in PatternForRitualOfOrebringer1["runes"].Positions) // runes
						{
							BlockPos keyPos = posIn.AddCopy(value.X, value.Y, value.Z);
							Block blockchecked = worldIn.BlockAccessor.GetBlock(keyPos);
							AttemptBlockConsumption(playerIn, blockaccessorIn, blockchecked, keyPos);
						}

						foreach (Vec3i value in PatternForRitualOfOrebringer1["torches"].Positions) // torches
						{
							BlockPos keyPos = posIn.AddCopy(value.X, value.Y, value.Z);
							Block blockchecked = worldIn.BlockAccessor.GetBlock(keyPos);
							AttemptBlockConsumption(playerIn, blockaccessorIn, blockchecked, keyPos);
						}


						foreach (Vec3i value in PatternForRitualOfOrebringer1["magecandles"].Positions) // magecandles
						{
							BlockPos keyPos = posIn.AddCopy(value.X, value.Y, value.Z);
							Block blockchecked = worldIn.BlockAccessor.GetBlock(keyPos);
							AttemptBlockConsumption(playerIn, blockaccessorIn, blockchecked, keyPos);
						}

						int maxamount1 = 0;
						// Begin is called on the caching accessor before the walk, on every
						// successful cast.
						blockaccessorIn.Begin();
						// For each walked block that matches the recipe input's required block id,
						// maxamount1 grows once per position listed in that part. With two listed
						// positions, each matching block adds 2.
						blockaccessorIn.WalkBlocks(startPos, endPos, (block, pos1, pos2, pos3) =>
						{
							foreach (KeyValuePair<string, RitualPatternPartRM> entry in PatternForRitualOfOrebringer1)
							{
								if (entry.Key.Equals("recipeinput"))
								{
									foreach (Vec3i value in entry.Value.Positions)
									{
										if (block.Id == entry.Value.RequiredBlock.BlockId)
										{
											maxamount1 = maxamount1 + 1;
										}

									}

								}

							}
						}, false);
						// Reagent consumption follows the same greedy, batch-capped path as the
						// other rituals.
						craftcount = iMin;
						{
							int totalneeded = reagentamountIn * craftcount;
							foreach (Entity entity in entities)
							{
								if (entity is EntityItem eI)
								{
									int toConsume = Math.Min(eI.Itemstack.StackSize, totalneeded);
									ConsumeRitualEntityItem(eI, toConsume);
									totalneeded -= toConsume;
									if (totalneeded <= 0) break;
								}
							}
						}

						// Experience and effects follow, with no item output in this ritual.
						if (playerIn is EntityPlayer ePC) ApplyPlayerMagicExpGain(ePC, exptierIn);

						RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
						RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());
						worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.AmbientInEffect, 1f, 32f, 0.5f);
					}
				}
			}

		}

		// ****THIS IS SERVER SIDE ONLY****
		public void TriggerRitualOfBinding(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn)
		{
			// 1. Basic validation

			if (worldIn.Api.Side != EnumAppSide.Server || posIn == null)
			{
				// Client calls and a null position end the method silently, without a message.
				return;
			}

			if (playerIn is not EntityPlayer entityPlayer)
			{
				// Non-player callers are ignored, since the binding state and mana live on the
				// player's watched attributes.
				return;
			}

			IPlayer playerB = entityPlayer.Player;
			if (playerB is not IServerPlayer serverPlayer)
			{
				// A server player is required because the missing-reagent error is sent through
				// SendIngameError.
				return;
			}

			// 2. Ritual pattern check

			if (!RunPatternCheckForRitualOfBinding(worldIn, posIn))
			{
				// No message is sent when the layout is wrong.
				return;
			}

			// 3. Find nearby input items (animus + companion training weapons)

			Entity[] nearbyEntities = worldIn.GetEntitiesAround(
				posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(),
				3.5f,
				3.5f,
				e => e is EntityItem
			);

			// The lists count item entities, not stack sizes, so one dropped stack of several
			// animus counts as a single input.
			List<EntityItem> chargedAnimusStacks = new List<EntityItem>();
			List<EntityItem> trainingStacks = new List<EntityItem>();


			for (int i = 0; i < nearbyEntities.Length; i++)
			{
				if (nearbyEntities[i] is not EntityItem eI)
				{
					continue;
				}

				string itemPath = eI.Itemstack.Collectible.Code.Path;

				// Charged Animus (broad check)
				if (itemPath.Equals("animussoul-charged"))
				{
					// A charged animus match is exact. The continue keeps it out of the
					// training-weapon list.
					chargedAnimusStacks.Add(eI);
					continue;
				}

				// Companion Training Weapon (custom weapon-based)
				if (itemPath.StartsWith("companiontrainingweapon-"))
				{
					// Any item whose path starts with the weapon prefix is collected here and
					// checked in detail later.
					trainingStacks.Add(eI);
				}
			}

			// 4. Fail / conflict cases (stack logic)

			// Too many charged animus stacks
			if (chargedAnimusStacks.Count > 1)
			{
				RMUtilities.ServerToPlayerSendMessage(entityPlayer, "msg-world-toomanychargedanimus");
				return;
			}

			// Too many companion training stacks
			if (trainingStacks.Count > 1)
			{
				RMUtilities.ServerToPlayerSendMessage(entityPlayer, "msg-world-toomanycompaniontrainingitems");
				return;
			}

			// Conflict: both types of items present
			if (chargedAnimusStacks.Count > 0 && trainingStacks.Count > 0)
			{
				RMUtilities.ServerToPlayerSendMessage(entityPlayer, "msg-world-conflictingbindingritual");
				return;
			}

			// Missing both (reagent error)
			if (chargedAnimusStacks.Count == 0 && trainingStacks.Count == 0)
			{
				serverPlayer.SendIngameError(
					"missingritualreagent",
					"<strong>Missing reagent: Refer to the 'Manual of Magical Arts'.</strong>"
				);
				return;
			}


			// Existing companion check (only for animus path)

			// Charged Animus path
			if (chargedAnimusStacks.Count == 1)
			{
				// The player counts as already bound only when a saved companion UID exists and
				// its soul stability is at least 1. A stability of 0 with a UID allows binding
				// again.
				string savedUID = entityPlayer.WatchedAttributes
					.GetString("savedcompanionuid_rm", string.Empty);

				int soulStability = entityPlayer.WatchedAttributes
					.GetInt("savedcompanionsoulstabilitycurrent_rm", 0);

				if (!string.IsNullOrWhiteSpace(savedUID) && soulStability >= 1)
				{
					RMUtilities.ServerToPlayerSendMessage(entityPlayer, "msg-world-animusalreadybound");
					return;
				}


				// Mana cost prechecks
				// Base cost before modifier
				int mcost = DravoLor.configSpell.TRANSMUTATION1_BASE_MANACOST;

				// Examine active hand item
				if (entityPlayer.ActiveHandItemSlot?.Itemstack?.Collectible?.Code?.Path?.Contains("-tier2") == true)
				{
					mcost = DravoLor.configSpell.TRANSMUTATION2_BASE_MANACOST;
				}
				else
				{
					if (entityPlayer.ActiveHandItemSlot?.Itemstack?.Collectible?.Code?.Path?.Contains("-tier3") == true)
					{
						mcost = DravoLor.configSpell.TRANSMUTATION3_BASE_MANACOST;
					}
				}


				// The required mana is 300 minus the base cost. For example, a base cost of 100
				// means 200 current mana must be held.
				int mcost1 = 300 - mcost;
				int currentmanaamount = entityPlayer.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0);


				// Mana is checked before anything is consumed, so a refusal here leaves the animus
				// on the ground.
				if (currentmanaamount < mcost1)
				{
					RMUtilities.ServerToPlayerSendMessage(entityPlayer, "msg-world-insufficientmanaforritualofbinding");
					return;
				}

				// The achievement is sent before TryBindAnimus, so it is granted even when the
				// binding is then refused.
				RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(worldIn, playerIn as EntityPlayer, EAchievementTriggers.achievementanimuscompanion.ToString(), true);

				// Actual binding logic
				if (!dravolor.src.common.entity.companion.CompanionManagerRM.TryBindAnimus(serverPlayer))
				{
					// Bail out if the companion system refuses binding
					return;
				}

				// Consume the empowered animus
				ConsumeRitualEntityItem(chargedAnimusStacks[0], 1);

				// Apply mana cost, experience, particles, sound
				CompleteRitualOfBinding(mcost1, exptierIn, entityPlayer, worldIn, posIn, blockaccessorIn);
			}

			// Companion Training Weapon path
			else if (trainingStacks.Count == 1)
			{
				EntityItem trainingWeaponEntity = trainingStacks[0];
				ItemStack trainingWeaponStack = trainingWeaponEntity.Itemstack;


				// Check training progress via attributes set by the Training Whetstone

				int trainingExp = trainingWeaponStack.Attributes.GetAsInt("companiontrainingexperience", 0);
				// A weapon with no training attributes reads 0 of 100 and is rejected as
				// incomplete.
				int trainingExpMax = trainingWeaponStack.Attributes.GetAsInt("companiontrainingexperiencemaximum", 100);

				if (trainingExp < trainingExpMax)
				{
					RMUtilities.ServerToPlayerSendMessage(entityPlayer, "msg-world-companiontrainingincomplete");
					return;
				}

				// Map weapon code -> companion calling
				string codePath = trainingWeaponStack.Collectible.Code.Path; // e.g. "companiontrainingweapon-blink"
				// The text after the prefix is the calling name. For example,
				// "companiontrainingweapon-blink" gives "blink".
				string companionTypeToken = codePath.Substring("companiontrainingweapon-".Length);

				// The name is parsed case-insensitively into the calling enum. Servitor is
				// rejected even though it parses.
				if (!Enum.TryParse(companionTypeToken, true, out ECompanionCallingRM callingType) || callingType == ECompanionCallingRM.Servitor)
				{
					// Unknown or invalid calling type suffix; treat as error
					RMUtilities.ServerToPlayerSendMessage(entityPlayer, "msg-world-invalidcompaniontrainingitem");
					return;
				}

				// Resolve the corresponding Calling item in the world/asset system
				string callingItemCode = $"dravolor:companioncalling-{callingType.ToString().ToLowerInvariant()}";
				Item callingItem = worldIn.GetItem(new AssetLocation(callingItemCode));

				if (callingItem == null)
				{
					// A missing calling item is only logged. The player gets no message and the
					// weapon is not consumed.
					RMReferences.Logger($"Could not find Calling item for Ritual of Binding: {callingItemCode}");
					return;
				}

				// Mana cost prechecks
				// Base cost before modifier
				int mcostMax = 300 - DravoLor.configSpell.TRANSMUTATION1_BASE_MANACOST;
				int currentmanaamount = entityPlayer.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0);


				if (currentmanaamount < mcostMax)
				{
					RMUtilities.ServerToPlayerSendMessage(entityPlayer, "msg-world-insufficientmanaforritualofbinding");
					return;
				}

				// Consume the training weapon
				ConsumeRitualEntityItem(trainingWeaponEntity, 1);

				// Spawn the corresponding Calling item at the ritual center
				ItemStack callingStack = new ItemStack(callingItem, 1);
				// The calling item appears at the sigil's block centre.
				worldIn.SpawnItemEntity(
					callingStack,
					posIn.ToVec3d().AddCopy(0.5, 0.5, 0.5)
				);

				// Apply mana cost, experience, particles, sound
				CompleteRitualOfBinding(mcostMax, exptierIn, entityPlayer, worldIn, posIn, blockaccessorIn);
			}
		}
	}
}
