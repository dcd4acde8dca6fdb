/*
 * Defines a tier 2 incantation that moves temporal stability from the caster to another living
 * player within Range of the caster's aim. While the cast is held, OnCastStep draws a selection
 * sphere only when the traced target is a player. On release, OnCastStop checks that a target
 * exists, is alive and is a player, in that order, and sends the first failing check as a message.
 * It then spawns a particle burst on the client. On the server, when world config enables temporal
 * stability and the caster holds at least Stats, the target gains up to Stats capped at 1, the
 * caster loses exactly that gain, and ConsumeManaForSpell is called.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.incantation
{
    public class TemporalFunnel1 : SpellBase
    {
        public TemporalFunnel1() : base(ESpellNames.temporalfunnel1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.incantation.ToString();

            //spell attributes
            ManaCost = DravoLor.configSpell.TEMPORALFUNNEL1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.TEMPORALFUNNEL1_BASE_CASTTIME;
            // Stats serves twice: as the minimum stability the caster must hold and as the largest
            // amount that can move to the target.
            Stats = DravoLor.configSpell.TEMPORALFUNNEL1_BASE_STATS;
            // Range limits every ray trace in this class, both for the step preview and for the
            // target chosen on release.
            Range = DravoLor.configSpell.TEMPORALFUNNEL1_BASE_RANGE;

            //visual and audio effects
            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();

            //spell casting success/complete sound
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }


        //---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---
        //---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---


        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            //nothing needed    
        }

        /// <summary>
        /// Runs each tick while held; it changes no state and always returns false so casting
        /// continues.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            //server to client judgment attack particle call trigger
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byEntityPlayer = (EntityPlayer)byEntity;
                if (RayTraceDestinationSelectedEntityAgent(byEntityPlayer, Range) != null) //check if client is targetting the entity
                {
                    Vec3d TargetEntityPos = RayTraceDestinationSelectedEntityAgent(byEntityPlayer, Range).Pos.XYZ;
                    //particle color info
                    int r = 55; int g = 105; int b = 105; int a = 220;
                    // Only a player target gets the preview sphere, matching the player-only rule
                    // enforced in OnCastStop.
                    if (RayTraceDestinationSelectedEntityAgent(byEntityPlayer, Range) is EntityPlayer) //client can only target player
                    {
                        TrySpawnParticlesEntitySelectionSphere(byEntityPlayer, 10, false, 250, TargetEntityPos, r, g, b, a, 50, 0, 50, 35, 0.75f);
                    }
                }
            }

            // The cast is never ended from here; it ends on release or cancel.
            return false;
        }

        /// <summary>
        /// Called on release. It re-traces the target, so what matters is the entity aimed at when
        /// the cast stops, not during the hold.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            //server to client judgment attack particle call trigger
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byEntityPlayer = (EntityPlayer)byEntity;
                if (RayTraceDestinationSelectedEntityAgent(byEntityPlayer, Range) != null) //check if client is targetting the entity
                {
                    Vec3d TargetEntityPos = RayTraceDestinationSelectedEntityAgent(byEntityPlayer, Range).Pos.XYZ;
                    Entity TargetEntity = RayTraceDestinationSelectedEntityAgent(byEntityPlayer, Range);
                    //particle color info
                    int r = 55; int g = 105; int b = 105; int a = 220;
                    // Dead targets get "-targetisdead" before the player-type check is reached.
                    if (TargetEntity.Alive)
                    {
                        if (TargetEntity is EntityPlayer)
                        {
                            // Everything from the stability transfer to the mana cost happens only
                            // on the server.
                            //run client particle function
                            TrySpawnParticlesEntityCompletionSphereTemporalFunnel(byEntityPlayer, 300, true, TargetEntityPos, r, g, b, a, 50, 0, 50, 35, 0.5f);
                            if (byEntityPlayer.Api.World.Side.IsServer()) //check for server
                            {

                                // When the world config does not enable temporalStability, nothing
                                // else happens: no failure message is sent and no mana is charged.
                                if (byEntityPlayer.Api.World.Config.HasAttribute("temporalStability") && byEntityPlayer.Api.World.Config.GetBool("temporalStability", false)) //is temporal storms active
                                {
                                    // The check uses the full Stats even if the target can absorb
                                    // less. Example: Stats 0.2 and caster stability 0.15 give
                                    // "-notenoughstability" even when the target only needs 0.05.
                                    if (byEntityPlayer.WatchedAttributes.GetDouble("temporalStability", 0) >= (Stats)) //cast player temporal stab check
                                    {
                                        // The caster pays only what the target gains.
                                        double transferred = 0;
                                        //targeted player temporal stability +
                                        if (TargetEntity.Api.World.Config.HasAttribute("temporalStability") && TargetEntity.Api.World.Config.GetBool("temporalStability", false))
                                        {
                                            // The target gains only when under 1 and the sum is
                                            // capped at 1.
                                            if (TargetEntity.WatchedAttributes.GetDouble("temporalStability", 0) < 1)
                                            {
                                                // Worked example: target at 0.9 and Stats 0.2 give
                                                // transferred = Math.Min(0.2, 0.1) = 0.1, so the
                                                // target ends at exactly 1.0.
                                                transferred = Math.Min((double)Stats, 1 - TargetEntity.WatchedAttributes.GetDouble("temporalStability", 0));
                                                TargetEntity.WatchedAttributes.SetDouble("temporalStability", TargetEntity.WatchedAttributes.GetDouble("temporalStability", 0) + transferred);
                                            }
                                        }
                                        // When the target is already at 1 or its config check
                                        // fails, transferred stays 0, so the caster keeps full
                                        // stability while mana is still charged below.
                                        byEntityPlayer.WatchedAttributes.SetDouble("temporalStability", byEntityPlayer.WatchedAttributes.GetDouble("temporalStability", 0) - transferred);

                                        //mana consumption
                                        ConsumeManaForSpell(byEntityPlayer, Id, isspellscrollIn);
                                    }
                                    else
                                    {
                                        // Sent only on the server, since this branch lies inside
                                        // the server-side check.
                                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notenoughstability");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A living non-player target is rejected; only players hold the
                            // stability this spell moves.
                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisnotaplayer");
                        }
                    }
                    else
                    {
                        // Reached when the traced entity exists but is not alive.
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisdead");
                    }
                }
                else
                {
                    // Reached when the ray trace within Range returned null at release.
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
                }
            }
        }

        /// <summary>
        /// Returning true allows cancelling for any reason; nothing has been applied before
        /// release, so nothing needs undoing.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            //no cancel reason really needed for player.
            return true;
        }


        //---CLIENT---CLIENT---CLIENT---CLIENT---CLIENT---CLIENT---CLIENT---CLIENT---CLIENT---CLIENT---CLIENT---

        //particle effects
        protected void TrySpawnParticlesEntityCompletionSphereTemporalFunnel(EntityPlayer player, int maxloopIn, bool finishedIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
        {
            // Particles are spawned only on the client, so a call on the server produces
            // nothing there.
            if (player.World.Side.IsServer()) { return; }
            // The sphere is centred 4 blocks above the target's position.
            Vec3d offsetVectorVec3d = blockposIn.AddCopy(0, 4, 0);
            AdvancedParticleProperties advancedPartProps = new AdvancedParticleProperties()
            {
                Quantity = NatFloat.createUniform(0.8F, 0.1F),
                Velocity = new[] {
            NatFloat.createUniform(0, 0),
            NatFloat.createUniform(0, 0),
            NatFloat.createUniform(0, 0),
        },
                VelocityEvolve = new[]
        {
            EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5F),
            EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5F),
            EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5F),
        },
                Size = NatFloat.createUniform(0.35f, 0.12f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
                VertexFlags = 100,
                GravityEffect = NatFloat.createUniform(0, 0),
                LifeLength = NatFloat.createUniform(0.175F, 0.0F),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };
            // Replaces the 0.8 average from the initializer with 1.2 while keeping the 0.1
            // variance.
            advancedPartProps.Quantity.avg = 1.2f;
            int maxloop = maxloopIn;
            for (int i = 0; i < maxloop; i++)
            {
                // Example from OnCastStop: rIn 55 with spread 50 gives red 55 to 104, and green
                // spread 0 makes Next return 0, so green stays 105.
                int rv = rIn + player.World.Rand.Next(randomrIn);
                int gv = gIn + player.World.Rand.Next(randomgIn);
                int bv = bIn + player.World.Rand.Next(randombIn);
                int av = aIn + player.World.Rand.Next(randomaIn);
                int[] vhsv = ColorUtil.RgbToHsvInts(rv, gv, bv); //convert for particle color.
                advancedPartProps.HsvaColor = new[]
                {
            NatFloat.createUniform(vhsv[0], 0f),
            NatFloat.createUniform(vhsv[1], 0f),
            NatFloat.createUniform(vhsv[2], 0f),
            NatFloat.createUniform(av, 0f)
                };
                Vec3f direction = new Vec3f(0f, -1, 0);
                // Unlike the rust sphere in Siphon1, Y is kept positive, so after Normalize the
                // unit vector points into the upper hemisphere. With radius 0.5 the particles
                // start 4 to 4.5 blocks above the target.
                Vec3f SphericalVec = new Vec3f((float)(player.World.Rand.NextDouble() - 0.5), (float)(Math.Abs(player.World.Rand.NextDouble())), (float)(player.World.Rand.NextDouble() - 0.5)).Normalize();

                float radius = radiusIn;
                Vec3d spiralvec = offsetVectorVec3d.AddCopy(SphericalVec.X * radiusIn, SphericalVec.Y * radiusIn, SphericalVec.Z * radiusIn);
                advancedPartProps.basePos.Set(spiralvec.X, spiralvec.Y, spiralvec.Z);

                // For a finished cast the Y velocity average is set to -30, so particles fall
                // toward the target, and terrain collision is disabled so blocks do not stop them.
                if (finishedIn)
                {
                    float velocityaddvalue = 30;
                    Vec3f velocityvec = direction * velocityaddvalue;
                    advancedPartProps.Velocity[1].avg = velocityvec.Y;
                    advancedPartProps.TerrainCollision = false;
                }

                // Called once per loop iteration, with the colour and base position just set for
                // that iteration.
                player.World.SpawnParticles(advancedPartProps);
            }
        }
    }
}
