/*
 * Transfers temporal stability from the casting player to another living player. While the cast is
 * held, OnCastStep marks a targeted player with a particle sphere. When the cast is released,
 * OnCastStop checks the caster, the target and the world settings in turn, and each failure sends
 * its own reason suffix to the player. The transfer, the stability change and the mana cost happen
 * only on the server. TrySpawnParticlesEntityCompletionSphereTemporalFunnel is a client-only
 * particle burst that falls from above the target.
 */
using System;
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.incantation
{
    //an incantation, that is a variant of temporal funnel
    public class TemporalFunnel1 : SpellBase
    {
        /// <summary>
        /// Sets tier, essence, school and the spell's numbers from the shared spell config. Stats
        /// is the amount of temporalStability that OnCastStop moves from caster to target, and
        /// Range limits how far the target ray trace reaches.
        /// </summary>
        public TemporalFunnel1() : base(ESpellNames.temporalfunnel1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.ManaCost = DravoLor.configSpell.TEMPORALFUNNEL1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.TEMPORALFUNNEL1_BASE_CASTTIME;
            this.Stats = DravoLor.configSpell.TEMPORALFUNNEL1_BASE_STATS;
            this.Range = DravoLor.configSpell.TEMPORALFUNNEL1_BASE_RANGE;
            this.RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            // The path is built from the lowercased school, so incantation resolves to
            // dravolor:sounds/effects/castcomplete-incantation.ogg.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            //-------------------- is blank for this spell
        }

        /// <summary>
        /// Runs on each tick of a held cast and only shows visuals. It changes no stability and
        /// takes no mana. The target is ray traced again on every check, so the sphere follows
        /// whatever entity is under the crosshair within Range at that tick.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer owner = (EntityPlayer)byEntity;

                // A missed ray trace or a non-player caster draws nothing for that tick.
                if (this.RayTraceDestinationSelectedEntityAgent(owner, this.Range) != null)
                {
                    Vec3d destination = this.RayTraceDestinationSelectedEntityAgent(owner, this.Range).Pos.XYZ;

                    // These are the base colour channels. The sphere call adds random extras of up
                    // to 50 red, 0 green, 50 blue and 35 alpha to them.
                    var r = 55;
                    var g = 105;
                    var b = 105;
                    var a = 220;
                    // Non-player creatures can be selected but get no marker, which matches the
                    // player-only rule in OnCastStop.
                    if (this.RayTraceDestinationSelectedEntityAgent(owner, this.Range) is EntityPlayer)
                    {
                        this.TrySpawnParticlesEntitySelectionSphere(owner, 10, false, 250, destination, r, g, b, a, 50, 0, 50, 35, 0.75f);
                    }
                }
            }
            // Returns false on every path, whether or not a target was found.
            return false;
        }

        /// <summary>
        /// The checks run in this order: a target exists, the target is alive, the target is a
        /// player, the side is the server, and the world has temporalStability enabled. The first
        /// check that fails decides the outcome, and only the first three send a failure message.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer owner = (EntityPlayer)byEntity;

                if (this.RayTraceDestinationSelectedEntityAgent(owner, this.Range) != null)
                {
                    Vec3d destination = this.RayTraceDestinationSelectedEntityAgent(owner, this.Range).Pos.XYZ;

                    // The transfer runs on this same selected entity, so the entity chosen at
                    // release is the one affected, not the one marked during the steps.
                    Entity entity = this.RayTraceDestinationSelectedEntityAgent(owner, this.Range);

                    var r = 55;
                    var g = 105;
                    var b = 105;
                    var a = 220;
                    if (entity.Alive == true)
                    {
                        if (entity is EntityPlayer)
                        {
                            // On the client a valid living player target shows the completion
                            // burst. On the server, if the world config lacks temporalStability or
                            // it is false, the method ends silently with no message and no mana spent.
                            this.TrySpawnParticlesEntityCompletionSphereTemporalFunnel(player: owner, maxloopIn: 300, finishedIn: true, blockposIn: destination, rIn: r, gIn: g, bIn: b, aIn: a, randomrIn: 50, randomgIn: 0, randombIn: 50, randomaIn: 35, radiusIn: 0.5f);
                            if (owner.Api.World.Side.IsServer() == true)
                            {

                                //ok, so now we can take temporal stability being on into account for restoring it
                                if (owner.Api.World.Config.HasAttribute("temporalStability") == true && owner.Api.World.Config.GetBool("temporalStability", false) == true)
                                {
                                    //make sure they the caster have a non-zero one!
                                    if (owner.WatchedAttributes.GetDouble("temporalStability", 0) >= this.Stats)
                                    {
                                        double transferred = 0;

                                        //give back stability to the target
                                        if (entity.Api.World.Config.HasAttribute("temporalStability") == true && entity.Api.World.Config.GetBool("temporalStability", false) == true)
                                        {
                                            // The target only gains when its current stability is
                                            // below 1, and is capped at 1. The caster loses only
                                            // what the target gains. For example, with Stats 0.2
                                            // a target at 0.5 rises to 0.7 and the caster loses
                                            // 0.2, while a target at 0.95 rises to 1 and the
                                            // caster loses 0.05.
                                            if (entity.WatchedAttributes.GetDouble("temporalStability", 0) < 1)
                                            {
                                                transferred = Math.Min((double)this.Stats, 1 - entity.WatchedAttributes.GetDouble("temporalStability", 0));
                                                entity.WatchedAttributes.SetDouble("temporalStability", entity.WatchedAttributes.GetDouble("temporalStability", 0) + transferred);
                                            }

                                        }

                                        //drain my own stability
                                        owner.WatchedAttributes.SetDouble("temporalStability", owner.WatchedAttributes.GetDouble("temporalStability", 0) - transferred);
                                        // Mana is spent only after a successful drain. Every
                                        // failure branch leaves the caster's mana untouched.
                                        ConsumeManaForSpell(owner, this.Id, isspellscrollIn);
                                    }
                                    else
                                    {
                                        // Reached when the caster's stability is below Stats. A
                                        // caster with exactly Stats passes the check and drops to
                                        // 0.
                                        this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notenoughstability");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A living target that is not a player, such as a creature, is refused
                            // before any server work is done.
                            this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisnotaplayer");
                        }
                    }
                    else
                    {
                        this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisdead");
                    }
                }
                else
                {
                    // A missed ray trace at release fails even if a target was marked during the
                    // cast steps.
                    this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
                }
            }
        }

        /// <summary>
        /// Cancelling is always allowed. Because nothing happens before release, a cancel has
        /// nothing to undo.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        /// <summary>
        /// Spawns maxloopIn quad particles at random points on the upper half of a sphere of
        /// radiusIn. The sphere is centred 4 blocks above blockposIn, and each particle gets its
        /// own randomised colour and position.
        /// </summary>
        protected void TrySpawnParticlesEntityCompletionSphereTemporalFunnel(EntityPlayer player, int maxloopIn, bool finishedIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
        {
            // Particles are spawned on the client only, so a call made on the server returns here
            // without doing anything.
            if (player.World.Side.IsServer() == true)
            {
                return;
            }

            // For example, a destination of (100, 64, 200) gives a sphere centre of (100, 68,
            // 200).
            Vec3d minpos = blockposIn.AddCopy(0, 4, 0);

            AdvancedParticleProperties pp = new AdvancedParticleProperties()
            {
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[]
                {
                    NatFloat.createUniform(0, 0),
                    NatFloat.createUniform(0, 0),
                    NatFloat.createUniform(0, 0)
                },
                VelocityEvolve = new EvolvingNatFloat[]
                {
                    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f),
                    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f),
                    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f)
                },
                Size = NatFloat.createUniform(0.35f, 0.12f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
                VertexFlags = 100,
                GravityEffect = NatFloat.createUniform(0, 0),
                LifeLength = NatFloat.createUniform(0.175f, 0),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };
            // Overrides the 0.8 average set in the initializer, so each spawn uses an average
            // quantity of 1.2.
            pp.Quantity.avg = 1.2f;

            // The one pp instance is changed and respawned on each pass, so every field set in the
            // loop must be set again each time.
            for (int i = 0; i < maxloopIn; i++)
            {
                // Random.Next returns 0 for a bound of 0. With randomgIn 0, green therefore stays
                // at exactly gIn, while red, blue and alpha each get an extra amount below their
                // bound.
                int rand = rIn + player.World.Rand.Next(randomrIn);
                int green = gIn + player.World.Rand.Next(randomgIn);
                int blue = bIn + player.World.Rand.Next(randombIn);
                int alpha = aIn + player.World.Rand.Next(randomaIn);
                // The particle system takes colour as HSV, so the RGB pick is converted first and
                // alpha is passed through unchanged as the fourth channel.
                int[] intarr = ColorUtil.RgbToHsvInts(rand, green, blue);

                pp.HsvaColor = new NatFloat[]
                {
                        NatFloat.createUniform(intarr[0], 0),
                        NatFloat.createUniform(intarr[1], 0),
                        NatFloat.createUniform(intarr[2], 0),
                        NatFloat.createUniform(alpha, 0),
                };

                Vec3f andvarVelocity = new Vec3f(0, -1, 0);
                // X and Z fall in -0.5 to 0.5 and Y is non-negative, so after normalising, the
                // direction always points level or upward. This keeps the particles on the top
                // half of the sphere.
                Vec3f baseVelocity = new Vec3f((float)(player.World.Rand.NextDouble() - 0.5), (float)Math.Abs(player.World.Rand.NextDouble()), (float)(player.World.Rand.NextDouble() - 0.5)).Normalize();
                float radius = radiusIn;
                // With radiusIn 0.5 and a direction of (0, 1, 0), a centre of (100, 68, 200) gives
                // a spawn point of (100, 68.5, 200).
                Vec3d pos = minpos.AddCopy(baseVelocity.X * radiusIn, baseVelocity.Y * radiusIn, baseVelocity.Z * radiusIn);
                pp.basePos.Set(pos.X, pos.Y, pos.Z);

                //finished variables
                if (finishedIn == true)
                {
                    float v = 30;
                    var addVelocity = andvarVelocity * v;
                    // (0, -1, 0) scaled by 30 sets the average vertical speed to -30, so the
                    // particles drop fast toward the target. With terrain collision off, blocks in
                    // between do not stop them.
                    pp.Velocity[1].avg = addVelocity.Y;
                    pp.TerrainCollision = false;
                }

                player.World.SpawnParticles(pp);
            }
        }
    }
}
