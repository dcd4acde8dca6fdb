/*
 * Defines a crystal block whose code path picks one research trait by size and element. While a
 * meditating player looks at it, OnBeingLookedAt stamps a start hour, sends a one-off client
 * particle effect and, after the configured research time, hands the award to the trait object
 * built in OnLoaded, so OnLoaded must run first. Breaking the block spawns drops on the server,
 * and collecting it reports an achievement.
 */
using System;
using System.Text;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.traits;

namespace dravolor.src.common.block.crystal
{
	public class BlockElementalCrystalDarkRM : BlockElementalCrystalRM
	{
		public static string NAME { get; } = "BlockElementalCrystalDarkRM";

		/// <summary>
		/// Stays null when the code path matches none of the size and element checks in OnLoaded.
		/// </summary>
		public MagicalTraitsRM MeditationInsightDiscovery = null;
		/// <summary>
		/// In-game hour when the current meditative look began; 0 means no look is being timed.
		/// Every look-at call on this block object reads and writes this same value.
		/// </summary>
		protected double MeditationInsightResearchTimer { get; set; } = 0;
		protected bool MeditationInsightResearchTimerSpawnParticles { get; set; } = false;

		public BlockElementalCrystalDarkRM() : base()
		{

		}

		public override void OnLoaded(ICoreAPI api)
		{
			base.OnLoaded(api);

			this.MeditationInsightResearchTimer = 0;
			this.MeditationInsightResearchTimerSpawnParticles = false;

			// The checks do not exclude each other, so a later match overwrites an earlier one.
			if (Code.Path.Contains("-small-"))
			{
				if (Code.Path.Contains("-wind-"))
				{
					this.MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchsmallcrystalwind.ToString());
				}

				if (Code.Path.Contains("-frost-"))
				{
					this.MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchsmallcrystalfrost.ToString());
				}

				if (Code.Path.Contains("-arcane-"))
				{
					this.MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchsmallcrystalarcane.ToString());
				}
			}

			if (Code.Path.Contains("-large-"))
			{
				if (Code.Path.Contains("-wind-"))
				{
					this.MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchlargecrystalwind.ToString());
				}

				if (Code.Path.Contains("-frost-"))
				{
					this.MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchlargecrystalfrost.ToString());
				}

				if (Code.Path.Contains("-arcane-"))
				{
					this.MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchlargecrystalarcane.ToString());
				}
			}
		}

		public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
		{
			base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
		}

		public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
		{
			// Runs only on the server and not for creative players, and a null player counts as
			// non-creative. Each drop entry gives one stack, so dropQuantityMultiplier is not
			// applied here.
			if (world.Side == EnumAppSide.Server && (byPlayer == null || byPlayer.WorldData.CurrentGameMode != EnumGameMode.Creative))
			{
				BlockDropItemStack[] array = Drops;

				for (int i = 0; i < array.Length; i++)
				{
					ItemStack itemstack = array[i].GetNextItemStack(1);

					if (itemstack != null)
					{
						world.SpawnItemEntity(itemstack, new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
					}
				}

				world.PlaySoundAt(Sounds.GetBreakSound(byPlayer).Location, pos.X, pos.Y, pos.Z, byPlayer, randomizePitch: true, 32f);
			}
			else base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
			base.SpawnBlockBrokenParticles(pos);
			world.BlockAccessor.SetBlock(0, pos);
		}

		public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
		{
			// Unstable and impure crystals yield no stacks instead of the normal drops.
			if (Code.Path.Contains("-unstable-") || Code.Path.Contains("-impure-"))
			{
				return new ItemStack[0];
			}

			return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
		}

		public override void OnCollected(ItemStack stack, Entity entity)
		{
			// Replaces the base behaviour entirely and only triggers the elemental crystal
			// achievement unlock for the collecting entity.
			RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementelementalcrystal.ToString(), true);
		}

		public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
		{
			// Leaving meditation resets the timer, so the next look is timed afresh.
			if (!byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm", false))
			{
				this.MeditationInsightResearchTimer = 0;
				this.MeditationInsightResearchTimerSpawnParticles = false;

				return;
			}

			if (firstTick == true)
			{
				this.MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
				this.MeditationInsightResearchTimerSpawnParticles = true;
			}

			// Catches a look that was already in progress when meditation began: firstTick is
			// false then, but the branch above left the timer at 0.
			if (this.MeditationInsightResearchTimer == 0)
			{
				this.MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
				this.MeditationInsightResearchTimerSpawnParticles = true;
			}

			if (this.MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, this.MeditationInsightDiscovery.Trait) == false)
			{
				// Sends only on the client and only once per stamp, because the flag is cleared
				// before sending.
				if (byPlayer.Entity.World.Side.IsClient() && blockSel != null && this.MeditationInsightResearchTimerSpawnParticles == true)
				{
					this.MeditationInsightResearchTimerSpawnParticles = false;

					RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, blockSel.Position, 5f, EParticleSpellEffects.meditationinsight.ToString());
				}

				// The setting is scaled by 0.01 into hours. With a setting of 50 and a stamp at
				// 100.0, the award call fires on any tick after 100.5.
				if (this.MeditationInsightResearchTimer + (DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01) < byPlayer.Entity.World.Calendar.TotalHours)
				{
					this.MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true, 0);
				}
			}
		}

	}
}
