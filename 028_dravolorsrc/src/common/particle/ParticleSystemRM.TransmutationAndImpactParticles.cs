/*
 * Spawns client-side particle bursts for spell effects, and every method returns at once when the
 * world is on the server side. Each method builds one AdvancedParticleProperties object, then
 * rewrites its colour, start point and velocity inside a loop before each SpawnParticles call. The
 * one object is shared across iterations, so each call sees that iteration's values. Start points
 * lie on a sphere of the given radius around the effect point. In the transmutation and impact
 * methods, velocity points back toward the centre, so sparks converge inward. The three
 * transmutation methods are identical and end by passing their base colour on to the
 * sphere-completion routine.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.particle
{
	public partial class ParticleSystemRM
	{
		/// <summary>
		/// Draws a pale base colour, then spawns two sparks that start radiusIn away from a point
		/// half a block above posIn and rush toward it.
		/// </summary>
		public void SpawnParticlesSpellTransmutation1(IWorldAccessor worldIn, Vec3d posIn, bool final, string typeIn, float radiusIn)
		{
			if (worldIn.Side.IsServer())
			{
				return;
			}

			// Base channels fall in 170 to 219 and alpha in 220 to 254, because Random.Next(50)
			// returns 0 to 49 and Next(35) returns 0 to 34; these unjittered values are what the
			// completion call at the end receives.
			int r = 170 + worldIn.Api.World.Rand.Next(50);
			int g = 170 + worldIn.Api.World.Rand.Next(50);
			int b = 170 + worldIn.Api.World.Rand.Next(50);
			int a = 220 + worldIn.Api.World.Rand.Next(35);
			Vec3d posReal = posIn;
			if (worldIn.Side.IsServer())
			{
				return;
			}

			int quantity = 2;
			int rngRed = 20;
			int rngGreen = 20;
			int rngBlue = 40;
			int rngAlpha = 35;
			bool stoptrail = true;

			AdvancedParticleProperties particleProp;
			// Zero gravity keeps the sparks on their aimed line. The quadratic opacity evolve
			// fades them out and the linear size evolve shrinks them over their short life.
			AdvancedParticleProperties property = new AdvancedParticleProperties();
			property.Quantity = NatFloat.createUniform(0.8f, 0.1f);
			property.Velocity = new NatFloat[] { NatFloat.createUniform(-0.2f, 0.4f), NatFloat.createUniform(-0.2f, 0.4f), NatFloat.createUniform(-0.2f, 0.4f) };
			property.VelocityEvolve = new EvolvingNatFloat[] { EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f), EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f), EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f) };
			property.Size = NatFloat.createUniform(0.35f, 0.12f);
			property.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.4f);
			property.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -1f);
			property.VertexFlags = 250;
			property.GravityEffect = NatFloat.createUniform(0f, 0f);
			property.LifeLength = NatFloat.createUniform(0.35f, 0.05f);
			property.ParticleModel = EnumParticleModel.Quad;
			property.SelfPropelled = true;
			property.DieInLiquid = false;
			property.DieInAir = false;
			particleProp = property;
			// Each SpawnParticles call draws its particle count from Quantity, now centred on 1.2
			// with the 0.1 spread set above.
			particleProp.Quantity.avg = 1.2f;
			particleProp.Velocity[0].avg = (float)(worldIn.Rand.NextDouble() - 0.5) / 4f;
			particleProp.Velocity[1].avg = (float)(0.3 + 0.3 * worldIn.Rand.NextDouble()) * 2f;
			particleProp.Velocity[2].avg = (float)(worldIn.Rand.NextDouble() - 0.5) / 4f;
			particleProp.Velocity = new NatFloat[] { NatFloat.createUniform(-0.4f, 0.8f), NatFloat.createUniform(-0.4f, 0.8f), NatFloat.createUniform(-0.4f, 0.8f) };

			// Positional offset relative to caller position
			particleProp.PosOffset[0].var = 0f;
			particleProp.PosOffset[1].var = 0f;
			particleProp.PosOffset[2].var = 0f;

			// Each pass adds fresh jitter to the shared base colour, so the two sparks differ
			// slightly. For example, a base red of 180 plus Next(20) gives 180 to 199.
			for (int i = 0; i < quantity; i++)
			{
				int rFinal = r + worldIn.Rand.Next(rngRed);
				int gFinal = g + worldIn.Rand.Next(rngGreen);
				int bFinal = b + worldIn.Rand.Next(rngBlue);
				int aFinal = a + worldIn.Rand.Next(rngAlpha);
				// The colour is converted to HSV because HsvaColor takes hue, saturation, value
				// and alpha. A variance of 0 makes every particle from this call exactly that
				// colour.
				int[] hsvInts = ColorUtil.RgbToHsvInts(rFinal, gFinal, bFinal);
				particleProp.HsvaColor = new NatFloat[]
				{
					NatFloat.createUniform(hsvInts[0], 0), NatFloat.createUniform(hsvInts[1], 0),
					NatFloat.createUniform(hsvInts[2], 0), NatFloat.createUniform(aFinal, 0)
				};

				// The sphere centre sits half a block above posIn; AddCopy leaves posReal itself
				// unchanged.
				Vec3d pos = posReal.AddCopy(0, 0.5, 0);
				// Each component is drawn from -0.5 to 0.5 and the vector is then normalized,
				// which gives a random direction of length 1.
				Vec3f mom = new Vec3f((float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5)).Normalize();
				float radiusReal = radiusIn;
				// Offsetting by the unit direction times radiusIn puts the start point on the
				// sphere's surface. For example, with mom (0.6, 0, 0.8) and radius 0.25, the
				// offset is (0.15, 0, 0.2).
				Vec3d posFinal = pos.AddCopy(mom.X * radiusReal, mom.Y * radiusReal, mom.Z * radiusReal);
				particleProp.basePos.Set(posFinal.X, posFinal.Y, posFinal.Z);
				// Centre minus start point, normalized, is the reverse of mom, the direction back
				// to the centre. With the example above this is (-0.6, 0, -0.8).
				Vec3f momClamped = new Vec3f((float)(pos.X - posFinal.X), (float)(pos.Y - posFinal.Y), (float)(pos.Z - posFinal.Z)).Normalize();

				if (stoptrail)
				{
					// The speed is a random 0 to 150 along the inward direction. With 75 and the
					// direction (-0.6, 0, -0.8), the velocity averages become (-45, 0, -60).
					float VelTimes = 150f * (float)worldIn.Rand.NextDouble();
					Vec3f VelMom = momClamped * VelTimes;
					particleProp.Velocity[0].avg = VelMom.X;
					particleProp.Velocity[1].avg = VelMom.Y;
					particleProp.Velocity[2].avg = VelMom.Z;
					particleProp.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
					particleProp.TerrainCollision = false;
				}

				// The shared properties object is rewritten before each call, so this call spawns
				// with this pass's colour, start point and velocity.
				worldIn.SpawnParticles(particleProp, null);
			}

			// The completion call receives the unjittered base colour, a loop count of 1, the
			// finished flag, the block holding posIn and a fixed radius of 0.25.
			TrySpawnSphereCompletionParticlesInner(worldIn, 1, true, posIn.AsBlockPos, r, g, b, a, 0.25f);
		}

		/// <summary>
		/// Same steps, ranges and timing as SpawnParticlesSpellTransmutation1: two inward sparks
		/// around a point half a block above posIn, then the completion call with the base colour.
		/// </summary>
		public void SpawnParticlesSpellTransmutation2(IWorldAccessor worldIn, Vec3d posIn, bool final, string typeIn, float radiusIn)
		{
			if (worldIn.Side.IsServer())
			{
				return;
			}

			int rIn = 170 + worldIn.Api.World.Rand.Next(50);
			int gIn = 170 + worldIn.Api.World.Rand.Next(50);
			int bIn = 170 + worldIn.Api.World.Rand.Next(50);
			int aIn = 220 + worldIn.Api.World.Rand.Next(35);
			Vec3d posReal = posIn;
			if (worldIn.Side.IsServer())
			{
				return;
			}

			int quantity = 2;
			int rngRed = 20;
			int rngGreen = 20;
			int rngBlue = 40;
			int rngAlpha = 35;
			bool stoptrail = true;

			AdvancedParticleProperties particleProp;
			AdvancedParticleProperties property = new AdvancedParticleProperties();
			property.Quantity = NatFloat.createUniform(0.8f, 0.1f);
			property.Velocity = new NatFloat[] { NatFloat.createUniform(-0.2f, 0.4f), NatFloat.createUniform(-0.2f, 0.4f), NatFloat.createUniform(-0.2f, 0.4f) };
			property.VelocityEvolve = new EvolvingNatFloat[] { EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f), EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f), EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f) };
			property.Size = NatFloat.createUniform(0.35f, 0.12f);
			property.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.4f);
			property.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -1f);
			property.VertexFlags = 250;
			property.GravityEffect = NatFloat.createUniform(0f, 0f);
			property.LifeLength = NatFloat.createUniform(0.35f, 0.05f);
			property.ParticleModel = EnumParticleModel.Quad;
			property.SelfPropelled = true;
			property.DieInLiquid = false;
			property.DieInAir = false;
			particleProp = property;
			particleProp.Quantity.avg = 1.2f;
			particleProp.Velocity[0].avg = (float)(worldIn.Rand.NextDouble() - 0.5) / 4f;
			particleProp.Velocity[1].avg = (float)(0.3 + 0.3 * worldIn.Rand.NextDouble()) * 2f;
			particleProp.Velocity[2].avg = (float)(worldIn.Rand.NextDouble() - 0.5) / 4f;
			particleProp.Velocity = new NatFloat[] { NatFloat.createUniform(-0.4f, 0.8f), NatFloat.createUniform(-0.4f, 0.8f), NatFloat.createUniform(-0.4f, 0.8f) };

			// Positional offset relative to caller position
			particleProp.PosOffset[0].var = 0f;
			particleProp.PosOffset[1].var = 0f;
			particleProp.PosOffset[2].var = 0f;

			for (int i = 0; i < quantity; i++)
			{
				int rFinal = rIn + worldIn.Rand.Next(rngRed);
				int gFinal = gIn + worldIn.Rand.Next(rngGreen);
				int bFinal = bIn + worldIn.Rand.Next(rngBlue);
				int aFinal = aIn + worldIn.Rand.Next(rngAlpha);
				int[] hsvInts = ColorUtil.RgbToHsvInts(rFinal, gFinal, bFinal);
				particleProp.HsvaColor = new NatFloat[]
				{
					NatFloat.createUniform(hsvInts[0], 0), NatFloat.createUniform(hsvInts[1], 0),
					NatFloat.createUniform(hsvInts[2], 0), NatFloat.createUniform(aFinal, 0)
				};

				Vec3d pos = posReal.AddCopy(0, 0.5, 0);
				Vec3f mom = new Vec3f((float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5)).Normalize();
				float radiusReal = radiusIn;
				Vec3d posFinal = pos.AddCopy(mom.X * radiusReal, mom.Y * radiusReal, mom.Z * radiusReal);
				particleProp.basePos.Set(posFinal.X, posFinal.Y, posFinal.Z);
				Vec3f momClamped = new Vec3f((float)(pos.X - posFinal.X), (float)(pos.Y - posFinal.Y), (float)(pos.Z - posFinal.Z)).Normalize();

				if (stoptrail)
				{
					float VelTimes = 150f * (float)worldIn.Rand.NextDouble();
					Vec3f VelMom = momClamped * VelTimes;
					particleProp.Velocity[0].avg = VelMom.X;
					particleProp.Velocity[1].avg = VelMom.Y;
					particleProp.Velocity[2].avg = VelMom.Z;
					particleProp.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
					particleProp.TerrainCollision = false;
				}

				worldIn.SpawnParticles(particleProp, null);
			}

			TrySpawnSphereCompletionParticlesInner(worldIn, 1, true, posIn.AsBlockPos, rIn, gIn, bIn, aIn, 0.25f);
		}

		/// <summary>
		/// Same steps, ranges and timing as SpawnParticlesSpellTransmutation1: two inward sparks
		/// around a point half a block above posIn, then the completion call with the base colour.
		/// </summary>
		public void SpawnParticlesSpellTransmutation3(IWorldAccessor worldIn, Vec3d posIn, bool final, string typeIn, float radiusIn)
		{
			if (worldIn.Side.IsServer())
			{
				return;
			}

			int rIn = 170 + worldIn.Api.World.Rand.Next(50);
			int gIn = 170 + worldIn.Api.World.Rand.Next(50);
			int bIn = 170 + worldIn.Api.World.Rand.Next(50);
			int aIn = 220 + worldIn.Api.World.Rand.Next(35);
			Vec3d posReal = posIn;
			if (worldIn.Side.IsServer())
			{
				return;
			}

			int quantity = 2;
			int rngRed = 20;
			int rngGreen = 20;
			int rngBlue = 40;
			int rngAlpha = 35;
			bool stoptrail = true;

			AdvancedParticleProperties particleProp;
			AdvancedParticleProperties property = new AdvancedParticleProperties();
			property.Quantity = NatFloat.createUniform(0.8f, 0.1f);
			property.Velocity = new NatFloat[] { NatFloat.createUniform(-0.2f, 0.4f), NatFloat.createUniform(-0.2f, 0.4f), NatFloat.createUniform(-0.2f, 0.4f) };
			property.VelocityEvolve = new EvolvingNatFloat[] { EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f), EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f), EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f) };
			property.Size = NatFloat.createUniform(0.35f, 0.12f);
			property.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.4f);
			property.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -1f);
			property.VertexFlags = 250;
			property.GravityEffect = NatFloat.createUniform(0f, 0f);
			property.LifeLength = NatFloat.createUniform(0.35f, 0.05f);
			property.ParticleModel = EnumParticleModel.Quad;
			property.SelfPropelled = true;
			property.DieInLiquid = false;
			property.DieInAir = false;
			particleProp = property;
			particleProp.Quantity.avg = 1.2f;
			particleProp.Velocity[0].avg = (float)(worldIn.Rand.NextDouble() - 0.5) / 4f;
			particleProp.Velocity[1].avg = (float)(0.3 + 0.3 * worldIn.Rand.NextDouble()) * 2f;
			particleProp.Velocity[2].avg = (float)(worldIn.Rand.NextDouble() - 0.5) / 4f;
			particleProp.Velocity = new NatFloat[] { NatFloat.createUniform(-0.4f, 0.8f), NatFloat.createUniform(-0.4f, 0.8f), NatFloat.createUniform(-0.4f, 0.8f) };

			// Positional offset relative to caller position
			particleProp.PosOffset[0].var = 0f;
			particleProp.PosOffset[1].var = 0f;
			particleProp.PosOffset[2].var = 0f;

			for (int i = 0; i < quantity; i++)
			{
				int rFinal = rIn + worldIn.Rand.Next(rngRed);
				int gFinal = gIn + worldIn.Rand.Next(rngGreen);
				int bFinal = bIn + worldIn.Rand.Next(rngBlue);
				int aFinal = aIn + worldIn.Rand.Next(rngAlpha);
				int[] hsvInts = ColorUtil.RgbToHsvInts(rFinal, gFinal, bFinal);
				particleProp.HsvaColor = new NatFloat[]
				{
					NatFloat.createUniform(hsvInts[0], 0), NatFloat.createUniform(hsvInts[1], 0),
					NatFloat.createUniform(hsvInts[2], 0), NatFloat.createUniform(aFinal, 0)
				};

				Vec3d pos = posReal.AddCopy(0, 0.5, 0);
				Vec3f mom = new Vec3f((float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5)).Normalize();
				float radiusReal = radiusIn;
				Vec3d posFinal = pos.AddCopy(mom.X * radiusReal, mom.Y * radiusReal, mom.Z * radiusReal);
				particleProp.basePos.Set(posFinal.X, posFinal.Y, posFinal.Z);
				Vec3f momClamped = new Vec3f((float)(pos.X - posFinal.X), (float)(pos.Y - posFinal.Y), (float)(pos.Z - posFinal.Z)).Normalize();

				if (stoptrail)
				{
					float VelTimes = 150f * (float)worldIn.Rand.NextDouble();
					Vec3f VelMom = momClamped * VelTimes;
					particleProp.Velocity[0].avg = VelMom.X;
					particleProp.Velocity[1].avg = VelMom.Y;
					particleProp.Velocity[2].avg = VelMom.Z;
					particleProp.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
					particleProp.TerrainCollision = false;
				}

				worldIn.SpawnParticles(particleProp, null);
			}

			TrySpawnSphereCompletionParticlesInner(worldIn, 1, true, posIn.AsBlockPos, rIn, gIn, bIn, aIn, 0.25f);
		}

		/// <summary>
		/// Spawns ten small sparks on a sphere of radiusIn centred exactly on posIn, each flying
		/// toward the centre. The caller chooses the base colour and how much each channel may
		/// vary.
		/// </summary>
		public void SpawnParticlesSpellProjectileImpact(
			IWorldAccessor worldIn,
			Vec3d posIn, bool final, string typeIn, float radiusIn,
			int rIn, int gIn, int bIn, int aIn,
			int rngrIn, int rnggIn, int rngbIn, int rngaIn
		)
		{
			if (worldIn.Side.IsServer())
			{
				return;
			}

			Vec3d posReal = posIn;

			AdvancedParticleProperties particleProp;
			AdvancedParticleProperties property = new AdvancedParticleProperties();
			property.Quantity = NatFloat.createUniform(0.8f, 0.1f);
			property.Velocity = new NatFloat[] { NatFloat.createUniform(-0.2f, 0.4f), NatFloat.createUniform(-0.2f, 0.4f), NatFloat.createUniform(-0.2f, 0.4f) };
			property.VelocityEvolve = new EvolvingNatFloat[] { EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f), EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f), EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f) };
			// These sparks are smaller than the transmutation sparks, with sizes around 0.2
			// instead of 0.35.
			property.Size = NatFloat.createUniform(0.2f, 0.1f);
			property.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.4f);
			property.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -1f);
			property.VertexFlags = 250;
			property.GravityEffect = NatFloat.createUniform(0f, 0f);
			property.LifeLength = NatFloat.createUniform(0.25f, 0.1f);
			property.ParticleModel = EnumParticleModel.Quad;

			property.SelfPropelled = true;
			property.DieInLiquid = false;
			property.DieInAir = false;
			particleProp = property;
			particleProp.Quantity.avg = 1.2f;

			// Positional offset relative to caller position
			particleProp.PosOffset[0].var = 0f;
			particleProp.PosOffset[1].var = 0f;
			particleProp.PosOffset[2].var = 0f;

			// The ten passes each make their own SpawnParticles call, so roughly ten single
			// particles appear per impact.
			int quantity = 10;

			for (int i = 0; i < quantity; i++)
			{
				// Each jitter argument must be zero or more: Random.Next returns 0 for 0 and
				// throws for a negative bound. For example, rIn 200 with rngrIn 30 gives red from
				// 200 to 229.
				int rFinal = rIn + worldIn.Rand.Next(rngrIn);
				int gFinal = gIn + worldIn.Rand.Next(rnggIn);
				int bFinal = bIn + worldIn.Rand.Next(rngbIn);
				int aFinal = aIn + worldIn.Rand.Next(rngaIn);
				int[] hsvInts = ColorUtil.RgbToHsvInts(rFinal, gFinal, bFinal);
				particleProp.HsvaColor = new NatFloat[]
				{
					NatFloat.createUniform(hsvInts[0], 0), NatFloat.createUniform(hsvInts[1], 0),
					NatFloat.createUniform(hsvInts[2], 0), NatFloat.createUniform(aFinal, 0)
				};

				// Unlike the transmutation methods, there is no half-block lift here, so the
				// sphere centre is posIn itself.
				Vec3d pos = posReal.AddCopy(0, 0, 0);
				Vec3f mom = new Vec3f((float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5)).Normalize();
				float radiusReal = radiusIn;
				Vec3d posFinal = pos.AddCopy(mom.X * radiusReal, mom.Y * radiusReal, mom.Z * radiusReal);
				particleProp.basePos.Set(posFinal.X, posFinal.Y, posFinal.Z);
				Vec3f momClamped = new Vec3f((float)(pos.X - posFinal.X), (float)(pos.Y - posFinal.Y), (float)(pos.Z - posFinal.Z)).Normalize();

				bool stoptrail = true;

				if (stoptrail)
				{
					float VelTimes = 150f * (float)worldIn.Rand.NextDouble();
					Vec3f VelMom = momClamped * VelTimes;
					particleProp.Velocity[0].avg = VelMom.X;
					particleProp.Velocity[1].avg = VelMom.Y;
					particleProp.Velocity[2].avg = VelMom.Z;
					// VelocityEvolve is recreated on every pass with the same linear slowdown, and
					// life is set to 0.25 with a 0.1 spread.
					particleProp.VelocityEvolve = new EvolvingNatFloat[] { EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f), EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f), EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f) };
					particleProp.LifeLength = NatFloat.createUniform(0.25f, 0.1f);
					particleProp.TerrainCollision = false;
				}

				worldIn.SpawnParticles(particleProp, null);
			}
		}

		/// <summary>
		/// Spawns maxloopIn particles of one fixed colour at random points on a sphere of radiusIn
		/// around the centre of blockposIn. Zero or a negative maxloopIn spawns nothing.
		/// </summary>
		protected void TrySpawnSphereCompletionParticlesOuter(IWorldAccessor worldIn, int maxloopIn, bool finishedIn, BlockPos blockposIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
		{
			if (worldIn.Side.IsServer())
			{
				return;
			}
			BlockPos blockpos = blockposIn;
			int r = rIn;
			int g = gIn;
			int b = bIn;
			int a = aIn;
			// The colour is converted to HSV once, outside the loop, so every particle from this
			// call has the same hue and alpha, with no jitter.
			int[] hsvInts = ColorUtil.RgbToHsvInts(r, g, b);
			AdvancedParticleProperties particleProp;
			AdvancedParticleProperties property = new AdvancedParticleProperties();
			property.HsvaColor = new NatFloat[]
			{
				NatFloat.createUniform(hsvInts[0], 0), NatFloat.createUniform(hsvInts[1], 0),
				NatFloat.createUniform(hsvInts[2], 0), NatFloat.createUniform(a, 0)
			};
			property.Quantity = NatFloat.createUniform(0.8f, 0.1f);
			property.Velocity = new NatFloat[] { NatFloat.createUniform(-0.2f, 0.4f), NatFloat.createUniform(-0.2f, 0.4f), NatFloat.createUniform(-0.2f, 0.4f) };
			property.VelocityEvolve = new EvolvingNatFloat[] { EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f), EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f), EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f) };
			property.Size = NatFloat.createUniform(0.5f, 0.12f);
			property.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.04f);
			property.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -1f);
			property.VertexFlags = 200;
			// A gravity effect around -1 makes these particles drift upward rather than fall.
			property.GravityEffect = NatFloat.createUniform(-1f, 0.2f);
			// By default particles live from 0 to 0.05 seconds, so they flash only briefly unless
			// finishedIn lengthens their life below.
			property.LifeLength = NatFloat.createUniform(0.025f, 0.025f);
			property.ParticleModel = EnumParticleModel.Quad;
			property.SelfPropelled = true;
			property.DieInLiquid = false;
			property.DieInAir = false;
			particleProp = property;
			particleProp.Quantity.avg = 1.0f;
			particleProp.Velocity[1].avg = (float)(0.3 + 0.3 * worldIn.Rand.NextDouble()) * 2f;
			particleProp.Velocity[0].avg = (float)(worldIn.Rand.NextDouble() - 0.5) / 4f;
			particleProp.Velocity[2].avg = (float)(worldIn.Rand.NextDouble() - 0.5) / 4f;
			particleProp.Velocity = new NatFloat[] { NatFloat.createUniform(-0.4f, 0.8f), NatFloat.createUniform(-0.4f, 0.8f), NatFloat.createUniform(-0.4f, 0.8f) };

			// Positional offset relative to caller position
			particleProp.PosOffset[0].var = 0f;
			particleProp.PosOffset[1].var = 0f;
			particleProp.PosOffset[2].var = 0f;

			Vec3d vec3d = blockpos.ToVec3d();
			for (int i = 0; i < maxloopIn; i++)
			{
				// Adding 0.5 on each axis moves from the block's corner to its centre, which
				// becomes the sphere centre.
				Vec3d pos = blockpos.ToVec3d().Add(0.5, 0.5, 0.5);
				Vec3f mom = new Vec3f((float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5)).Normalize();
				float radiusReal = radiusIn;
				// The start point lies radiusIn from the block centre along a random unit
				// direction. Velocity is not aimed inward here; it keeps the uniform spread set
				// before the loop.
				Vec3d posFinal = pos.AddCopy(mom.X * radiusReal, mom.Y * radiusReal, mom.Z * radiusReal);
				particleProp.basePos.Set(posFinal.X, posFinal.Y, posFinal.Z);
				Vec3f momClamped = new Vec3f((float)(pos.X - posFinal.X), (float)(pos.Y - posFinal.Y), (float)(pos.Z - posFinal.Z)).Normalize();
				// When finishedIn is set, life stretches to 0.1 with a 0.05 spread and terrain
				// collision is turned off. These values stay on the shared object for every later
				// pass.
				if (finishedIn)
				{
					particleProp.LifeLength = NatFloat.createUniform(0.1f, 0.05f);
					particleProp.TerrainCollision = false;
				}
				worldIn.SpawnParticles(particleProp, null);
			}
		}
	}
}
