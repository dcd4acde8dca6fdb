/*
 * Deals rust-element damage to a looked-at living entity and restores part of the caster's
 * temporal stability. OnCastStep draws a selection sphere on the target each tick. OnCastStop
 * re-traces the target, and on the server it computes modified damage and stats and applies the
 * damage if CanDamageTarget allows it. It then raises temporal stability when the world enables it
 * and the value is below 1, and charges mana. Dead or missing targets produce failure messages on
 * either side. TrySpawnParticlesEntityCompletionSphereJudgement draws a downward burst from a
 * half-sphere above a position and does work only on the client.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.incantation
{
    public class Siphon2 : SpellBase
    {
        public Siphon2() : base(nameof(ESpellNames.siphon2))
        {
            Tier = 3;
            EssenceType = nameof(ESpellEssenceType.neutral);
            School = nameof(ESpellSchool.incantation);

            ManaCost = DravoLor.configSpell.SIPHON2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SIPHON2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.SIPHON2_BASE_DAMAGE;
            Stats = DravoLor.configSpell.SIPHON2_BASE_STATS;
            Range = DravoLor.configSpell.SIPHON2_BASE_RANGE;

            MoveWhileCasting = true;

            RunParticlesCasting = nameof(EParticleSpellEffects.castingneutralbuff);

            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer playerEntity)
            {
                // Each call repeats the ray trace against Range; the second call supplies the
                // marker position.
                if (RayTraceDestinationSelectedEntityAgent(playerEntity, Range) != null)
                {
                    Vec3d targetpos = RayTraceDestinationSelectedEntityAgent(playerEntity, Range).Pos.XYZ;
                    var r = 105;
                    var g = 105;
                    var b = 100;
                    var a = 220;

                    TrySpawnParticlesEntitySelectionSphere(playerEntity, 10, false, 250, targetpos, r, g, b, a, 50, 0, 50, 35, 0.75f);
                }
            }

            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer p)
            {
                // Three separate traces run here: pos and target come from different calls, made
                // in the same tick.
                if (RayTraceDestinationSelectedEntityAgent(p, Range) != null)
                {
                    Vec3d pos = RayTraceDestinationSelectedEntityAgent(p, Range).Pos.XYZ;
                    var target = RayTraceDestinationSelectedEntityAgent(p, Range);
                    var r = 55;
                    var g = 105;
                    var b = 105;
                    var a = 220;

                    // A dead target gets the -targetisdead message. For a living target the client
                    // shows the completion burst and the server does the rest.
                    if (target.Alive)
                    {
                        TrySpawnParticlesEntityCompletionSphereJudgement(p, 300, true, pos, r, g, b, a, 50, 0, 50, 35, 0.5f);
                        if (p.Api.World.Side.IsServer())
                        {
                            // Base Damage is the fallback. When the dictionary entry for Id is a
                            // SpellBase, the modifier system recomputes it from the caster and
                            // spell id.
                            float damagemodified = Damage;

                            if (DravoLor.FullSpellDictionary[Id] is SpellBase)
                            {
                                var smsys = new SpellcastingModifierSystemRM();
                                damagemodified = smsys.CalculateModifiedSpellAttributeDamage(p, Id);
                            }

                            // Damage, stability gain and mana charge all depend on this check. A
                            // refusal sends the invalid-target message and charges nothing.
                            if (CanDamageTarget(p, target))
                            {
                                // The element is parsed from its own name, which yields
                                // EnumMagicElement.rust; Injury is the base damage type.
                                target.ReceiveDamage(new ElementalDamageSource()
                                {
                                    Source = EnumDamageSource.Player,
                                    SourceEntity = p,
                                    CauseEntity = p,
                                    Type = EnumDamageType.Injury,
                                    ElementalType = (EnumMagicElement)Enum.Parse(typeof(EnumMagicElement), nameof(EnumMagicElement.rust))
                                }, damagemodified);

                                // Same fallback pattern as damage: raw Stats unless the modifier
                                // system recomputes it.
                                float statsmodified = Stats;

                                if (DravoLor.FullSpellDictionary[Id] is SpellBase)
                                {
                                    var smsys = new SpellcastingModifierSystemRM();
                                    statsmodified = smsys.CalculateModifiedSpellAttributeStats(p, Id);
                                }

                                // Runs only when the world config has temporalStability set to
                                // true. Otherwise the damage still lands and mana is still
                                // charged.
                                if (p.Api.World.Config.HasAttribute("temporalStability") && p.Api.World.Config.GetBool("temporalStability"))
                                {
                                    // Stability is raised only while below 1.0, and a missing
                                    // value reads as 0. The sum is capped at 1: 0.85 plus 0.3
                                    // gives 1.
                                    if (p.WatchedAttributes.GetDouble("temporalStability", 0) < 1.00)
                                    {
                                        p.WatchedAttributes.SetDouble("temporalStability", Math.Min(1.0, p.WatchedAttributes.GetDouble("temporalStability", 0) + statsmodified));
                                    }
                                }

                                // Charged only after damage was dealt.
                                ConsumeManaForSpell(p, Id, isspellscrollIn);
                            }
                            else
                            {
                                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                            }
                        }
                    }
                    else
                    {
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisdead");
                    }
                }
                else
                {
                    // Nothing was in range along the caster's view, so no damage is dealt and no
                    // mana is charged.
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        /// <summary>
        /// Spawns maxloopIn particles, one per loop, on the lower half of a sphere of radiusIn
        /// centred 4 blocks above blockposIn. Each particle gets a base colour plus a random offset
        /// per channel. When finishedIn is set, every particle is fired straight down through
        /// terrain.
        /// </summary>
        protected void TrySpawnParticlesEntityCompletionSphereJudgement(EntityPlayer player, int maxloopIn, bool finishedIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
        {
            // Returns at once on the server, so particles spawn only where this runs on a client.
            if (player.World.Side.IsServer())
            {
                return;
            }

            Vec3d entitypos = blockposIn.AddCopy(0, 4, 0);

            var particleProperties0 = new AdvancedParticleProperties()
            {
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity =
                [
                    NatFloat.createUniform(0f, 0),
                    NatFloat.createUniform(0f, 0),
                    NatFloat.createUniform(0f, 0)
                ],
                VelocityEvolve =
                [
                    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, .5f),
                    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, .50f),
                    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, .50f),
                ],
                Size = NatFloat.createUniform(0.35f, 0.12f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
                VertexFlags = 100,
                GravityEffect = NatFloat.createUniform(0f, 0),
                LifeLength = NatFloat.createUniform(.175f, 0f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            // Overrides the 0.8 average set above, so each SpawnParticles call uses 1.2 with 0.1
            // variance.
            particleProperties0.Quantity.avg = 1.2f;

            for (int i = 0; i < maxloopIn; i++)
            {
                // Random.Next(n) returns 0 to n-1, and Next(0) returns 0, so a zero range leaves
                // that channel fixed. With Siphon2's release values, red is 55 to 104, green
                // exactly 105, blue 105 to 154 and alpha 220 to 254.
                int r = rIn + player.World.Rand.Next(randomrIn);
                int g = gIn + player.World.Rand.Next(randomgIn);
                int b = bIn + player.World.Rand.Next(randombIn);
                int a = aIn + player.World.Rand.Next(randomaIn);

                // The particles take HSV plus alpha, so each random RGB pick is converted. The one
                // properties object is overwritten on every loop before spawning.
                var hsv = ColorUtil.RgbToHsvInts(r, g, b);

                particleProperties0.HsvaColor =
                [
                    NatFloat.createUniform(hsv[0], 0),
                    NatFloat.createUniform(hsv[1], 0),
                    NatFloat.createUniform(hsv[2], 0),
                    NatFloat.createUniform(a, 0)
               ];

                Vec3f direction = new Vec3f(0.0f, -1.0f, 0.0f);

                // X and Z start in -0.5 to 0.5 and Y in -1 to 0, so after normalising, each point
                // lies on the lower half of a unit sphere. Scaled by radiusIn, this gives a bowl
                // below the raised origin.
                var rndvec1 = new Vec3f((float)(player.World.Rand.NextDouble() - 0.5), -(float)Math.Abs(player.World.Rand.NextDouble()), (float)(player.World.Rand.NextDouble() - 0.5)).Normalize();

                float rndradius1 = radiusIn;

                var dz = entitypos.AddCopy(rndvec1.X * radiusIn, rndvec1.Y * radiusIn, rndvec1.Z * radiusIn);
                particleProperties0.basePos.Set(dz.X, dz.Y, dz.Z);

                // When finished, each particle gets a Y velocity of -30 (direction (0, -1, 0)
                // times 30) and ignores terrain. Otherwise it keeps the zero base velocity and
                // fades over its 0.175 s life.
                if (finishedIn)
                {
                    float velocity = 30;
                    var vel = direction * velocity;

                    particleProperties0.Velocity[1].avg = vel.Y;

                    particleProperties0.TerrainCollision = false;
                }

                // One spawn per loop, so maxloopIn sets the particle count; Siphon2 passes 300 on
                // release.
                player.World.SpawnParticles(particleProperties0);
            }
        }
    }
}
