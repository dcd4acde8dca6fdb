/*
 * Defines a crystal block that reads its size and element (fire, lightning or nature) from the
 * code path in OnLoaded and builds a matching research trait object. OnBeingLookedAt times how
 * long a meditating player keeps looking, sends one client particle effect per timed look, and
 * asks that trait object to grant the trait once the configured time has passed, so OnLoaded must
 * run before any look. Breaking the block drops items on the server, and picking it up reports an
 * achievement.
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
	public class BlockElementalCrystalLightRM : BlockElementalCrystalRM
	{
		public static string NAME { get; } = "BlockElementalCrystalLightRM";

		/// <summary>
		/// Null if the code path fits none of the size and element checks in OnLoaded.
		/// </summary>
		public MagicalTraitsRM MeditationInsightDiscovery = null;
		/// <summary>
		/// Start hour of the timed look, or 0 when idle. All look-at calls on this block object
		/// share this one value.
		/// </summary>
		protected double MeditationInsightResearchTimer { get; set; } = 0;
		protected bool MeditationInsightResearchTimerSpawnParticles { get; set; } = false;

		public BlockElementalCrystalLightRM() : base()
		{

		}

		public override void OnLoaded(ICoreAPI api)
		{
			base.OnLoaded(api);

			this.MeditationInsightResearchTimer = 0;
			this.MeditationInsightResearchTimerSpawnParticles = false;

			// Each check can overwrite the one before it, so the last matching element decides.
			if (Code.Path.Contains("-small-"))
			{
				if (Code.Path.Contains("-fire-"))
				{
					this.MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchsmallcrystalfire.ToString());
				}

				if (Code.Path.Contains("-lightning-"))
				{
					this.MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchsmallcrystallightning.ToString());
				}

				if (Code.Path.Contains("-nature-"))
				{
					this.MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchsmallcrystalnature.ToString());
				}
			}

			if (Code.Path.Contains("-large-"))
			{
				if (Code.Path.Contains("-fire-"))
				{
					this.MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchlargecrystalfire.ToString());
				}

				if (Code.Path.Contains("-lightning-"))
				{
					this.MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchlargecrystallightning.ToString());
				}

				if (Code.Path.Contains("-nature-"))
				{
					this.MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchlargecrystalnature.ToString());
				}
			}
		}

		public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
		{
			base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
		}

		public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
		{
			// Drops spawn at the block centre only on the server and not for creative players, and
			// a null player takes this branch. Each entry yields a single stack regardless of
			// dropQuantityMultiplier.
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
			// Both branches end by spawning break particles and setting the position to block id
			// 0.
			base.SpawnBlockBrokenParticles(pos);
			world.BlockAccessor.SetBlock(0, pos);
		}

		/// <summary>
		/// Unstable and impure variants return no stacks, not the regular drops.
		/// </summary>
		public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
		{
			if (Code.Path.Contains("-unstable-") || Code.Path.Contains("-impure-"))
			{
				return new ItemStack[0];
			}

			return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
		}

		public override void OnCollected(ItemStack stack, Entity entity)
		{
			// Makes no base call; collecting only sends the elemental crystal achievement unlock.
			RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementelementalcrystal.ToString(), true);
		}

		public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
		{
			// Outside meditation, the timer and particle flag are cleared and nothing else
			// happens.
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

			// Restarts timing when meditation begins mid-look, where firstTick is false but the
			// timer was left at 0.
			if (this.MeditationInsightResearchTimer == 0)
			{
				this.MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
				this.MeditationInsightResearchTimerSpawnParticles = true;
			}

			if (this.MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, this.MeditationInsightDiscovery.Trait) == false)
			{
				if (byPlayer.Entity.World.Side.IsClient() && blockSel != null && this.MeditationInsightResearchTimerSpawnParticles == true)
				{
					this.MeditationInsightResearchTimerSpawnParticles = false;

					RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, blockSel.Position, 5f, EParticleSpellEffects.meditationinsight.ToString());
				}

				// The award threshold is the stamp plus the setting times 0.01 hours. For example,
				// a stamp of 20.0 and a setting of 200 gives 22.0.
				if (this.MeditationInsightResearchTimer + (DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01) < byPlayer.Entity.World.Calendar.TotalHours)
				{
					this.MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true, 0);
				}
			}
		}

	}
}
