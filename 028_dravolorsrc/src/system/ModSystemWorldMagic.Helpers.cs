/*
 * Carries out the world side of spells: consuming or transmuting blocks a spell draws on, changing
 * player resources, and spawning rifts, explosions, lightning and weather. AttemptBlockConsumption
 * picks a handler by block class, and each handler replaces the block through the caching
 * accessor, clears light, notifies neighbours and marks the change, mostly followed by a rune
 * particle effect from RunSpellEffectBlockPos. Random consumption uses percentage chances from
 * DravoLor.config. The mana, experience and stability helpers edit WatchedAttributes keys only
 * when those keys already exist. Explosions, the claim check and the weather helpers rely on the
 * server API and on the shared RiftSys, wsysServer, sapi and blast radius members.
 */
using dravolor.src.common.block;
using dravolor.src.common.block.lightsource;
using dravolor.src.common.block.sigil;
using dravolor.src.common.blockentity;
using dravolor.src.common.entitybehavior;
using dravolor.src.system.enums;
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;

namespace dravolor.src.system
{
	public partial class ModSystemWorldMagic : ModSystem
	{
		/// <summary>
		/// Puts blockIn at posIn and refreshes that spot; the light removed is taken from blockIn,
		/// the block being placed, not from the block it replaces.
		/// </summary>
		private void RunBlockCenterUpdateToNewBlock(
			ICachingBlockAccessor blockaccessorIn,
			Block blockIn,
			BlockPos posIn)
		{
			blockaccessorIn.SetBlock(blockIn.Id, posIn);
			blockaccessorIn.MarkBlockDirty(posIn);
			blockaccessorIn.RemoveBlockLight(blockIn.LightHsv, posIn);
			blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
			blockaccessorIn.MarkBlockModified(posIn);
		}

		/// <summary>
		/// Turns the block into air (id 0), clears the light it gave using its own LightHsv, then
		/// plays the rune effect; Add(0, 0, 0) leaves the position unchanged.
		/// </summary>
		private void RunBlockConsumptionLitTorch(
			Entity playerIn,
			ICachingBlockAccessor blockaccessorIn,
			Block blockIn,
			BlockPos posIn)
		{
			blockaccessorIn.SetBlock(0, posIn);
			blockaccessorIn.MarkBlockDirty(posIn);
			blockaccessorIn.RemoveBlockLight(blockIn.LightHsv, posIn);
			blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
			blockaccessorIn.MarkBlockModified(posIn);
			RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 1f, EParticleSpellEffects.worldmagicblockeffectmagicrune.ToString());
		}

