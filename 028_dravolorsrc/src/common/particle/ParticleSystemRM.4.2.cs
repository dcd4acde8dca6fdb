/*
 * Client-side visual effects for several blocks, emitted through Vintage Story's particle APIs.
 * Each method returns at once on the server. It then either builds particle properties itself (the
 * two mana distillery methods and the transmutation effect) or reconfigures a shared effect object
 * reached by name and hands it to the manager or the world. Because those shared objects keep
 * whatever was last written to them, flags and multipliers set by one call stay in effect for
 * later calls until they are overwritten. Six methods spawn only when `final` is true or a random
 * roll passes, and five scale their particle quantity by the reduced-particles config flag.
 */
using dravolor.src.client.particle.block.magicstation;
using dravolor.src.client.particle.block.utility;
using dravolor.src.client.particle.spelleffect;
using dravolor.src.system.enums;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.particle;

public partial class ParticleSystemRM
{
    //particle system methods
    public void SpawnParticleManaDistilleryProcessing(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, int rIn, int gIn, int bIn, int aIn)
    {
        // Particles exist only on the client, so a server-side call does nothing. The brace block
        // that follows is a plain scope that always runs on the client, not the body of this if.
        if (worldIn.Side.IsServer()) return;
        {
            // pos is the horizontal center of the block, and centerY puts the ring 0.85 above the
            // block's base.
            Vec3d pos = new Vec3d(posIn.X + 0.5, posIn.Y + 0.5, posIn.Z + 0.5);
            float centerY = posIn.Y + 0.85F;
            int r = rIn;
            int g = gIn;
            int b = bIn;
            int a = aIn;
            // HsvaColor takes hue, saturation and value, so the RGB inputs are converted here,
            // while alpha passes through unchanged. A variance of 0 gives every particle from this
            // call the same color.
            int[] rgbToHsv = ColorUtil.RgbToHsvInts(r, g, b);
            // A single props object is built per call and reused by all three spawns. The loop
            // overwrites position, velocity, velocity evolution and lifetime before each Spawn, so
            // the LifeLength of 1 ± 0.3 set here is replaced by 0.5 ± 0.05 for every spawned
            // particle.
            var props = new AdvancedParticleProperties
            {
                HsvaColor = new NatFloat[]
                {
                    NatFloat.createUniform(rgbToHsv[0], 0),
                    NatFloat.createUniform(rgbToHsv[1], 0),
                    NatFloat.createUniform(rgbToHsv[2], 0),
                    NatFloat.createUniform(a, 0)
                },
                Quantity = NatFloat.createUniform(1f, 0f),
                Size = NatFloat.createUniform(0.25f, 0.05f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05F),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
                GravityEffect = NatFloat.createUniform(0f, 0.0f),
                LifeLength = NatFloat.createUniform(1f, 0.3f),
                ParticleModel = EnumParticleModel.Quad,
                DieInAir = false,
                DieInLiquid = false,
                SelfPropelled = true,
                VertexFlags = 250
            };
            // Three particles are spawned per call. Quantity is 1 with no variance, so each Spawn
            // adds one particle.
            for (int i = 0; i < 3; i++)
            {
                // The angle is uniform in [0, 2π) and the radius lies in [0.33, 0.38), which
                // places spawns on a thin ring around the center. For example, an angle of π/2 and
                // a radius of 0.35 give startX ≈ 0 and startZ = 0.35.
                double angle = worldIn.Rand.NextDouble() * GameMath.TWOPI;
                float radius = 0.33f + 0.05f * (float)worldIn.Rand.NextDouble();
                float startX = (float)(Math.Cos(angle) * radius);
                float startZ = (float)(Math.Sin(angle) * radius);
                Vec3d spawnPos = new Vec3d(pos.X + startX, centerY, pos.Z + startZ);
                // Base horizontal direction (outward on the ring), then rotate 90° for swirling
                float dirRingX = -(float)Math.Sin(angle);
                // (-sin, cos) is the outward vector (cos, sin) turned 90° counterclockwise, so the
                // particle starts moving along the ring's tangent. At angle 0 this vector is (0,
                // 1).
                float dirRingZ = (float)Math.Cos(angle);
                // Initial upward speed a bit stronger so the particle travels up
                float upSpeed = 3.2f + 0.1f * (float)worldIn.Rand.NextDouble();
                // Swirl speed proportional to radius so motion looks consistent
                float speedMultiplier = 1.0f; // tuning coefficient
                // With the multiplier at 1, the tangential speed is radius × upSpeed. For example,
                // 0.35 × 3.25 ≈ 1.14, so wider spawns circle faster while taking the same time per
                // turn.
                float swirlSpeed = radius * (upSpeed * speedMultiplier);
                // Final initial velocity
                Vec3f vel = new Vec3f(dirRingX * swirlSpeed, upSpeed, dirRingZ * swirlSpeed);
                // pos minus spawnPos points toward the ring's center, and multiplying by -2.5
                // flips it, giving a vector of length 2.5 that points away from the center. The
                // radius is never below 0.33, so the vector being normalized is never zero.
                Vec3f attraction = new Vec3f(
                    (float)(pos.X - spawnPos.X),
                    0,
                    (float)(pos.Z - spawnPos.Z)
                ).Normalize() * -2.5f;
                // Worked case at angle 0 with radius 0.35 and upSpeed 3.25: the tangent term (0,
                // 3.25, 1.14) plus the outward term (2.5, 0, 0) gives (2.5, 3.25, 1.14).
                vel += attraction;
                props.basePos.Set(spawnPos.X, spawnPos.Y, spawnPos.Z);
                // Only the vertical component gets a spread (±0.5), so particles rise to slightly
                // different heights while the swirl stays exact.
                props.Velocity = new NatFloat[]
                {
                    NatFloat.createUniform(vel.X, 0),
                    NatFloat.createUniform(vel.Y, 0.5f),
                    NatFloat.createUniform(vel.Z, 0)
                };
                // X and Z slow down linearly over the particle's life, which gradually stops the
                // outward and swirling drift.
                props.VelocityEvolve = new EvolvingNatFloat[]
                {
                    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.1f), // X
                    EvolvingNatFloat.create(EnumTransformFunction.SMOOTHSTEP, 0.0f),  // Y
                    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.1f)  // Z
                };
                // This replaces the Y entry of the array built just above, so vertical velocity
                // evolves quadratically with factor 0.4 instead of by smoothstep.
                props.VelocityEvolve[1] = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0.4f);
                props.SelfPropelled = true;
                // This short lifetime, combined with an upward speed above 3, keeps the visible
                // trail within roughly the space just above the block.
                props.LifeLength = NatFloat.createUniform(0.5f, 0.05f);
                // With terrain collision off, particles pass through the block's own geometry
                // rather than stopping on it.
                props.TerrainCollision = false;
                // Spawn is called once per iteration with the same props object, after that
                // iteration has written its own position and velocity into it.
                manager.Spawn(props);
            }
        }
    }

    public void SpawnParticleManaDistilleryIdle(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, int rIn, int gIn, int bIn, int aIn)
    {
        if (worldIn.Side.IsServer()) return;
        {
            // The idle effect starts lower than the processing effect, at 0.66 above the block's
            // base and centered horizontally.
            Vec3d pos = new Vec3d(posIn.X + 0.5, posIn.Y + 0.66, posIn.Z + 0.5);
            // This is the radius of the disc on which idle particles appear.
            float cylinderRadius = 0.38f;
            int r = rIn;
            int g = gIn;
            int b = bIn;
            int a = aIn;
            int[] rgbToHsv = ColorUtil.RgbToHsvInts(r, g, b);
            // The properties are fixed for the call. Only Velocity and basePos change inside the
            // loop. Size shrinks linearly and opacity fades to zero over a 0.3 ± 0.1 lifetime.
            // Horizontal velocity evolves quadratically while vertical velocity evolves linearly.
            var props = new AdvancedParticleProperties
            {
                HsvaColor = new NatFloat[]
                {
                    NatFloat.createUniform(rgbToHsv[0], 0),
                    NatFloat.createUniform(rgbToHsv[1], 0),
                    NatFloat.createUniform(rgbToHsv[2], 0),
                    NatFloat.createUniform(a, 0)
                },
                Quantity = NatFloat.createUniform(1f, 0f),
                VelocityEvolve = new EvolvingNatFloat[]
                {
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f),    // X
                    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f),   // Y
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f)     // Z
                },
                Size = NatFloat.createUniform(0.35f, 0.15f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.3F),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
                LifeLength = NatFloat.createUniform(0.3f, 0.1f),
                GravityEffect = NatFloat.createUniform(0f, 0.0f),
                DieInAir = false,
                DieInLiquid = false,
                SelfPropelled = true,
                ParticleModel = EnumParticleModel.Quad,
                VertexFlags = 250,
                TerrainCollision = false
            };
            // As with the processing effect, each call spawns three single particles.
            for (int i = 0; i < 3; i++)
            {
                double angle = worldIn.Rand.NextDouble() * GameMath.TWOPI;
                // Taking the square root of a uniform value spreads points evenly over the disc's
                // area. Without it, spawns would crowd near the center. For example, a draw of
                // 0.25 gives 0.5 × 0.38 = 0.19.
                double sqrtR = cylinderRadius * Math.Sqrt(worldIn.Rand.NextDouble());
                float startX = (float)(Math.Cos(angle) * sqrtR);
                float startZ = (float)(Math.Sin(angle) * sqrtR);
                Vec3d spawnPos = new Vec3d(pos.X + startX, pos.Y, pos.Z + startZ);
                Vec3f vel = new Vec3f(0, 0.1f + 0.05f * (float)worldIn.Rand.NextDouble(), 0);
                // The vertical speed is 1.1 to 1.15, and this value is the only velocity the
                // spawned particle receives.
                float up = 1.1f + 0.05f * (float)worldIn.Rand.NextDouble();
                // Horizontal velocity is 0, so idle particles rise straight up from their spot on
                // the disc.
                props.Velocity = new NatFloat[]{
                    NatFloat.createUniform(0, 0f),
                    NatFloat.createUniform(up, 0f),
                    NatFloat.createUniform(0, 0f)
                };
                // Position is set immediately before Spawn because props is shared across the
                // iterations.
                props.basePos.Set(spawnPos.X, spawnPos.Y, spawnPos.Z);
                manager.Spawn(props);
            }
        }
    }

    public void SpawnParticleSanctumUpgradeReady1(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final)
    {
        if (worldIn.Side.IsServer()) return;
        {
            Random Random = new Random();
            // This passes about one call in five (NextDouble above 0.8), or always when final is
            // true. The same gate is used by the later shared-object methods.
            if (final || (worldIn.Rand.NextDouble() > 0.8d))
            {
                Random Random1 = worldIn.Rand;
                // Next(105) returns 0 to 104, so each color channel falls in 100 to 204 and alpha
                // falls in 220 to 254 on every burst.
                ParticleSpellEffect_BurstDown1Type1.RedColor = 100 + worldIn.Rand.Next(105);
                ParticleSpellEffect_BurstDown1Type1.GreenColor = 100 + worldIn.Rand.Next(105);
                ParticleSpellEffect_BurstDown1Type1.BlueColor = 100 + worldIn.Rand.Next(105);
                ParticleSpellEffect_BurstDown1Type1.AlphaColor = 220 + worldIn.Rand.Next(35);
                ParticleSpellEffect_BurstDown1Type1.SizeModifier = 0.5f;
                ParticleSpellEffect_BurstDown1Type1.VertexFlagsModifier = 250;
                // Unlike the other methods, this base position is the block's corner with no 0.5
                // offset. The AddPos values of 1, 0.4 and 1 follow from that corner.
                ParticleSpellEffect_BurstDown1Type1.BasePos.Set(posIn.X, posIn.Y, posIn.Z);
                ParticleSpellEffect_BurstDown1Type1.AddPos.Set(1f, 0.4f, 1f);
                ParticleSpellEffect_BurstDown1Type1.QuantityModifier = 3.0f;
                ParticleSpellEffect_BurstDown1Type1.LifeLengthModifier = 2.5f;
                // The burst is spawned through the world accessor rather than the async manager.
                // The effect values written above remain on the shared object afterwards.
                worldIn.SpawnParticles(ParticleSpellEffect_BurstDown1Type1);
            }
        }
    }

    public void SpawnParticleDuplicationArray(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn)
    {
        if (worldIn.Side.IsServer()) return;
        {
            Random Random = new Random();
            Random Random2 = new Random();
            Random Random3 = new Random();
            if (final || (worldIn.Rand.NextDouble() > 0.8d))
            {
                // Only the exact string "normal" rewrites the school flags, selecting alteration
                // alone. Any other string keeps the flags from whichever call set them last.
                // typeIn must not be null, because Equals is called on it.
                if (typeIn.Equals("normal"))
                {
                    particlePrismOfDuplicationArea.IsAlteration = true;
                    particlePrismOfDuplicationArea.IsInvocation = false;
                    particlePrismOfDuplicationArea.IsEnchantment = false;
                    particlePrismOfDuplicationArea.IsConjuration = false;
                }
                // The effect is centered on the block in X and Z and sits at its base in Y.
                particlePrismOfDuplicationArea.BasePos.Set((posIn.X + 0.5f), posIn.Y, (posIn.Z + 0.5f));
                // The X and Z offsets are each 3 × [0, 1) − 1.5, giving a range of [-1.5, 1.5).
                // For example, a draw of 0.9 gives 1.2. The Y offset is fixed at 0, which keeps
                // the jitter flat across a three-block-wide square.
                particlePrismOfDuplicationArea.AddPos.Set(((3f * (float)Random.NextDouble()) - 1.5F), 0f, ((3f * (float)Random3.NextDouble()) - 1.5f));
                // Any velocity added to the shared object by an earlier call is cleared.
                particlePrismOfDuplicationArea.AddVelocity.Set(0f, 0f, 0f);
                float QuantityMuly = 0.5f;
                if(DravoLor.config.REDUCEDPARTICLES_MODE) { QuantityMuly = 0.05f; } //To reduce particles if we have that enabled forcing 10% as long as reduce renderParticleTickDelta is also up.
                // The normal multiplier of 0.5 becomes 0.05 in reduced mode, a factor of ten
                // lower.
                particlePrismOfDuplicationArea.QuantityMul = QuantityMuly;
                manager.Spawn(particlePrismOfDuplicationArea);
            }
        }
    }

    public void SpawnParticleRiftWeaverReady(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, float lifelengthmodifierIn)
    {
        if (worldIn.Side.IsServer()) return;
        {
            Random Random = new Random();
            if (final || (worldIn.Rand.NextDouble() > 0.8d))
            {
                // The emission point is 0.8 above the block's base at its horizontal center.
                particleRiftWeaverReady.BasePos.Set((posIn.X + 0.5f), (posIn.Y + 0.8f), (posIn.Z + 0.5f));
                // The result lies in [0.18125, 0.30625). For example, a draw of 0.5 gives (0.3625
                // + 0.125) / 2 = 0.24375.
                particleRiftWeaverReady.SizeMul = (0.3625f + ((float)worldIn.Rand.NextDouble() * 0.25f)) / 2; ;
                // Each velocity component is in [-0.5, 0.5), which scatters the particles in every
                // direction.
                particleRiftWeaverReady.AddVelocity.Set(((float)(Random.NextDouble() - 0.5)), ((float)(Random.NextDouble() - 0.5)), ((float)(Random.NextDouble() - 0.5)));
                // The normal multiplier of 1.05 drops to 0.105 in reduced mode.
                float QuantityMuly = 1.05f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE) { QuantityMuly = 0.105f; } //To reduce particles if we have that enabled forcing 10% as long as reduce renderParticleTickDelta is also up.
                particleRiftWeaverReady.QuantityMul = QuantityMuly;
                // The lifetime scaling comes from the caller and is written on every spawn, so it
                // never carries over from a previous call.
                particleRiftWeaverReady.LifeLengthModifier = lifelengthmodifierIn;
                manager.Spawn(particleRiftWeaverReady);
            }
        }
    }

    public void SpawnParticleMagicWard(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn)
    {
        if (worldIn.Side.IsServer()) return;
        {
            Random Random = new Random();
            Random Random2 = new Random();
            Random Random3 = new Random();
            if (final || (worldIn.Rand.NextDouble() > 0.8d))
            {
                // typeIn is matched against the enum member names through ToString, so it must
                // equal a name exactly, with ordinal, case-sensitive string equality. Each
                // matching branch leaves at most one of the five flags true ("off" clears all of
                // them). A string that matches no name leaves the flags as the previous call left
                // them.
                if (typeIn.Equals(EOculusCorePowerStatus.off.ToString()))
                {
                    particleMagicWardArea.IsPortalOn = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceLight = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceDark = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.on.ToString()))
                {
                    particleMagicWardArea.IsPortalOn = true;
                    particleMagicWardArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceLight = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceDark = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
                {
                    particleMagicWardArea.IsPortalOn = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceNeutral = true;
                    particleMagicWardArea.IsPortalOnRequiresEssenceLight = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceDark = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
                {
                    particleMagicWardArea.IsPortalOn = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceLight = true;
                    particleMagicWardArea.IsPortalOnRequiresEssenceDark = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
                {
                    particleMagicWardArea.IsPortalOn = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceLight = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceDark = true;
                    particleMagicWardArea.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
                {
                    particleMagicWardArea.IsPortalOn = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceLight = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceDark = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceAnything = true;
                }

                // The effect is centered on the block in all three axes.
                particleMagicWardArea.BasePos.Set((posIn.X + 0.5f), (posIn.Y + 0.5f), (posIn.Z + 0.5f));
                // Each offset is in [-0.5, 0.5), so the jitter stays within the block's own cube.
                particleMagicWardArea.AddPos.Set(((float)Random.NextDouble() - 0.5f), ((float)Random2.NextDouble() - 0.5f), ((float)Random3.NextDouble() - 0.5f));
                particleMagicWardArea.AddVelocity.Set(0f, 0f, 0f);
                // This base multiplier is ten times smaller than the one for the duplication
                // effect. Reduced mode lowers it by another factor of ten, to 0.005.
                float QuantityMuly = 0.05f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE) { QuantityMuly = 0.005f; } //To reduce particles if we have that enabled forcing 10% as long as reduce renderParticleTickDelta is also up.
                particleMagicWardArea.QuantityMul = QuantityMuly;
                // The manager receives the same shared object on every call, with whatever mode
                // flags it now holds.
                manager.Spawn(particleMagicWardArea);
            }
        }
    }

    public void SpawnParticleSpellEffectsForTransmutation(IWorldAccessor worldIn, BlockPos pos, bool final)
    {
        if (worldIn.Side.IsServer()) return;
        {
            // These equal gray components produce the color passed to the constructor, and that
            // color is replaced further down.
            int colorB = 130;
            int colorG = 130;
            int colorR = 130;
            int colorA = 220;
            // Minimum and maximum position are the same point, the block's center. Velocity ranges
            // from -0.1 to 0.1 on each axis, and quantity is 1 to 1. The lifetime of 1.5, size of
            // 0.5 to 0.75 and color given here are overridden in the lines that follow.
            SimpleParticleProperties spelleffect = new SimpleParticleProperties(
            1,
            1,
            ColorUtil.ToRgba(colorA, colorR, colorG, colorB),
            new Vec3d(pos.X + 0.5, pos.Y + 0.5d, pos.Z + 0.5),
            new Vec3d(pos.X + 0.5, pos.Y + 0.5d, pos.Z + 0.5),
            new Vec3f(-0.1f, -0.1f, -0.1f),
            new Vec3f(0.1f, 0.1f, 0.1f),
            1.5f,
            0f,
            0.5f,
            0.75f,
            EnumParticleModel.Quad);
            // The lifetime becomes 1.2, and the size range shrinks to 0.05 to 0.1.
            spelleffect.LifeLength = 1.2f;
            spelleffect.GravityEffect = 0f;
            spelleffect.MinSize = 0.05f;
            spelleffect.MaxSize = 0.1f;
            // Size shrinks quadratically and opacity falls linearly to zero, so the particle fades
            // as it gets smaller.
            spelleffect.SizeEvolve = new EvolvingNatFloat(EnumTransformFunction.QUADRATIC, -1.2f);
            spelleffect.OpacityEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, -1f);
            spelleffect.Color = ColorUtil.ColorFromRgba(80, 200, 255, 220);
            // Particles keep their own velocity and ignore terrain, air and liquid, so nothing
            // ends them early.
            spelleffect.SelfPropelled = true;
            spelleffect.WithTerrainCollision = false;
            spelleffect.ShouldDieInAir = false;
            spelleffect.ShouldDieInLiquid = false;
            spelleffect.Color = ColorUtil.ColorFromRgba(80, 200, 255, 220);
            // Spawning goes through the world accessor, and the final flag does not affect this
            // effect.
            worldIn.SpawnParticles(spelleffect);
        }
    }

    public void SpawnParticleManastreamGenerator(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn)
    {
        if (worldIn.Side.IsServer()) return;
        {
            Random Random = new Random();
            Random Random2 = new Random();
            Random Random3 = new Random();
            if (final || (worldIn.Rand.NextDouble() > 0.8d))
            {
                // These branches follow the same name matching and flag rules as the ward effect,
                // applied to the generator's shared object. typeIn must be non-null and must match
                // an enum name exactly for the flags to change.
                if (typeIn.Equals(EOculusCorePowerStatus.off.ToString()))
                {
                    particleManastreamGeneratorArea.IsPortalOn = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceLight = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceDark = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.on.ToString()))
                {
                    particleManastreamGeneratorArea.IsPortalOn = true;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceLight = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceDark = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
                {
                    particleManastreamGeneratorArea.IsPortalOn = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceNeutral = true;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceLight = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceDark = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
                {
                    particleManastreamGeneratorArea.IsPortalOn = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceLight = true;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceDark = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
                {
                    particleManastreamGeneratorArea.IsPortalOn = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceLight = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceDark = true;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
                {
                    particleManastreamGeneratorArea.IsPortalOn = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceLight = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceDark = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceAnything = true;
                }

                // The generator effect is placed at the block's center.
                particleManastreamGeneratorArea.BasePos.Set((posIn.X + 0.5f), (posIn.Y + 0.5f), (posIn.Z + 0.5f));
                // Each axis gets an independent jitter in [-0.5, 0.5).
                particleManastreamGeneratorArea.AddPos.Set(((float)Random.NextDouble() - 0.5f), ((float)Random2.NextDouble() - 0.5f), ((float)Random3.NextDouble() - 0.5f));
                particleManastreamGeneratorArea.AddVelocity.Set(0f, 0f, 0f);
                // The quantity is 0.05 normally and 0.005 in reduced mode.
                float QuantityMuly = 0.05f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE) { QuantityMuly = 0.005f; } //To reduce particles if we have that enabled forcing 10% as long as reduce renderParticleTickDelta is also up.
                particleManastreamGeneratorArea.QuantityMul = QuantityMuly;
                // The shared object is handed to the manager after its flags, position and
                // multiplier have been rewritten.
                manager.Spawn(particleManastreamGeneratorArea);
            }
        }
    }


    public void SpawnParticleOculusPortal(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn)
    {
        if (worldIn.Side.IsServer()) return;
        {
            Random Random = new Random();
            Random Random2 = new Random();
            Random Random3 = new Random();
            if (final || (worldIn.Rand.NextDouble() > 0.8d))
            {
                // This is the same power-status matching once more, now writing the flags of the
                // portal's shared object. When typeIn matches no branch, the portal keeps its last
                // mode.
                if (typeIn.Equals(EOculusCorePowerStatus.off.ToString()))
                {
                    particleOculusPortalArea.IsPortalOn = false;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.on.ToString()))
                {
                    particleOculusPortalArea.IsPortalOn = true;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
                {
                    particleOculusPortalArea.IsPortalOn = false;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = true;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
                {
                    particleOculusPortalArea.IsPortalOn = false;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceLight = true;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
                {
                    particleOculusPortalArea.IsPortalOn = false;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceDark = true;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
                {
                    particleOculusPortalArea.IsPortalOn = false;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                    particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = true;
                }

                // The portal effect is emitted at the block's center.
                particleOculusPortalArea.BasePos.Set((posIn.X + 0.5f), (posIn.Y + 0.5f), (posIn.Z + 0.5f));
                // The offsets stay within half a block of the center on every axis.
                particleOculusPortalArea.AddPos.Set(((float)Random.NextDouble() - 0.5f), ((float)Random2.NextDouble() - 0.5f), ((float)Random3.NextDouble() - 0.5f));
                particleOculusPortalArea.AddVelocity.Set(0f, 0f, 0f);
                // The quantity settings match the ward and generator effects: 0.05 normally and
                // 0.005 in reduced mode.
                float QuantityMuly = 0.05f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE) { QuantityMuly = 0.005f; } //To reduce particles if we have that enabled forcing 10% as long as reduce renderParticleTickDelta is also up.
                particleOculusPortalArea.QuantityMul = QuantityMuly;
                // This spawns the reconfigured portal effect. The flags written above stay on the
                // object for the next call.
                manager.Spawn(particleOculusPortalArea);
            }
        }
    }

}
