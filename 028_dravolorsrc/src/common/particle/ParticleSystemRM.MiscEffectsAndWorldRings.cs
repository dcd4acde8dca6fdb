/*
 * Builds and spawns client-side particle effects: a mirrored pair of feathered wings placed from
 * an entity's position and yaw, a single sparkle at a block centre, portal and plant-growth
 * particle clouds handed to an async particle manager, and particles that orbit an entity in
 * rings. Every public spawn method does nothing when the world side is the server. The ring
 * helpers reuse particle property objects and angle counters held as fields, so each call moves a
 * ring one step and the last colour, size, position and modifiers stay on those objects until the
 * next call. The four single-ring helpers also share one spawn-throttle counter, oneSecAccum.
 */
using dravolor.src.client.particle.block.magicstation;
using dravolor.src.client.particle.block.utility;
using dravolor.src.client.particle.spelleffect.buff;
using dravolor.src.system.enums;
using System;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.particle
{
    public partial class ParticleSystemRM
    {
        /// <summary>
        /// Draws both wings as a grid of single-particle spawns around a point derived from the
        /// entity's position and yaw, recomputed on every call. Particles live 0.05 with no
        /// variance, so the shape is only briefly visible per call. `final` picks the denser
        /// layout: 6 segments × 8 slices × 2 sides = 96 spawns, against 7 × 3 × 2 = 42 otherwise.
        /// </summary>
        public void TrySpawnParticleYellowWings(IWorldAccessor worldIn, Entity entityIn, bool final)
        {
            //wont run on server
            if (worldIn.Side.IsServer())
            {
            }
            else
            {
                //pos
                Vec3d position = entityIn.Pos.XYZ.AddCopy(0, 1.15, 0);

                // One properties object is reused for every spawn in the loops, and only basePos
                // and Size.avg change between spawns. Quantity is fixed at 1, Y velocity is
                // 0.015±0.005 for a slight upward drift, and size and opacity fall linearly over
                // the particle's life.
                AdvancedParticleProperties particleYellowWings = new AdvancedParticleProperties
                {
                    Quantity = NatFloat.createUniform(1f, 0f),
                    Velocity = new NatFloat[]
                    {
                        NatFloat.createUniform(0f, 0f),
                        NatFloat.createUniform(0.015f, 0.005f),
                        NatFloat.createUniform(0f, 0f)
                    },
                    VelocityEvolve = new EvolvingNatFloat[]
                    {
                        EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0f),
                        EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0f),
                        EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0f)
                    },
                    Size = NatFloat.createUniform(0.3f, 0.025f),
                    SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.01f),
                    OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
                    VertexFlags = 250,
                    GravityEffect = NatFloat.createUniform(0f, 0f),
                    LifeLength = NatFloat.createUniform(0.05f, 0f),
                    ParticleModel = EnumParticleModel.Quad,
                    SelfPropelled = true,
                    DieInLiquid = false,
                    DieInAir = false,
                    TerrainCollision = false
                };
                // Zero variance on every position offset places each particle exactly at basePos,
                // which keeps the wing outline from scattering.
                particleYellowWings.PosOffset[0].var = 0f;
                particleYellowWings.PosOffset[1].var = 0f;
                particleYellowWings.PosOffset[2].var = 0f;

                // Each colour channel is 180 to 249 (Next(70) returns 0 to 69) and alpha is 200 to
                // 254. They are rolled once per call, so all particles of one wing pair share a
                // pale colour that changes from call to call.
                var colorRed = 180 + worldIn.Rand.Next(70);
                var colorGreen = 180 + worldIn.Rand.Next(70);
                var colorBlue = 180 + worldIn.Rand.Next(70);
                var colorAlpha = 200 + worldIn.Rand.Next(55);
                // AdvancedParticleProperties takes colour as HSVA, so RGB is converted here;
                // variance 0 keeps the colour fixed within the call.
                var colorHSV = ColorUtil.RgbToHsvInts(colorRed, colorGreen, colorBlue);
                particleYellowWings.HsvaColor = new NatFloat[]
                {
                    NatFloat.createUniform(colorHSV[0], 0f),
                    NatFloat.createUniform(colorHSV[1], 0f),
                    NatFloat.createUniform(colorHSV[2], 0f),
                    NatFloat.createUniform(colorAlpha, 0f)
                };

                //condition
                double yaw = entityIn.Pos.Yaw;

                //sin and cosine are flipped intentionally
                double offsetX = -Math.Sin(yaw);
                // (offsetX, offsetZ) is a horizontal unit vector from yaw; at yaw 0 it is (0, −1),
                // pointing toward −Z.
                double offsetZ = -Math.Cos(yaw);

                //x z
                double sideX = Math.Cos(yaw);
                // (sideX, sideZ) is perpendicular to the direction vector: at yaw 0 it is (1, 0),
                // so the two sideDir values put the wings on opposite sides along X.
                double sideZ = -Math.Sin(yaw);

                //center and forward offset
                double armOffset = 0.35;
                // The wing root moves 0.35 along the direction vector before any side offset is
                // added.
                position.X += offsetX * armOffset;
                position.Z += offsetZ * armOffset;

                //order
                int featherSegments = final ? 6 : 7;
                // Switching to final trades one segment for more slices per segment, 6×8 instead
                // of 7×3 per wing.
                int slicesPerSegment = final ? 8 : 3;
                
                //spawn both
                for (int sideDir = -1; sideDir <= 1; sideDir += 2)
                {
                    // sideDir takes only −1 and +1 (step 2), which mirrors the wing across the
                    // entity.
                    for (int segment = 0; segment < featherSegments; segment++)
                    {
                        // t runs 0 to 1 across segments; Max(…, 1) prevents a division by zero if
                        // the count were 1. With 6 segments t is 0, 0.2, 0.4, 0.6, 0.8, 1.
                        float t = (float)segment / Math.Max(featherSegments - 1, 1);
                        // Extra outward reach of this segment: 0.7 at t = 0, falling to 0.45 at t
                        // = 1.
                        float lift = 0.45f + (1f - t) * 0.25f;
                        // Base height of this segment: 0.35 at t = 0, falling to 0.03 at t = 1, so
                        // later segments sit lower.
                        float backDrop = 0.35f - t * 0.32f;

                        //position calc
                        for (int slice = 0; slice < slicesPerSegment; slice++)
                        {
                            // sliceT runs 0 to 1 from the root of the segment to its tip, with the
                            // same divide-by-zero guard.
                            float sliceT = (float)slice / Math.Max(slicesPerSegment - 1, 1);
                            // Distance out from the root line; for t = 0 and sliceT = 1 it is 0.16
                            // + 0 + 0.7 = 0.86.
                            float span = 0.16f + t * 0.1f + sliceT * lift;
                            // Grows with the square of sliceT, so tips are pulled up to 0.2 along
                            // the direction vector while roots stay put.
                            float lateralBend = sliceT * sliceT * 0.2f;
                            // Tip droop, also quadratic in sliceT: 0.2 at t = 0 and 0.4 at t = 1
                            // for the last slice.
                            float tipBend = sliceT * sliceT * (0.2f + t * 0.2f);
                            // For t = 1 and sliceT = 1: 0.03 + 0.18 − 0.4 = −0.19, so the last tip
                            // dips below the anchor; for t = 0 and sliceT = 1: 0.35 + 0.18 − 0.2 =
                            // 0.33.
                            float verticalOffset = backDrop + sliceT * 0.18f - tipBend;

                            // Only the perpendicular component is mirrored by sideDir; the bend
                            // along the direction vector is the same for both wings.
                            double lateral = span * sideDir;
                            double offsetX2 = sideX * lateral + offsetX * lateralBend;
                            double offsetZ2 = sideZ * lateral + offsetZ * lateralBend;

                            // Overwrites basePos on the shared object; the spawn below uses the
                            // values set here.
                            particleYellowWings.basePos.Set(
                                position.X + offsetX2,
                                position.Y + verticalOffset,
                                position.Z + offsetZ2);

                            // The tip slice of each segment is drawn smaller (0.17) than the
                            // others (0.21).
                            if (slice == slicesPerSegment - 1)
                            {
                                particleYellowWings.Size.avg = 0.17f;
                            } 
                            else
                            {
                                // Size.avg persists on the reused object, so this reset is needed;
                                // without it every slice after the first tip would stay at 0.17.
                                particleYellowWings.Size.avg = 0.21f;
                            }

                            // Emits one particle, since Quantity is fixed at 1.
                            worldIn.SpawnParticles(particleYellowWings);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Emits one sparkle at the centre of the block at pos, with a random velocity of up to 0.1
        /// on each axis; on the server side nothing happens.
        /// </summary>
        public void SpawnParticleSpellEffectsForTransmutation(IWorldAccessor worldIn, BlockPos pos, bool final)
        {
            //wont run on server
            if (worldIn.Side.IsServer())
            {
            }
            else
            {
                // These grey values only feed the constructor colour, which the later assignments
                // replace.
                int colorRedTemp = 130;
                int colorGreenTemp = 130;
                int colorBlueTemp = 130;
                int colorAlphaTemp = 220;

                // --- Custom particle: subtle cyan sparkle around pad ---
                SimpleParticleProperties sparkleUp = new SimpleParticleProperties(
                    minQuantity: 1f,
                    maxQuantity: 1f,
                    color: ColorUtil.ToRgba(colorAlphaTemp, colorRedTemp, colorGreenTemp, colorBlueTemp),
                    minPos: new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), // middle of pad block
                    maxPos: new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5),
                    minVelocity: new Vec3f(-0.1f, -0.1f, -0.1f),
                    maxVelocity: new Vec3f(0.1f, 0.1f, 0.1f),
                    lifeLength: 1.5f,
                    gravityEffect: 0f,
                    minSize: 0.5f,
                    maxSize: 0.75f,
                    model: EnumParticleModel.Quad
                );

                // The assignments below override constructor values: lifetime 1.5 becomes 1.2 and
                // the size range 0.5–0.75 becomes 0.05–0.1.
                sparkleUp.LifeLength = 1.2f;
                sparkleUp.GravityEffect = 0.0f;
                sparkleUp.MinSize = 0.05f;
                sparkleUp.MaxSize = 0.1f;
                // The progressive shrink combined with the linear fade makes the sparkle vanish
                // over its life.
                sparkleUp.SizeEvolve = new EvolvingNatFloat(EnumTransformFunction.PROGRESSIVE, -1.2f);
                sparkleUp.OpacityEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, -1f);
                // ColorFromRgba takes channels as r, g, b, a, unlike ToRgba in the constructor,
                // which takes a, r, g, b.
                sparkleUp.Color = ColorUtil.ColorFromRgba(80, 200, 255, 220); // cyan-blue
                // With terrain collision off and no death in air or liquid, the sparkle keeps
                // moving through blocks and fluids until its lifetime ends.
                sparkleUp.SelfPropelled = true;
                sparkleUp.WithTerrainCollision = false;
                sparkleUp.ShouldDieInAir = false;
                sparkleUp.ShouldDieInLiquid = false;
                sparkleUp.VertexFlags = 250; // subtle glow effect
                sparkleUp.Color = ColorUtil.ColorFromRgba(80, 200, 255, 220);

                // minQuantity and maxQuantity are both 1, so exactly one particle is spawned.
                worldIn.SpawnParticles(sparkleUp);
            }
        }

        #region Custom Particle Logic - Stone Crucible Portal
        /// <summary>
        /// Final calls always spawn; other calls go ahead only when Rand.NextDouble() exceeds 0.8,
        /// about one call in five. typeIn sets the mode flags on the shared
        /// particleOculusPortalArea, then the same object is repositioned and handed to the async
        /// manager.
        /// </summary>
        public void SpawnParticleCruciblePortal(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn)
        {
            //wont run on server
            if (worldIn.Side.IsServer())
            {
            }
            else
            {
                // Three separate Random instances supply the x, y and z position jitter below.
                var rx = new Random();
                var ry = new Random();
                var rz = new Random();
                if (final || (worldIn.Rand.NextDouble() > 0.8))
                {
                    // typeIn is compared with enum member names as strings, so it must equal an
                    // EOculusCorePowerStatus value's ToString() exactly, including case. If it
                    // matches no name, no branch runs and the flags keep whatever the previous
                    // call left on the shared object.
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
                        // on is the only status that sets IsPortalOn; each essence status sets
                        // only its own flag and leaves IsPortalOn false.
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

                    // Centre of the block at posIn.
                    particleOculusPortalArea.BasePos.Set( posIn.X + 0.5f, posIn.Y + 0.5f, posIn.Z + 0.5f);
                    // Each axis gets an added position in [−0.5, 0.5), which spreads particles
                    // over one block width around the centre.
                    particleOculusPortalArea.AddPos.Set((float)rx.NextDouble() - 0.5f, (float)ry.NextDouble() - 0.5f, (float)rz.NextDouble() - 0.5f);
                    // Zeroed on every call, so the shared object carries no added velocity into
                    // this spawn.
                    particleOculusPortalArea.AddVelocity.Set(0f, 0f, 0f);
                    // 0.05 normally and 0.005 in reduced mode, ten times fewer particles.
                    float particleQuantityReduction = 0.05f;
                    if (DravoLor.config.REDUCEDPARTICLES_MODE)
                    {
                        particleQuantityReduction = 0.005f;
                    }
                    particleOculusPortalArea.QuantityMul = particleQuantityReduction;
                    // Spawned through the async manager, unlike the wing, sparkle and ring
                    // effects, which use worldIn.SpawnParticles.
                    manager.Spawn(particleOculusPortalArea);
                }
            }
        }
        #endregion

        #region Custom Particle Logic - Riftbloom Fast Growing
        /// <summary>
        /// Same throttle as the portal: final always spawns, otherwise about 20% of calls do.
        /// Particles start at the bottom centre of the block and spread by random added velocity.
        /// </summary>
        public void SpawnParticleRiftbloomFastGrowing(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final)
        {
            //wont run on server
            if (worldIn.Side.IsServer())
            {
            }
            else
            {
                var rx = new Random();
                var ry = new Random();
                var rz = new Random();
                if (final || (worldIn.Rand.NextDouble() > 0.8))
                {
                    // Y has no 0.5 offset, so particles start on the block's lower face rather
                    // than at its centre.
                    particleRiftbloomFastGrowingArea.BasePos.Set(
                    posIn.X + 0.5f, 
                    posIn.Y+ 0f, 
                    posIn.Z + 0.5f);
                    // Position spread is only 0.1 on Y and none horizontally.
                    particleRiftbloomFastGrowingArea.AddPos.Set(0, 0.1, 0);
                    // Per-axis velocity jitter in [−0.5, 0.5) is what spreads the cloud sideways,
                    // since the position spread is vertical only.
                    particleRiftbloomFastGrowingArea.AddVelocity.Set((float)rx.NextDouble() - 0.5f, (float)ry.NextDouble() - 0.5f, (float)rz.NextDouble() - 0.5f);

                    // 0.5 normally and 0.05 in reduced mode; both are ten times the portal's
                    // multipliers.
                    float particleQuantityReduction = 0.5f;
                    if (DravoLor.config.REDUCEDPARTICLES_MODE)
                    {
                        particleQuantityReduction = 0.05f;
                    }
                    particleRiftbloomFastGrowingArea.QuantityMul = particleQuantityReduction;
                    // The same object is reused on every call, so every field set above is
                    // overwritten each time.
                    manager.Spawn(particleRiftbloomFastGrowingArea);
                }
            }
        }
        #endregion
        #region Helper Methods - ParticleSpellEffectCustomRing
        /// <summary>
        /// The caller owns both particle objects and both angle counters, which come in by ref, so
        /// one call advances each counter by one. Both particles are spawned on every call.
        /// </summary>
        protected void GenerateRotatingRingAtPosition(IWorldAccessor worldIn, Vec3d posIn, ParticleSpellEffectCustomRing particle1In, ParticleSpellEffectCustomRing particle2In, string colorIn, float radiusIn, float yOffsetIn, float sizeIn, float quantityIn, float lifeLengthIn, int vertexFlagIn, double rotationSpeedIn, ref float counter1In, ref float counter2In)
        {
            // generate the particle colored
            SetColor_ParticleSpellEffectCustom(worldIn, particle1In, colorIn);
            // Colour, size and vertex flag are written onto the passed objects and stay on them
            // after the call.
            SetSize_ParticleSpellEffectCustom(particle1In, sizeIn);
            SetVertexFlag_ParticleSpellEffect(particle1In, vertexFlagIn);

            // generate the particle colored
            SetColor_ParticleSpellEffectCustom(worldIn, particle2In, colorIn);
            SetSize_ParticleSpellEffectCustom(particle2In, sizeIn);
            SetVertexFlag_ParticleSpellEffect(particle2In, vertexFlagIn);

            // use counters
            var angle1 = counter1In++ * rotationSpeedIn;
            // Particle 2 uses negated sine and cosine, so with equal counters it sits
            // diametrically opposite particle 1 on the circle of radiusIn.
            var angle2 = counter2In++ * rotationSpeedIn;

            // particle 1
            particle1In.BasePos.Set(posIn.X + Math.Sin(angle1) * radiusIn,
                        posIn.Y + yOffsetIn,
                        posIn.Z + Math.Cos(angle1) * radiusIn);
            // Quantity and lifetime modifiers are set the same way on both particles.
            particle1In.QuantityModifier = quantityIn;
            particle1In.LifeLengthModifier = lifeLengthIn;

            // particle 2
            particle2In.BasePos.Set(posIn.X - Math.Sin(angle2) * radiusIn,
                        posIn.Y + yOffsetIn,
                        posIn.Z - Math.Cos(angle2) * radiusIn);
            particle2In.QuantityModifier = quantityIn;
            particle2In.LifeLengthModifier = lifeLengthIn;

            // spawn both particles
            worldIn.SpawnParticles(particle1In);
            worldIn.SpawnParticles(particle2In);
        }
        /// <summary>
        /// Spins two particles on a circle at the entity's Y. The random terms are multiplied by
        /// zero, so radiusx is 0.7, height is 0 and the radius is √(0.49 + 0) = 0.7. Uses its own
        /// Type1 objects and counters.
        /// </summary>
        protected void GenerateSolidRingType1(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
        {
            // values
            EntityPos entityPos = entityIn.Pos;
            Random rand = worldIn.Rand;

            // pk values
            float x = 0.7f;
            float xint = 0;
            float h = 0;
            float z = 0;

            // xint and h are 0, so these random draws add nothing while those values stand.
            float radiusx = x + (float)(rand.NextDouble() * xint);
            float height = z + (float)(rand.NextDouble() * h);

            // generate the particle colored
            SetColor_ParticleSpellEffectCustom(worldIn, ParticleSpellEffect_SolidRing1Type1, colorIn);
            SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_SolidRing1Type1, sizeIn);
            SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_SolidRing1Type1, vertexflagIn);

            // generate the particle colored
            SetColor_ParticleSpellEffectCustom(worldIn, ParticleSpellEffect_SolidRing2Type1, colorIn);
            SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_SolidRing2Type1, sizeIn);
            SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_SolidRing2Type1, vertexflagIn);

            // determine radius
            var angle1 = counter_SolidRing1Type1++ * 20;
            // The angle steps 20 rad per call, about 1.15 rad (66°) after full turns are removed,
            // so successive particles land spread around the circle rather than tracing a smooth
            // arc.
            var angle2 = counter_SolidRing2Type1++ * 20;

            // Always 0.7 while xint, h and z stay 0.
            var radius = Math.Sqrt(radiusx * radiusx + height * height);

            //first
            ParticleSpellEffect_SolidRing1Type1.BasePos.Set(entityPos.X + Math.Sin(angle1) * radius,
                        entityPos.Y,
                        entityPos.Z + Math.Cos(angle1) * radius);
            // This variant applies no Y offset; both particles spawn at the entity's Y.
            ParticleSpellEffect_SolidRing1Type1.QuantityModifier = quantityIn;
            ParticleSpellEffect_SolidRing1Type1.LifeLengthModifier = lifelengthIn;

            //second
            ParticleSpellEffect_SolidRing2Type1.BasePos.Set(entityPos.X - Math.Sin(angle2) * radius,
                        entityPos.Y,
                        entityPos.Z - Math.Cos(angle2) * radius);
            ParticleSpellEffect_SolidRing2Type1.QuantityModifier = quantityIn;
            ParticleSpellEffect_SolidRing2Type1.LifeLengthModifier = lifelengthIn;

            //spawn both particles
            worldIn.SpawnParticles(ParticleSpellEffect_SolidRing1Type1);
            // Both ring particles are spawned on every call, with no throttle.
            worldIn.SpawnParticles(ParticleSpellEffect_SolidRing2Type1);
        }
        /// <summary>
        /// Same as GenerateSolidRingType1 but on the Type2 objects and counters, so two rings with
        /// different colour or size can run at once without overwriting each other's state.
        /// </summary>
        protected void GenerateSolidRingType2(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
        {
            // values
            EntityPos entityPos = entityIn.Pos;
            Random rand = worldIn.Rand;

            // pk values
            float x = 0.7f;
            float xint = 0;
            float h = 0;
            float z = 0;

            float radiusx = x + (float)(rand.NextDouble() * xint);
            float height = z + (float)(rand.NextDouble() * h);

            // generate the particle colored
            SetColor_ParticleSpellEffectCustom(worldIn, ParticleSpellEffect_SolidRing1Type2, colorIn);
            SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_SolidRing1Type2, sizeIn);
            SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_SolidRing1Type2, vertexflagIn);

            // generate the particle colored
            SetColor_ParticleSpellEffectCustom(worldIn, ParticleSpellEffect_SolidRing2Type2, colorIn);
            SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_SolidRing2Type2, sizeIn);
            SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_SolidRing2Type2, vertexflagIn);

            // determine radius
            var angle1 = counter_SolidRing1Type2++ * 20;
            // Same 20 rad step, applied to the Type2 counters.
            var angle2 = counter_SolidRing2Type2++ * 20;

            var radius = Math.Sqrt(radiusx * radiusx + height * height);

            //first
            ParticleSpellEffect_SolidRing1Type2.BasePos.Set(entityPos.X + Math.Sin(angle1) * radius,
                        entityPos.Y,
                        entityPos.Z + Math.Cos(angle1) * radius);
            ParticleSpellEffect_SolidRing1Type2.QuantityModifier = quantityIn;
            ParticleSpellEffect_SolidRing1Type2.LifeLengthModifier = lifelengthIn;

            //second
            ParticleSpellEffect_SolidRing2Type2.BasePos.Set(entityPos.X - Math.Sin(angle2) * radius,
                        entityPos.Y,
                        entityPos.Z - Math.Cos(angle2) * radius);
            ParticleSpellEffect_SolidRing2Type2.QuantityModifier = quantityIn;
            ParticleSpellEffect_SolidRing2Type2.LifeLengthModifier = lifelengthIn;

            //spawn both particles
            worldIn.SpawnParticles(ParticleSpellEffect_SolidRing1Type2);
            worldIn.SpawnParticles(ParticleSpellEffect_SolidRing2Type2);
        }

        /// <summary>
        /// Orbits one particle at radius 0.7, yoffsetIn above the entity. The angle advances 0.1
        /// rad per call, so a full turn takes about 63 calls (2π / 0.1 ≈ 62.8).
        /// </summary>
        protected void GenerateSingleRotatingRingType1(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn, double yoffsetIn)
        {
            // values
            EntityPos entityPos = entityIn.Pos;
            Random rand = worldIn.Rand;

            // pk values
            float x = 0.7f;
            float xint = 0;
            float h = 0;
            float z = 0;

            float radiusx = x + (float)(rand.NextDouble() * xint);
            float height = z + (float)(rand.NextDouble() * h);

            // generate the particle colored
            SetColor_ParticleSpellEffectCustom(worldIn, ParticleSpellEffect_SingleRotatingRing1Type1, colorIn);
            SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_SingleRotatingRing1Type1, sizeIn);
            SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_SingleRotatingRing1Type1, vertexflagIn);

            // determine radius
            var angle1 = counter_SingleRotatingRing1Type1++ * 0.1f;

            // Always 0.7 here as well; a 0.1 rad step moves the particle about 0.07 along the
            // circle per call.
            var radius = Math.Sqrt(radiusx * radiusx + height * height);

            //first
            ParticleSpellEffect_SingleRotatingRing1Type1.BasePos.Set(entityPos.X + Math.Sin(angle1) * radius,
                        entityPos.Y + yoffsetIn,
                        entityPos.Z + Math.Cos(angle1) * radius);
            ParticleSpellEffect_SingleRotatingRing1Type1.QuantityModifier = quantityIn;
            ParticleSpellEffect_SingleRotatingRing1Type1.LifeLengthModifier = lifelengthIn;

            // Throttle: when called alone, oneSecAccum goes to 1 (no spawn), then 2 (spawn, reset
            // to 0), so every second call spawns. The angle still advances on skipped calls, so
            // spawned particles sit 0.2 rad apart. The counter is shared with the other single and
            // reverse ring methods, so calling several of them interleaves which one spawns.
            oneSecAccum++;
            if(oneSecAccum > 1)
            {
                oneSecAccum = 0;

                //spawn particle
                worldIn.SpawnParticles(ParticleSpellEffect_SingleRotatingRing1Type1);
            }
        }
        /// <summary>
        /// Same as GenerateSingleRotatingRingType1 but on the Type2 object and counter, so it can
        /// run alongside Type1 with a different colour or size.
        /// </summary>
        protected void GenerateSingleRotatingRingType2(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn, double yoffsetIn)
        {
            // values
            EntityPos entityPos = entityIn.Pos;
            Random rand = worldIn.Rand;

            // pk values
            float x = 0.7f;
            float xint = 0;
            float h = 0;
            float z = 0;

            float radiusx = x + (float)(rand.NextDouble() * xint);
            float height = z + (float)(rand.NextDouble() * h);

            // generate the particle colored
            SetColor_ParticleSpellEffectCustom(worldIn, ParticleSpellEffect_SingleRotatingRing1Type2, colorIn);
            SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_SingleRotatingRing1Type2, sizeIn);
            SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_SingleRotatingRing1Type2, vertexflagIn);

            // determine radius
            var angle1 = counter_SingleRotatingRing1Type2++ * 0.1f;

            var radius = Math.Sqrt(radiusx * radiusx + height * height);

            //first
            ParticleSpellEffect_SingleRotatingRing1Type2.BasePos.Set(entityPos.X + Math.Sin(angle1) * radius,
                        entityPos.Y + yoffsetIn,
                        entityPos.Z + Math.Cos(angle1) * radius);
            ParticleSpellEffect_SingleRotatingRing1Type2.QuantityModifier = quantityIn;
            ParticleSpellEffect_SingleRotatingRing1Type2.LifeLengthModifier = lifelengthIn;

            // Shares oneSecAccum with the other single-ring methods, as in Type1.
            oneSecAccum++;
            if (oneSecAccum > 1)
            {
                oneSecAccum = 0;

                //spawn particle
                worldIn.SpawnParticles(ParticleSpellEffect_SingleRotatingRing1Type2);
            }
        }

        /// <summary>
        /// Mirrors GenerateSingleRotatingRingType1 with the angle negated: counter 5 gives −0.5
        /// rad, so the particle orbits the other way.
        /// </summary>
        protected void GenerateSingleReverseRotatingRingType1(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn, double yoffsetIn)
        {
            // values
            EntityPos entityPos = entityIn.Pos;
            Random rand = worldIn.Rand;

            // pk values
            float x = 0.7f;
            float xint = 0;
            float h = 0;
            float z = 0;

            float radiusx = x + (float)(rand.NextDouble() * xint);
            float height = z + (float)(rand.NextDouble() * h);

            // generate the particle colored
            SetColor_ParticleSpellEffectCustom(worldIn, ParticleSpellEffect_ReverseRotatingRing1Type1, colorIn);
            SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_ReverseRotatingRing1Type1, sizeIn);
            SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_ReverseRotatingRing1Type1, vertexflagIn);

            // determine radius
            var angle1 =- counter_ReverseRotatingRing1Type1++ * 0.1f;
            var angle2 = -counter_ReverseRotatingRing2Type1++ * 0.1f;

            // With the angle negated, sine changes sign and cosine does not, so X is mirrored
            // while Z follows the same cosine; this reverses the direction of the orbit.
            var radius = Math.Sqrt(radiusx * radiusx + height * height);

            //first
            ParticleSpellEffect_ReverseRotatingRing1Type1.BasePos.Set(entityPos.X + Math.Sin(angle1) * radius,
                        entityPos.Y + yoffsetIn,
                        entityPos.Z + Math.Cos(angle1) * radius);
            ParticleSpellEffect_ReverseRotatingRing1Type1.QuantityModifier = quantityIn;
            ParticleSpellEffect_ReverseRotatingRing1Type1.LifeLengthModifier = lifelengthIn;

            // The same every-second-call throttle, on the counter shared with the forward rings.
            oneSecAccum++;
            if (oneSecAccum > 1)
            {
                oneSecAccum = 0;

                //spawn particle
                worldIn.SpawnParticles(ParticleSpellEffect_ReverseRotatingRing1Type1);
            }
        }
        /// <summary>
        /// Reverse orbit on the Type2 object and counter; otherwise identical to
        /// GenerateSingleReverseRotatingRingType1.
        /// </summary>
        protected void GenerateSingleReverseRotatingRingType2(IWorldAccessor worldIn, Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn, double yoffsetIn)
        {
            // values
            EntityPos entityPos = entityIn.Pos;
            Random rand = worldIn.Rand;

            // pk values
            float x = 0.7f;
            float xint = 0;
            float h = 0;
            float z = 0;

            float radiusx = x + (float)(rand.NextDouble() * xint);
            float height = z + (float)(rand.NextDouble() * h);

            // generate the particle colored
            SetColor_ParticleSpellEffectCustom(worldIn, ParticleSpellEffect_ReverseRotatingRing1Type2, colorIn);
            SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_ReverseRotatingRing1Type2, sizeIn);
            SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_ReverseRotatingRing1Type2, vertexflagIn);

            // determine radius
            var angle1 = -counter_ReverseRotatingRing1Type2++ * 0.1f;
            var angle2 = -counter_ReverseRotatingRing2Type2++ * 0.1f;

            var radius = Math.Sqrt(radiusx * radiusx + height * height);

            //first
            ParticleSpellEffect_ReverseRotatingRing1Type2.BasePos.Set(entityPos.X + Math.Sin(angle1) * radius,
                        entityPos.Y + yoffsetIn,
                        entityPos.Z + Math.Cos(angle1) * radius);
            ParticleSpellEffect_ReverseRotatingRing1Type2.QuantityModifier = quantityIn;
            ParticleSpellEffect_ReverseRotatingRing1Type2.LifeLengthModifier = lifelengthIn;

            // Also advances the shared oneSecAccum, so it interleaves with the other three
            // single-ring methods.
            oneSecAccum++;
            if (oneSecAccum > 1)
            {
                oneSecAccum = 0;

                //spawn particle
                worldIn.SpawnParticles(ParticleSpellEffect_ReverseRotatingRing1Type2);
            }
        }
        #endregion
    }
}