		private void RunBlockConsumptionRitualSigil(
			Entity playerIn,
			ICachingBlockAccessor blockaccessorIn,
			Block blockIn,
			BlockPos posIn)
		{
			blockaccessorIn.SetBlock(0, posIn);
			blockaccessorIn.MarkBlockDirty(posIn);
			blockaccessorIn.RemoveBlockLight(blockIn.LightHsv, posIn);
			blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
			blockaccessorIn.MarkBlockModified(posIn);
			RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 1f, EParticleSpellEffects.worldmagicblockeffectmagicrune.ToString());
		}

		/// <summary>
		/// Like the other erase handlers, but it also removes the block entity at the position so
		/// no entity data stays behind the air block; neighbours are notified twice before the
		/// block is marked modified.
		/// </summary>
		private void RunBlockConsumptionEraseBasedOnPos(
			Entity playerIn,
			ICachingBlockAccessor blockaccessorIn,
			Block blockIn,
			BlockPos posIn)
		{
			blockaccessorIn.SetBlock(0, posIn);
			blockaccessorIn.MarkBlockDirty(posIn);
			blockaccessorIn.RemoveBlockLight(blockIn.LightHsv, posIn);
			blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
			blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
			blockaccessorIn.MarkBlockModified(posIn);
			blockaccessorIn.RemoveBlockEntity(posIn);
			blockaccessorIn.MarkBlockEntityDirty(posIn);
			RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 1f, EParticleSpellEffects.worldmagicblockeffectmagicrune.ToString());
		}

		/// <summary>
		/// Rand.Next(1, 101) yields 1 to 100, so the config value works as a percent: with a chance
		/// of 30, rolls 1 to 30 remove a temporal rune.
		/// </summary>
		private void RunBlockConsumptionMagicRune(
			Entity playerIn,
			ICachingBlockAccessor blockaccessorIn,
			Block blockIn,
			BlockPos posIn)
		{
			var randomConsumptionNumber = playerIn.World.Rand.Next(1, 101);
			if (blockIn.Code.Path.Contains("-temporal") &&
				randomConsumptionNumber <= DravoLor.config.BLOCK_TEMPORALMAGICRUNE_CONSUMPTIONCHANCE)
			{
				blockaccessorIn.SetBlock(0, posIn);
				blockaccessorIn.MarkBlockDirty(posIn);
				blockaccessorIn.RemoveBlockLight(blockIn.LightHsv, posIn);
				blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
				blockaccessorIn.MarkBlockModified(posIn);
			}
			
			// Runes with "-normal" in their path are always removed, with no roll.
			if (blockIn.Code.Path.Contains("-normal"))
			{
				blockaccessorIn.SetBlock(0, posIn);
				blockaccessorIn.MarkBlockDirty(posIn);
				blockaccessorIn.RemoveBlockLight(blockIn.LightHsv, posIn);
				blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
				blockaccessorIn.MarkBlockModified(posIn);
			}

			// The effect plays even when the rune stayed in place.
			RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 1f, EParticleSpellEffects.worldmagicblockeffectmagicrune.ToString());
		}

		/// <summary>
		/// On a successful roll the lantern becomes its "inert" type variant rather than air, and
		/// no particle effect is played.
		/// </summary>
		private void RunBlockConsumptionManaLantern(
			Entity playerIn,
			ICachingBlockAccessor blockaccessorIn,
			Block blockIn,
			BlockPos posIn)
		{
			var randomConsumptionNumber = playerIn.World.Rand.Next(1, 101);
			if (randomConsumptionNumber <= DravoLor.config.BLOCK_MANALANTERN_CONSUMPTIONCHANCE)
			{
				var blockTransmuteConsumption = playerIn.World
					.GetBlock(blockIn.CodeWithVariant("type", "inert"));

				blockaccessorIn.SetBlock(blockTransmuteConsumption.Id, posIn);
				blockaccessorIn.MarkBlockDirty(posIn);
				// Light is cleared with the lit lantern's LightHsv, since the inert block
				// replacing it is not the one whose light must go.
				blockaccessorIn.RemoveBlockLight(blockIn.LightHsv, posIn);
				blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
				blockaccessorIn.MarkBlockModified(posIn);
			}
		}

		/// <summary>
		/// The block checks are separate ifs, not else-ifs, so a block matching more than one class
		/// would be handled by each matching branch in turn; each handler gets its own copy of
		/// posIn.
		/// </summary>
		private void AttemptBlockConsumption(
			Entity playerIn,
			ICachingBlockAccessor blockaccessorIn,
			Block blockIn,
			BlockPos posIn)
		{
			if (blockIn is BlockTorch)
			{
				// Only basic lit torches are consumed, always and without a roll; other torches
				// are left alone.
				if (blockIn.Code.Path.Contains("torch-basic-lit-"))
				{
					blockaccessorIn.SetBlock(0, posIn);
					blockaccessorIn.MarkBlockDirty(posIn);
					blockaccessorIn.RemoveBlockLight(blockIn.LightHsv, posIn);
					blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
					blockaccessorIn.MarkBlockModified(posIn);
					RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 1f, EParticleSpellEffects.worldmagicblockeffectmagicrune.ToString());
				}
			}
			
			if (blockIn is BlockManatorchRM)
			{
				// Mana torches whose path contains "manatorch-rustic-lit-" are skipped entirely.
				if (!blockIn.Code.Path.Contains("manatorch-rustic-lit-"))
				{
					// Two rolls in sequence: the first removes the torch, and only if it fails
					// does a second roll turn it inert. With chances 10 and 50: 10% removed, 90% ×
					// 50% = 45% inert, 45% unchanged.
					var randomConsumptionNumber = playerIn.World.Rand.Next(1, 101);
					if (randomConsumptionNumber <= DravoLor.config.BLOCK_LIGHTNEUTRALDARK_MANATORCH_CONSUMPTIONCHANCE)
					{
						RunBlockConsumptionLitTorch(playerIn, blockaccessorIn, blockIn, new BlockPos(posIn.X, posIn.Y, posIn.Z));
					}
					else
					{
						var randomConsumptionNumberNext = playerIn.World.Rand.Next(1, 101);
						if (randomConsumptionNumberNext <= DravoLor.config.BLOCK_LIGHTNEUTRALDARK_MANATORCH_INERTCHANCE)
						{
							var blockTransmuteConsumption = playerIn.World
								.GetBlock(blockIn.CodeWithVariant("state", "inert"));

							blockaccessorIn.SetBlock(blockTransmuteConsumption.Id, posIn);
							blockaccessorIn.MarkBlockDirty(posIn);
							blockaccessorIn.RemoveBlockLight(blockIn.LightHsv, posIn);
							blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
							blockaccessorIn.MarkBlockModified(posIn);
							RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 1f, EParticleSpellEffects.worldmagicblockeffectmagicrune.ToString());
						}
					}
				}
			}
			
			if (blockIn is BlockManaLanternRM)
			{
				RunBlockConsumptionManaLantern(playerIn, blockaccessorIn, blockIn, new BlockPos(posIn.X, posIn.Y, posIn.Z));
			}
			
			if (blockIn is BlockMagicRuneRM)
			{
				RunBlockConsumptionMagicRune(playerIn, blockaccessorIn, blockIn, new BlockPos(posIn.X, posIn.Y, posIn.Z));
			}

			if (blockIn is BlockMageCandleRM)
			{
				RunBlockConsumptionEraseBasedOnPos(playerIn, blockaccessorIn, blockIn, new BlockPos(posIn.X, posIn.Y, posIn.Z));
			}

			// Eldrathium sigils are excluded even though they are ritual sigils.
			if (blockIn is BlockRitualSigilRM &&
				!(blockIn is BlockRitualSigilEldrathiumRM))
			{
				RunBlockConsumptionRitualSigil(playerIn, blockaccessorIn, blockIn, new BlockPos(posIn.X, posIn.Y, posIn.Z));
			}
		}

		/// <summary>
		/// Adds expIn to the experience-toward-next-mana-level value, stored as a float; nothing
		/// happens if the player lacks that attribute.
		/// </summary>
		private void ApplyPlayerMagicExpGain(
			EntityPlayer playerIn,
			int expIn)
		{
			if (playerIn.WatchedAttributes.HasAttribute("entitybehavior-resource-currentexptonextmaxmanalevel_rm"))
			{
				playerIn.WatchedAttributes.SetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", 
					playerIn.WatchedAttributes.GetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", 0) + 
					expIn);
			}
		}

		/// <summary>
		/// Acts only when the world config has temporalStability present and enabled and the player
		/// carries the attribute; the amount is subtracted as given, e.g. 0.8 minus 0.25 gives
		/// 0.55, with no bound applied here.
		/// </summary>
		private void ApplyPlayerLossStability(
			EntityPlayer playerIn,
			double lossamountIn)
		{
			if (playerIn.Api.World.Config.HasAttribute("temporalStability") &&
				playerIn.Api.World.Config.GetBool("temporalStability", false))
			{
				if (playerIn.WatchedAttributes.HasAttribute("temporalStability"))
				{
					playerIn.WatchedAttributes.SetDouble("temporalStability", 
						playerIn.WatchedAttributes.GetDouble("temporalStability", 0) - 
						lossamountIn);
					// Marks the path dirty so the changed stability is synced to clients.
					playerIn.WatchedAttributes.MarkPathDirty("temporalStability");
				}
			}
		}
		
		private void ApplyPlayerLossHunger(
			EntityPlayer playerIn,
			int timeamountIn)
		{
			// The time amount is handed unchanged to the rust sickness debuff packet helper.
			RMHelpers.SendPacketApplyDebuffRustSickness(timeamountIn, playerIn);
		}
		
		/// <summary>
		/// lossamountIn is a fraction of current mana, not a fixed amount: 200 mana with 0.25 loses
		/// 50, leaving 150; the int cast truncates, so 7 mana with 0.5 loses 3, leaving 4.
		/// </summary>
		private void ApplyPlayerLossMana(
			EntityPlayer playerIn,
			float lossamountIn)
		{
			if (playerIn.WatchedAttributes.HasAttribute("entitybehavior-resource-currentmana_rm"))
			{
				playerIn.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", 
					playerIn.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) - 
					(int)(playerIn.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) * lossamountIn));
				playerIn.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");
			}
		}

		/// <summary>
		/// Returns whatever block sits pointonhitboxY blocks above posIn, air or not; nothing here
		/// checks the block type.
		/// </summary>
		public Block SearchAirBlocksAbove(IWorldAccessor worldIn, BlockPos posIn, int pointonhitboxY)
		{
			Block block = worldIn.BlockAccessor.GetBlock(new BlockPos(posIn.X, posIn.Y + pointonhitboxY, posIn.Z));
			return block;
		}

		public void SpawnRiftAtLocation(
			BlockPos posIn,
			float sizeIn,
			double dieIn)
		{
			// Centres the rift over the block horizontally and raises it 1.5 blocks above its
			// base.
			var riftpos = posIn.ToVec3d().Add(0.5f, 1.5f, 0.5f);
			var sizerift = sizeIn;
			// Lifetime in game hours: the current total hours plus a random 0 to 10 plus dieIn, so
			// dieIn 5 gives 5 to 15 hours.
			Rift rift = new Rift
			{
				RiftId = RiftSys.NextRiftId,
				Position = riftpos,
				Size = sizerift,
				SpawnedTotalHours = api.World.Calendar.TotalHours,
				DieAtTotalHours = api.World.Calendar.TotalHours + api.World.Rand.NextDouble() * 10f + dieIn
			};
			// Registering by id and then broadcasting lets the rift system track it and tells
			// clients about it.
			RiftSys.riftsById[rift.RiftId] = rift;
			RiftSys.BroadCastRifts();
		}

		/// <summary>
		/// Runs only on the server; the entity blast and the block blast are each gated by their
		/// own argument and config flag, and the block blast also requires that no land claim lies
		/// nearby.
		/// </summary>
		public void TriggerExplosion(
			IWorldAccessor worldIn,
			BlockPos posIn,
			bool effecthealthIn,
			bool effectblocksIn)
		{
			// first check if it's server
			if (worldIn.Api.Side == EnumAppSide.Server)
			{
				if (effecthealthIn == true)
				{
					if (DravoLor.config.CAN_SPELL_FAILURE_EXPLOSION_AFFECT_ENTITIES == true)
					{
						(worldIn as IServerWorldAccessor).CreateExplosion(
							posIn,
							EnumBlastType.EntityBlast,
							BlastRadiusDamageEntity,
							BlastRadiusDamageEntity + 1f);
					}
				}

				if (effectblocksIn == true)
				{
					if (!nearToClaimedLand(worldIn, posIn))
					{
						if (DravoLor.config.CAN_SPELL_FAILURE_EXPLOSION_AFFECT_BLOCKS == true)
						{
							(worldIn as IServerWorldAccessor).CreateExplosion(
								posIn,
								EnumBlastType.OreBlast,
								BlastRadiusDamageBlock,
								BlastRadiusDamageBlock + 1f);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a cube reaching ceil(BlastRadiusDamageBlock) blocks from posIn on every axis,
		/// e.g. radius 2.5 gives a cube from pos minus 3 to pos plus 3, and returns true on the
		/// first claim that intersects it; needs a server API because of the cast.
		/// </summary>
		public bool nearToClaimedLand(IWorldAccessor worldIn, BlockPos posIn)
		{
			int range = (int)Math.Ceiling(BlastRadiusDamageBlock);

			Cuboidi searchArea = new Cuboidi(posIn.AddCopy(-range, -range, -range), posIn.AddCopy(range, range, range));
			List<LandClaim> claims = (worldIn.Api as ICoreServerAPI).WorldManager.LandClaims;
			for (int j = 0; j < claims.Count; j++)
			{
				if (claims[j].Intersects(searchArea))
				{
					return true;
				}
			}


			return false;
		}

		public void RunSpellTransmuteAbilitySetBlockAndSendPacket(
			IWorldAccessor worldIn,
			BlockPos blockposIn,
			Block blockIn)
		{
			// The effect is started before the block changes, then the new block is set and marked
			// dirty and modified, with its block entity marked dirty too.
			RunSpellEffectBlockPos(worldIn, blockposIn, 3f, EParticleSpellEffects.transmutation.ToString());
			worldIn.BlockAccessor.SetBlock(blockIn.Id, blockposIn);
			worldIn.BlockAccessor.MarkBlockDirty(blockposIn);
			worldIn.BlockAccessor.MarkBlockEntityDirty(blockposIn);
			worldIn.BlockAccessor.MarkBlockModified(blockposIn);
		}

		public void RunSpellTransmuteAbilitySetBlockToItemStackAndSendPacket(
			IWorldAccessor worldIn,
			BlockPos blockposIn,
			ItemStack stackIn)
		{
			RunSpellEffectBlockPos(worldIn, blockposIn, 3f, EParticleSpellEffects.transmutation.ToString());
			// The item appears at the block's integer corner coordinates; neighbours are notified
			// before the block itself is cleared to air.
			worldIn.SpawnItemEntity(stackIn, blockposIn.ToVec3d());
			worldIn.BlockAccessor.TriggerNeighbourBlockUpdate(blockposIn);
			worldIn.BlockAccessor.SetBlock(0, blockposIn);
			worldIn.BlockAccessor.MarkBlockDirty(blockposIn);
			worldIn.BlockAccessor.MarkBlockModified(blockposIn);
		}

        private void SummonLightningStrike(
			Vec3d posIn)
        {
			// Delegates to the server weather system held in wsysServer.
			wsysServer.SpawnLightningFlash(posIn);
        }

        /// <summary>
        /// Forces full precipitation and broadcasts it to clients, then starts the named event in
        /// the weather simulation of the region containing posIn. Region indices come from integer
        /// division, e.g. X 1000 with region size 512 gives region 1.
        /// </summary>
        private void ApplyWeatherStorm(
			BlockPos posIn,
			string weathereventIn)
        {
			var wsysServerapply = sapi.ModLoader.GetModSystem<WeatherSystemServer>(true);
			wsysServerapply.OverridePrecipitation = 1f;
			wsysServerapply.serverChannel.BroadcastPacket(new WeatherConfigPacket
			{
			    OverridePrecipitation = wsysServerapply.OverridePrecipitation,
			    RainCloudDaysOffset = wsysServerapply.RainCloudDaysOffset
			});

			int regionX = posIn.X / sapi.World.BlockAccessor.RegionSize;
			int regionZ = posIn.Z / sapi.World.BlockAccessor.RegionSize;

			long rCenterIndex2D = wsysServerapply.MapRegionIndex2D(regionX, regionZ);
			// If no simulation exists for that region, only the precipitation override is applied.
			if (wsysServerapply.weatherSimByMapRegion.TryGetValue(rCenterIndex2D, out var weatherSimulation))
			{
				if (weatherSimulation != null)
				{
					weatherSimulation.SetWeatherEvent(weathereventIn, true);
					weatherSimulation.CurWeatherEvent.AllowStop = true;
					weatherSimulation.CurWeatherEvent.OnBeginUse();

					// One 25 ms tick applies the new event before the update packet goes out.
					weatherSimulation.TickEvery25ms(0.025f);
					weatherSimulation.sendWeatherUpdatePacket();
				}
			}
		}

		/// <summary>
		/// Undoes ApplyWeatherStorm: clears the precipitation override to null, broadcasts it, and
		/// sets the region's event to "noevent" with the same tick-then-send order.
		/// </summary>
		private void ApplyWeatherReset(
			BlockPos posIn)
		{
			var wsysServerapply = sapi.ModLoader.GetModSystem<WeatherSystemServer>(true);
			wsysServerapply.OverridePrecipitation = default(float?);
			wsysServerapply.serverChannel.BroadcastPacket(new WeatherConfigPacket
			{
				OverridePrecipitation = wsysServerapply.OverridePrecipitation,
				RainCloudDaysOffset = wsysServerapply.RainCloudDaysOffset
			});

			int regionX = posIn.X / sapi.World.BlockAccessor.RegionSize;
			int regionZ = posIn.Z / sapi.World.BlockAccessor.RegionSize;

			long rCenterIndex2D = wsysServerapply.MapRegionIndex2D(regionX, regionZ);
			if (wsysServerapply.weatherSimByMapRegion.TryGetValue(rCenterIndex2D, out var weatherSimulation))
			{
				if (weatherSimulation != null)
				{
					weatherSimulation.SetWeatherEvent("noevent", true);
					weatherSimulation.CurWeatherEvent.AllowStop = true;
					weatherSimulation.CurWeatherEvent.OnBeginUse();

					weatherSimulation.TickEvery25ms(0.025f);
					weatherSimulation.sendWeatherUpdatePacket();
				}
			}
		}
	}
}
