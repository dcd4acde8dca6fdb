/*
 * Spawns short-lived client-side particles that follow a spell projectile, in three styles:
 * surface quads, trail quads and fragment cubes. Each spawn method builds one
 * AdvancedParticleProperties, colours it by matching the spell name against ESpellNames through
 * GetProjectileParticleHsva, and hands it to the world at a fixed point. Fragments also take a
 * per-spell gravity from GetProjectileFragmentGravity. No state is kept between calls: every
 * colour is drawn fresh from worldIn.Rand, so repeated calls for the same spell give slightly
 * different tints.
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using dravolor.src.system.enums.spells;

namespace dravolor.src.common.particle
{
    public partial class ParticleSystemRM
    {
        /// <summary>
        /// Emits a single surface particle at spawnPosIn that starts with velocityIn, give or take
        /// 0.003 per axis, and loses speed, size and opacity over a life of about 0.21 to 0.35
        /// seconds.
        /// </summary>
        public void SpawnParticleEntityProjectileSurfaceRM(IWorldAccessor worldIn, Vec3d spawnPosIn, Vec3f velocityIn, string spellNameIn)
        {
            // Particles only render on the client, so a server call builds nothing and returns
            // before touching worldIn.Rand.
            if (worldIn.Side.IsServer())
            {
                return;
            }

            // Quantity is uniform around 1 with no spread, so exactly one particle spawns per
            // call. An opacity evolve of -1 fades it over its life. Zero gravity and no terrain
            // collision let it drift freely with the projectile.
            AdvancedParticleProperties particleProperties = new()
            {
                HsvaColor = this.GetProjectileParticleHsva(worldIn, spellNameIn, false),
                Quantity = NatFloat.createUniform(1, 0),
                Velocity =
                    [
                        NatFloat.createUniform(velocityIn.X, 0.003f),
                        NatFloat.createUniform(velocityIn.Y, 0.003f),
                        NatFloat.createUniform(velocityIn.Z, 0.003f)
                    ],
                VelocityEvolve =
                    [
                        EvolvingNatFloat.create(EnumTransformFunction.IDENTITY, -.01f),
                        EvolvingNatFloat.create(EnumTransformFunction.IDENTITY, -.01f),
                        EvolvingNatFloat.create(EnumTransformFunction.IDENTITY, -.01f)
                    ],
                Size = NatFloat.createUniform(0.25f, .025f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.IDENTITY, -0.14f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.IDENTITY, -1),
                LifeLength = NatFloat.createUniform(0.28f, .07f),
                GravityEffect = NatFloat.createUniform(0f, 0f),
                ParticleModel = EnumParticleModel.Quad,
                VertexFlags = 250,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false,
                TerrainCollision = false
            };
            // Zero offsets with zero spread place every particle exactly on basePos rather than
            // scattering it around.
            particleProperties.PosOffset[0] = NatFloat.createUniform(0, 0);
            particleProperties.PosOffset[1] = NatFloat.createUniform(0, 0);
            particleProperties.PosOffset[2] = NatFloat.createUniform(0, 0);
            // Copies the three coordinates into the properties' own basePos instead of keeping a
            // reference to spawnPosIn.
            particleProperties.basePos.Set(spawnPosIn.X, spawnPosIn.Y, spawnPosIn.Z);
            worldIn.SpawnParticles(particleProperties);
        }

        /// <summary>
        /// Same flow as the surface spawn but for the trail. The particle is smaller (0.05 to 0.1),
        /// keeps its initial velocity because the velocity evolve is 0, fades by 0.85 and lives
        /// longer (0.35 to 0.55 seconds).
        /// </summary>
        public void SpawnParticleEntityProjectileTrailRM(IWorldAccessor worldIn, Vec3d spawnPosIn, Vec3f velocityIn, string spellNameIn)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }

            // Velocity spread is 0.004 per axis, a bit wider than the surface's 0.003, so trail
            // particles fan out slightly from the projectile's path.
            AdvancedParticleProperties particleProperties = new()
            {
                HsvaColor = this.GetProjectileParticleHsva(worldIn, spellNameIn, false),
                Quantity = NatFloat.createUniform(1, 0),
                Velocity =
                    [
                        NatFloat.createUniform(velocityIn.X, 0.004f),
                        NatFloat.createUniform(velocityIn.Y, 0.004f),
                        NatFloat.createUniform(velocityIn.Z, 0.004f)
                    ],
                VelocityEvolve =
                    [
                        EvolvingNatFloat.create(EnumTransformFunction.IDENTITY, 0),
                        EvolvingNatFloat.create(EnumTransformFunction.IDENTITY, 0),
                        EvolvingNatFloat.create(EnumTransformFunction.IDENTITY, 0)
                    ],
                Size = NatFloat.createUniform(0.075f, .025f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.IDENTITY, -0.08f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.IDENTITY, -.85f),
                LifeLength = NatFloat.createUniform(0.45f, .1f),
                GravityEffect = NatFloat.createUniform(0f, 0f),
                ParticleModel = EnumParticleModel.Quad,
                VertexFlags = 255,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false,
                TerrainCollision = false
            };
            particleProperties.PosOffset[0] = NatFloat.createUniform(0, 0);
            particleProperties.PosOffset[1] = NatFloat.createUniform(0, 0);
            particleProperties.PosOffset[2] = NatFloat.createUniform(0, 0);
            particleProperties.basePos.Set(spawnPosIn.X, spawnPosIn.Y, spawnPosIn.Z);
            worldIn.SpawnParticles(particleProperties);
        }

        /// <summary>
        /// Spawns one cube-shaped fragment with the widest velocity spread (0.008) and the longest
        /// life (0.45 to 0.75 seconds). Unlike the other two spawn methods, its gravity depends on
        /// the spell.
        /// </summary>
        public void SpawnParticleEntityProjectileFragmentRM(IWorldAccessor worldIn, Vec3d spawnPosIn, Vec3f velocityIn, string spellNameIn)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }

            // Gravity is uniform with zero spread around the spell's value, so every fragment of
            // one spell falls or rises at the same rate. Spells without a listed gravity float.
            AdvancedParticleProperties particleProperties = new()
            {
                HsvaColor = this.GetProjectileParticleHsva(worldIn, spellNameIn, true),
                Quantity = NatFloat.createUniform(1, 0),
                Velocity =
                    [
                        NatFloat.createUniform(velocityIn.X, 0.008f),
                        NatFloat.createUniform(velocityIn.Y, 0.008f),
                        NatFloat.createUniform(velocityIn.Z, 0.008f)
                    ],
                VelocityEvolve =
                    [
                        EvolvingNatFloat.create(EnumTransformFunction.IDENTITY, -.015f),
                        EvolvingNatFloat.create(EnumTransformFunction.IDENTITY, -.015f),
                        EvolvingNatFloat.create(EnumTransformFunction.IDENTITY, -.015f)
                    ],
                Size = NatFloat.createUniform(0.14f, .035f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.IDENTITY, -0.16f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.IDENTITY, -.75f),
                LifeLength = NatFloat.createUniform(0.6f, .15f),
                GravityEffect = NatFloat.createUniform(this.GetProjectileFragmentGravity(spellNameIn), 0f),
                ParticleModel = EnumParticleModel.Cube,
                VertexFlags = 255,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false,
                TerrainCollision = false
            };
            particleProperties.PosOffset[0] = NatFloat.createUniform(0, 0);
            particleProperties.PosOffset[1] = NatFloat.createUniform(0, 0);
            particleProperties.PosOffset[2] = NatFloat.createUniform(0, 0);
            particleProperties.basePos.Set(spawnPosIn.X, spawnPosIn.Y, spawnPosIn.Z);
            worldIn.SpawnParticles(particleProperties);
        }

        /// <summary>
        /// Picks random RGB and alpha values for the named spell, then converts them to HSVA. When
        /// fragmentIn is true, some spells use their own ranges. Each channel uses Rand.Next(n),
        /// which returns 0 to n-1. For example, 210 + Next(45) gives 210 to 254.
        /// </summary>
        private NatFloat[] GetProjectileParticleHsva(IWorldAccessor worldIn, string spellNameIn, bool fragmentIn)
        {
            // Alpha is drawn first so every branch below shares it: 220 to 254 when fragmentIn is
            // true, 150 to 219 otherwise. The cast to int does nothing here.
            int a = (int)(fragmentIn ? 220 + worldIn.Rand.Next(35) : 150 + worldIn.Rand.Next(70));

            // Names are compared with the enum member name, which is case-sensitive. A null
            // spellNameIn throws on Equals here, so callers must pass a non-null name.
            if (spellNameIn.Equals(ESpellNames.fireball1.ToString()))
            {
                // Without fragmentIn, a fireball gets red 210 to 254, green 55 to 129 and blue 0
                // to 19. With it, red is narrowed to 240 to 254 and green raised to 120 to 179.
                int r = fragmentIn ? 240 + worldIn.Rand.Next(15) : 210 + worldIn.Rand.Next(45);
                int g = fragmentIn ? 120 + worldIn.Rand.Next(60) : 55 + worldIn.Rand.Next(75);
                int b = fragmentIn ? 5 + worldIn.Rand.Next(20) : worldIn.Rand.Next(20);
                return this.CreateProjectileHsva(r, g, b, a);
            }
            else if (spellNameIn.Equals(ESpellNames.aquaburst1.ToString()))
            {
                int r = 20 + worldIn.Rand.Next(35);
                int g = 100 + worldIn.Rand.Next(80);
                int b = 205 + worldIn.Rand.Next(50);
                return this.CreateProjectileHsva(r, g, b, a);
            }
            else if (spellNameIn.Equals(ESpellNames.aeroblast1.ToString()))
            {
                int r = 200 + worldIn.Rand.Next(55);
                int g = 215 + worldIn.Rand.Next(40);
                int b = 225 + worldIn.Rand.Next(30);
                return this.CreateProjectileHsva(r, g, b, a);
            }
            else if (spellNameIn.Equals(ESpellNames.stonefist1.ToString()))
            {
                // The fragmentIn ranges for stonefist sit lower on every channel, giving fragments
                // a darker shade than the surface and trail particles.
                int r = fragmentIn ? 100 + worldIn.Rand.Next(45) : 135 + worldIn.Rand.Next(45);
                int g = fragmentIn ? 60 + worldIn.Rand.Next(35) : 80 + worldIn.Rand.Next(35);
                int b = fragmentIn ? 20 + worldIn.Rand.Next(20) : 25 + worldIn.Rand.Next(20);
                return this.CreateProjectileHsva(r, g, b, a);
            }
            else if (spellNameIn.Equals(ESpellNames.thunderbolt1.ToString()))
            {
                int r = 235 + worldIn.Rand.Next(20);
                int g = 210 + worldIn.Rand.Next(45);
                int b = 20 + worldIn.Rand.Next(35);
                return this.CreateProjectileHsva(r, g, b, a);
            }
            else if (spellNameIn.Equals(ESpellNames.coldsnap1.ToString()))
            {
                // For coldsnap, fragmentIn lifts red from 70 to 129 up to 180 to 239, which pushes
                // fragments toward near-white.
                int r = fragmentIn ? 180 + worldIn.Rand.Next(60) : 70 + worldIn.Rand.Next(60);
                int g = fragmentIn ? 225 + worldIn.Rand.Next(30) : 190 + worldIn.Rand.Next(60);
                int b = fragmentIn ? 235 + worldIn.Rand.Next(20) : 225 + worldIn.Rand.Next(30);
                return this.CreateProjectileHsva(r, g, b, a);
            }
            else if (spellNameIn.Equals(ESpellNames.wealdburst1.ToString()))
            {
                int r = 35 + worldIn.Rand.Next(60);
                int g = 175 + worldIn.Rand.Next(70);
                int b = 45 + worldIn.Rand.Next(50);
                return this.CreateProjectileHsva(r, g, b, a);
            }
            else if (spellNameIn.Equals(ESpellNames.shadowbolt1.ToString()))
            {
                int r = fragmentIn ? 155 + worldIn.Rand.Next(65) : 90 + worldIn.Rand.Next(70);
                int g = fragmentIn ? 45 + worldIn.Rand.Next(45) : 15 + worldIn.Rand.Next(40);
                int b = fragmentIn ? 205 + worldIn.Rand.Next(50) : 145 + worldIn.Rand.Next(75);
                return this.CreateProjectileHsva(r, g, b, a);
            }

            // Names that match no known spell fall through to here. With fragmentIn, 18 percent of
            // draws take the brighter range below. Otherwise, and always when fragmentIn is false,
            // the darker range is used. The NextDouble call happens only when fragmentIn is true,
            // because && stops early.
            if (fragmentIn && worldIn.Rand.NextDouble() < 0.18)
            {
                int r = 215 + worldIn.Rand.Next(40);
                int g = 100 + worldIn.Rand.Next(60);
                int b = 15 + worldIn.Rand.Next(25);
                return this.CreateProjectileHsva(r, g, b, a);
            }
            else
            {
                int r = 115 + worldIn.Rand.Next(65);
                int g = 45 + worldIn.Rand.Next(45);
                int b = 20 + worldIn.Rand.Next(25);
                return this.CreateProjectileHsva(r, g, b, a);
            }
        }

        /// <summary>
        /// Turns one RGB sample plus alpha into the four-element HSVA array that
        /// AdvancedParticleProperties expects. Each channel is a zero-spread NatFloat, so every
        /// particle from one property set shares the same exact colour.
        /// </summary>
        private NatFloat[] CreateProjectileHsva(int rIn, int gIn, int bIn, int aIn)
        {
            // The result is read as hue, saturation and value at indices 0 to 2; alpha is appended
            // unchanged as the fourth element.
            int[] hsva = ColorUtil.RgbToHsvInts(rIn, gIn, bIn);
            return
                [
                    NatFloat.createUniform(hsva[0], 0),
                    NatFloat.createUniform(hsva[1], 0),
                    NatFloat.createUniform(hsva[2], 0),
                    NatFloat.createUniform(aIn, 0)
                ];
        }

        /// <summary>
        /// Returns the GravityEffect for fragment particles, matched by the same case-sensitive
        /// name comparison as the colour lookup. A null name throws here too.
        /// </summary>
        private float GetProjectileFragmentGravity(string spellNameIn)
        {
            if (spellNameIn.Equals(ESpellNames.fireball1.ToString()))
            {
                // A negative gravity effect makes fireball fragments rise instead of fall.
                return -0.015f;
            }
            else if (spellNameIn.Equals(ESpellNames.aquaburst1.ToString()))
            {
                return 0.01f;
            }
            else if (spellNameIn.Equals(ESpellNames.stonefist1.ToString()))
            {
                return 0.05f;
            }
            else if (spellNameIn.Equals(ESpellNames.coldsnap1.ToString()))
            {
                return 0.015f;
            }

            // Aeroblast, thunderbolt, wealdburst, shadowbolt and unknown names all return 0, so
            // their fragments keep only their initial velocity.
            return 0f;
        }
    }
}
