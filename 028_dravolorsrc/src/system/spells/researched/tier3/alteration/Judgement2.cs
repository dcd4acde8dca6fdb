/*
 * Defines a tier-three rust-element attack spell that damages the living creature the caster is
 * looking at. While the cast is held, OnCastStep traces to a creature within Range and draws a
 * selection sphere around it. On release, OnCastStop traces again and checks that the creature is
 * alive and may be harmed. It then computes the damage through the modifier system and applies it
 * on the server. Mana is spent only after damage has been dealt; every other outcome sends the
 * caster a failure message instead. A private helper builds a particle burst above the target.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using dravolor.src.system.effects;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class Judgement2 : SpellBase
    {
        /// <summary>
        /// Base mana cost, cast time, damage and range are read from the spell config once, when
        /// the instance is built.
        /// </summary>
        public Judgement2() : base(ESpellNames.judgement2.ToString())
        {
            this.Tier = 3;

            this.EssenceType = ESpellEssenceType.neutral.ToString();

            this.School = ESpellSchool.alteration.ToString();

            this.Element = EnumMagicElement.rust.ToString();

            this.ManaCost = DravoLor.configSpell.JUDGEMENT2_BASE_MANACOST;

            this.CastTime = DravoLor.configSpell.JUDGEMENT2_BASE_CASTTIME;

            this.Damage = DravoLor.configSpell.JUDGEMENT2_BASE_DAMAGE;

            this.Range = DravoLor.configSpell.JUDGEMENT2_BASE_RANGE;

            this.MoveWhileCasting = true;

            this.RunParticlesCasting = EParticleSpellEffects.castingneutral.ToString();

            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor", "sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");

            return;
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // Only player casters get targeting feedback. With no creature under the trace
                // nothing is drawn, and false is returned on every path either way.
                if (this.RayTraceDestinationSelectedEntityAgent(player, this.Range) != null)
                {
                    Vec3d pos = this.RayTraceDestinationSelectedEntityAgent(player, this.Range).Pos.XYZ;

                    // Base particle colour and alpha; the spawn helpers add a random extra on top
                    // of each channel.
                    int r = 105;
                    int g = 105;
                    int b = 100;
                    int a = 220;

                    this.TrySpawnParticlesEntitySelectionSphere(player, 10, false, 250.0f, pos, r, g, b, a, 25, 50, 5, 35, 0.75f);
                }
                return false;

            }

            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                if (this.RayTraceDestinationSelectedEntityAgent(player, this.Range) != null)
                {
                    Vec3d pos = this.RayTraceDestinationSelectedEntityAgent(player, this.Range).Pos.XYZ;

                    // The trace is repeated at release, so the entity acted on below is whatever
                    // is aimed at now, not necessarily the one highlighted during the steps.
                    Entity selectedentity = this.RayTraceDestinationSelectedEntityAgent(player, this.Range);

                    int r = 105;
                    int g = 105;
                    int b = 100;
                    int a = 220;

                    // A dead target ends the cast with a message and no mana spent.
                    if (selectedentity.Alive)
                    {
                        // The client shows the completion burst; damage and the mana charge run
                        // on the server only.
                        this.TrySpawnParticlesEntityCompletionSphereJudgement(player, 300, true, pos, r, g, b, a, 25, 50, 5, 35, 0.5f);
                        if (player.Api.World.Side.IsServer())
                        {
                            // Damage Modifier Calculation
                            float damage = this.Damage;

                            // Damage starts from the config base value. When this spell's id is in
                            // the full spell dictionary, the modifier system recalculates it for
                            // this caster, and that result replaces the base value entirely.
                            SpellBase? spellbase = DravoLor.FullSpellDictionary[this.Id];

                            if (spellbase != null)
                            {
                                SpellcastingModifierSystemRM mod = new SpellcastingModifierSystemRM();
                                damage = mod.CalculateModifiedSpellAttributeDamage(player, this.Id);
                            }


                            // If CanDamageTarget rejects the target, no damage is dealt and no
                            // mana is taken; the caster only gets the invalid-target message.
                            if (this.CanDamageTarget(player, selectedentity))
                            {
                                // The hit is reported as player-caused injury from the caster and
                                // tagged with an element. Parsing the name of
                                // EnumMagicElement.rust back into the enum yields rust again.
                                selectedentity.ReceiveDamage(new ElementalDamageSource
                                {
                                    Source = EnumDamageSource.Player,
                                    SourceEntity = player,
                                    CauseEntity = player,
                                    Type = EnumDamageType.Injury,
                                    ElementalType = (EnumMagicElement)System.Enum.Parse(typeof(EnumMagicElement), EnumMagicElement.rust.ToString())
                                }, damage
                                );

                                // Mana is charged only on this path, after the damage call has
                                // been made.
                                this.ConsumeManaForSpell(player, this.Id, isspellscrollIn);
                            }
                            else
                            {
                                this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                            }
                        }
                    }
                    else
                    {
                        this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisdead");
                    }
                }
                else
                {
                    // Reached when no creature lies within Range along the caster's view at
                    // release.
                    this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancelling is accepted for every reason and costs nothing, since mana is only
            // charged in OnCastStop.
            return true;
        }

        /// <summary>
        /// Spawns maxloopIn particles, each at a random point on the lower half of a sphere of
        /// radius radiusIn centred four blocks above blockposIn. With finishedIn set, each particle
        /// gets a downward speed, so the burst falls toward the target.
        /// </summary>
        protected void TrySpawnParticlesEntityCompletionSphereJudgement(EntityPlayer player, int maxloopIn, bool finishedIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
        {
            // The server side returns without spawning anything; particles only come from a
            // client-side call.
            if (player.World.Side.IsServer())
            {
                return;
            }

            Vec3d particleBasePos = blockposIn.AddCopy(0.0, 4.0, 0.0);

            // One property object is reused for every particle in the loop; colour, position and
            // vertical velocity are overwritten each iteration before the spawn.
            AdvancedParticleProperties particle = new AdvancedParticleProperties
            {
                Quantity = NatFloat.createUniform(0.8f, 0.10f),
                Velocity = new NatFloat[] { NatFloat.createUniform(0.0f, 0.0f), NatFloat.createUniform(0.0f, 0.0f), NatFloat.createUniform(0.0f, 0.0f) },
                VelocityEvolve = new EvolvingNatFloat[] { EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.50f), EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.50f), EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.50f) },
                Size = NatFloat.createUniform(0.35f, 0.12f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0.00f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1.00f),
                VertexFlags = 100,
                GravityEffect = NatFloat.createUniform(0.0f, 0.0f),
                LifeLength = NatFloat.createUniform(0.175f, 0.0f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false,
            };

            // Raises the average quantity from the 0.8 set above to 1.2 per spawn call.
            particle.Quantity.avg = 1.20f;

            for (int i = 0; i < maxloopIn; i++)
            {
                // Each channel is its base plus Rand.Next(range), which is 0 up to range minus
                // one. With r = 105 and a range of 25, red lands between 105 and 129. Alpha 220
                // plus up to 34 stays below 255.
                int r = rIn + player.World.Rand.Next(randomrIn);
                int g = gIn + player.World.Rand.Next(randomgIn);
                int b = bIn + player.World.Rand.Next(randombIn);
                int a = aIn + player.World.Rand.Next(randomaIn);

                // The particle colour is given as HSV plus alpha, so the jittered RGB is converted
                // first.
                int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);

                particle.HsvaColor = new NatFloat[] { NatFloat.createUniform(hsv[0], 0f), NatFloat.createUniform(hsv[1], 0f), NatFloat.createUniform(hsv[2], 0f), NatFloat.createUniform(a, 0f) };

                Vec3f downDirection = new Vec3f(0f, -1f, 0f);

                // X and Z fall in [-0.5, 0.5) while Y is never positive, so after normalising, the
                // offset points sideways or downward, never up.
                Vec3f velocityDirection = new Vec3f(
                    (float)((player.World.Rand.NextDouble()) - 0.5),
                    -Math.Abs((float)(player.World.Rand.NextDouble())),
                    (float)((player.World.Rand.NextDouble()) - 0.5));

                velocityDirection.Normalize();

                float spawnRadius = radiusIn;

                // Scaling the unit direction by radiusIn places the particle exactly radiusIn from
                // the base point. With radius 0.5 and direction (0, -1, 0), it spawns 3.5 blocks
                // above blockposIn.
                Vec3d spawnPos = particleBasePos.AddCopy(
                    velocityDirection.X * spawnRadius,
                    velocityDirection.Y * spawnRadius,
                    velocityDirection.Z * spawnRadius);

                particle.basePos.Set(spawnPos.X, spawnPos.Y, spawnPos.Z);

                if (finishedIn)
                {
                    // downDirection times 30 has Y = -30, which becomes the average vertical
                    // speed. Terrain collision is switched off so terrain does not stop these
                    // particles.
                    float speed = 30f;
                    Vec3f childVec = downDirection * speed;

                    particle.Velocity[1].avg = childVec.Y;
                    particle.TerrainCollision = false;
                }

                player.World.SpawnParticles(particle, null);
            }

            return;
        }
    }
}
