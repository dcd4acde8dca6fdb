/*
 * Defines a mana lantern block whose tooltip shows its details only to players whose watched
 * attributes mark magic as unlocked, and whose map color switches with the colorblind setting. It
 * also gives subclasses a helper that spawns client particles on a sphere around a point. OnLoaded
 * keeps the client API, which is null on a server, and sets up a particle system object.
 */
using System;
using System.Text;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

using dravolor.src.common.particle;
using dravolor.src.system;

namespace dravolor.src.common.block.lightsource
{
	public class BlockManaLanternRM : Block
	{
		/// <summary>
		/// Holds the API cast to the client type; on a server the cast yields null.
		/// </summary>
		public ICoreClientAPI capi;
		public ParticleSystemRM ParticlesRM = null;

		public BlockManaLanternRM()
		{

		}

		public override void OnLoaded(ICoreAPI api)
		{
			base.OnLoaded(api);

			capi = api as ICoreClientAPI;

			ParticlesRM = new ParticleSystemRM();
			ParticlesRM.InitEntityParticles();
		}

		public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
		{
			string type = inSlot.Itemstack.Collectible.FirstCodePart(0);
			// The second code part selects the tooltip key, and the configured consumption chance
			// fills its placeholder.
			string intensity = inSlot.Itemstack.Collectible.FirstCodePart(1);

			// On the server none of these lines are appended; the base info still follows.
			if (api.World.Side.IsClient())
			{
				ICoreClientAPI capi = api as ICoreClientAPI;
				// Both checks must pass. A missing attribute or a false value shows the
				// incomprehension line instead.
				if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
				{
					dsc.AppendLine(Lang.Get("dravolor:tooltip-block-manalantern-" + intensity, DravoLor.config.BLOCK_MANALANTERN_CONSUMPTIONCHANCE));

					dsc.AppendLine(" ");

					if (inSlot.Itemstack.Collectible.Code.Path.Contains("-inert-"))
					{
						dsc.AppendLine(Lang.Get("dravolor:tooltip-block-manalantern-needstobelit"));

						dsc.AppendLine(" ");
					}

					dsc.AppendLine(Lang.Get("dravolor:tooltip-block-manalantern-usedasfuelfortier3rituals"));
				}
				else
				{
					dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
				}
			}

			dsc.AppendLine(Lang.Get(""));

			base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
		}

		public override int GetColor(ICoreClientAPI capi, BlockPos pos)
		{
			int color = 34559;

			if (DravoLor.config.COLORBLIND_MODE)
			{
				color = 24831;
			}

			return color;
		}

		/// <summary>
		/// Spawns maxloopIn single particles, each on a sphere of radius radiusIn centred half a
		/// block above blockposIn. Each channel is tinted by its base value plus a random extra
		/// below the matching random range. The same props object is changed and passed to Spawn on
		/// every iteration.
		/// </summary>
		protected void TrySpawnParticlesEntitySelectionSphere(IAsyncParticleManager manager, IWorldAccessor worldIn, int maxloopIn, bool finishedIn, float velocityIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
		{
			if (worldIn.Side.IsServer())
			{
				return;
			}

			Vec3d blockpos = blockposIn;

			AdvancedParticleProperties props = new AdvancedParticleProperties()
			{
				Quantity = NatFloat.createUniform(0.8f, 0.1f),
				Velocity = new NatFloat[]
				{
					NatFloat.createUniform(-0.2f, 0.4f),
					NatFloat.createUniform(-0.2f, 0.4f),
					NatFloat.createUniform(-0.2f, 0.4f)
				},
				VelocityEvolve = new EvolvingNatFloat[]
				{
					EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
					EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
					EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
				},
				Size = NatFloat.createUniform(0.14f, 0.12f),
				SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.04f),
				OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
				VertexFlags = 150,
				GravityEffect = NatFloat.createUniform(0f, 0f),
				LifeLength = NatFloat.createUniform(0.05f, 0.05f),
				ParticleModel = EnumParticleModel.Quad,
				SelfPropelled = true,
				DieInLiquid = false,
				DieInAir = false
			};

			props.Quantity.avg = 1.2f;

			// Zero position variance makes each particle start exactly at basePos.
			props.PosOffset[0].var = 0;
			props.PosOffset[1].var = 0;
			props.PosOffset[2].var = 0;

			for (int i = 0; i < maxloopIn; i++)
			{
				// Rand.Next(n) returns 0 to n-1, so for example rIn 0 with randomrIn 50 gives a
				// red value from 0 to 49.
				int r = rIn + worldIn.Rand.Next(randomrIn);
				int g = gIn + worldIn.Rand.Next(randomgIn);
				int b = bIn + worldIn.Rand.Next(randombIn);
				int a = aIn + worldIn.Rand.Next(randomaIn);

				int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);

				props.HsvaColor = new NatFloat[]
				{
					NatFloat.createUniform(hsv[0], 0),
					NatFloat.createUniform(hsv[1], 0),
					NatFloat.createUniform(hsv[2], 0),
					NatFloat.createUniform(a, 0)
				};

				Vec3d spawnPosition = blockpos.AddCopy(0, 0.5, 0);

				// A random direction, normalized to unit length, picks the point on the sphere.
				Vec3f forwardVector = new Vec3f((float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5)).Normalize();

				float spawnRadius = radiusIn;

				Vec3d vectoroffset = spawnPosition.AddCopy(forwardVector.X * spawnRadius, forwardVector.Y * spawnRadius, forwardVector.Z * spawnRadius);

				props.basePos.Set(vectoroffset.X, vectoroffset.Y, vectoroffset.Z);

				// Points from the spawn point back to the centre. For example, a centre of (10.5,
				// 64.25, 20.5), direction (1, 0, 0) and radius 0.25 start the particle at (10.75,
				// 64.25, 20.5) with direction (-1, 0, 0).
				Vec3f velocityOffset = new((float)(spawnPosition.X - vectoroffset.X), (float)(spawnPosition.Y - vectoroffset.Y), (float)(spawnPosition.Z - vectoroffset.Z));

				velocityOffset = velocityOffset.Normalize();

				// Only when finishedIn is set do particles get this inward velocity, with a speed
				// from 0 up to velocityIn, and the longer lifetime. Otherwise the default spread
				// and short lifetime stay.
				if (finishedIn == true)
				{
					float dotted = velocityIn * (float)worldIn.Rand.NextDouble();
					Vec3f dottedVelocity = velocityOffset * dotted;

					props.Velocity[0].avg = dottedVelocity.X;
					props.Velocity[1].avg = dottedVelocity.Y;
					props.Velocity[2].avg = dottedVelocity.Z;

					props.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
					props.TerrainCollision = false;
				}

				manager.Spawn(props);
			}
		}

	}
}
