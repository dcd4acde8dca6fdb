/*
 * Transfers temporal stability from the casting player to another living player picked by a ray
 * trace within Range. While the cast is held, OnCastStep spawns selection particles at a targeted
 * player. On release, OnCastStop checks the target and, on the client, shows a burst of particles
 * falling toward it. When the world config enables temporalStability, the server then takes Stats
 * from the caster, raises the target by Stats only if it is below 1, and consumes mana.
 */
using System;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.incantation
{
    public class TemporalFunnel2 : SpellBase
    {
        /// <summary>
        /// Range bounds the ray trace that picks the target, and Stats is the amount of temporal
        /// stability moved per cast.
        /// </summary>
        public TemporalFunnel2() : base(ESpellNames.temporalfunnel2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.incantation.ToString();
            ManaCost = DravoLor.configSpell.TEMPORALFUNNEL2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.TEMPORALFUNNEL2_BASE_CASTTIME;
            Stats = DravoLor.configSpell.TEMPORALFUNNEL2_BASE_STATS;
            Range = DravoLor.configSpell.TEMPORALFUNNEL2_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        //Misc Overrides
        //Not used

        //Cast Start
        //Not used

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        //Cast Step

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer player)
            {
                // Each RayTraceDestinationSelectedEntityAgent call traces again; null means no
                // entity agent was found within Range.
                if (RayTraceDestinationSelectedEntityAgent(player, Range) is not null)
                {
                    Vec3d blockposoffset = RayTraceDestinationSelectedEntityAgent(player, Range).Pos.XYZ;
                    int startrgb_a_r = 55;
                    int startrgb_a_g = 105;
                    int startrgb_a_b = 105;
                    int startrgb_a_a = 220;
                    if (RayTraceDestinationSelectedEntityAgent(player, Range) is EntityPlayer)
                    {
                        // Selection particles appear only when the traced entity is a player;
                        // other entity agents get none while casting.
                        TrySpawnParticlesEntitySelectionSphere(player, 10, false, 250, blockposoffset, startrgb_a_r, startrgb_a_g, startrgb_a_b, startrgb_a_a, 50, 0, 50, 35, 0.75f);
                    }
                }
            }
            return false;
        }

        //Cast Stop

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer player)
            {
                if (RayTraceDestinationSelectedEntityAgent(player, Range) is not null)
                {
                    Vec3d blockposoffset = RayTraceDestinationSelectedEntityAgent(player, Range).Pos.XYZ;
                    // The same trace result, held as an Entity so it can be checked for being
                    // alive and being a player.
                    Entity blockselected = RayTraceDestinationSelectedEntityAgent(player, Range);

                    // With the random ranges 50, 0, 50 and 35, the completion particles get red 55
                    // to 104, green fixed at 105 because Random.Next(0) returns 0, blue 105 to 154
                    // and alpha 220 to 254.
                    int startrgb_a_r = 55;
                    int startrgb_a_g = 105;
                    int startrgb_a_b = 105;
                    int startrgb_a_a = 220;
                    if (blockselected.Alive)
                    {
                        if (blockselected is EntityPlayer playerselected)
                        {
                            //No lingering particle effect
                            TrySpawnParticlesEntityCompletionSphereTemporalFunnel(player, 300, true, blockposoffset, startrgb_a_r, startrgb_a_g, startrgb_a_b, startrgb_a_a, 50, 0, 50, 35, 0.50f);
                            if (player.Api.World.Side.IsServer())
                            {
                                // When the world config lacks or disables temporalStability,
                                // nothing further happens: no transfer, no mana cost and no
                                // failure message.
                                if (player.Api.World.Config.HasAttribute("temporalStability") && player.Api.World.Config.GetBool("temporalStability"))
                                {
                                    // The caster must hold at least Stats. Example: 0.8 stability
                                    // and Stats 0.2 leave the caster at 0.6.
                                    if (player.WatchedAttributes.GetDouble("temporalStability") >= Stats)
                                    {
                                        player.WatchedAttributes.SetDouble("temporalStability", player.WatchedAttributes.GetDouble("temporalStability") - Stats);
                                        if (blockselected.Api.World.Config.HasAttribute("temporalStability") && blockselected.Api.World.Config.GetBool("temporalStability"))
                                        {
                                            // The target is raised only while below 1, and the sum
                                            // is not clamped, so 0.9 plus 0.2 gives 1.1. A target
                                            // at 1 or more gets nothing, although the caster has
                                            // already paid.
                                            if (blockselected.WatchedAttributes.GetDouble("temporalStability") < 1)
                                            {
                                                blockselected.WatchedAttributes.SetDouble("temporalStability", blockselected.WatchedAttributes.GetDouble("temporalStability") + Stats);
                                            }
                                        }
                                        // Mana is charged only after the caster's stability has
                                        // been taken.
                                        ConsumeManaForSpell(player, Id, isspellscrollIn);
                                    }
                                    else
                                    {
                                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notenoughstability");
                                    }
                                }
                            }
                        }
                        else
                        {
                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisnotaplayer");
                        }
                    }
                    else
                    {
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisdead");
                    }
                }
                else
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        /// <summary>
        /// Client-side burst for a finished cast. It spawns maxloopIn single particles on the lower
        /// half of a sphere of radius radiusIn, centred four blocks above blockposIn, each with its
        /// own random colour. One AdvancedParticleProperties object is reconfigured before every
        /// SpawnParticles call. With finishedIn true, each particle is sent downward and ignores
        /// terrain.
        /// </summary>
        protected void TrySpawnParticlesEntityCompletionSphereTemporalFunnel(EntityPlayer player, int maxloopIn, bool finishedIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
        {
            if (player.World.Side.IsServer()) return;

            Vec3d pos = blockposIn.AddCopy(0, 4, 0);

            AdvancedParticleProperties particlePropsone;
            // Zero base velocity, no gravity and a 0.175 second life keep each cube particle near
            // its spawn point unless a velocity is set further down.
            particlePropsone = new AdvancedParticleProperties
            {
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = [NatFloat.createUniform(0, 0), NatFloat.createUniform(0, 0), NatFloat.createUniform(0, 0)],
                VelocityEvolve = [EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f), EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f), EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f)],
                Size = NatFloat.createUniform(0.35f, 0.12f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.SINUS, 0),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
                VertexFlags = 100,
                GravityEffect = NatFloat.createUniform(0f, 0f),
                LifeLength = NatFloat.createUniform(0.175f, 0f),
                ParticleModel = EnumParticleModel.Cube,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            // Overrides the 0.8 average set in the initializer, so each spawn call averages 1.2
            // particles.
            particlePropsone.Quantity.avg = 1.2f;

            for (int i = 0; i < maxloopIn; i++)
            {
                // Random.Next(n) returns 0 to n - 1, so each channel gets its base plus an offset
                // below its range.
                int rr = rIn + player.World.Rand.Next(randomrIn);
                int rg = gIn + player.World.Rand.Next(randomgIn);
                int rb = bIn + player.World.Rand.Next(randombIn);
                int ra = aIn + player.World.Rand.Next(randomaIn);

                // HsvaColor takes hue, saturation and value, so the RGB sample is converted here,
                // and the randomized alpha becomes the fourth channel.
                int[] hsvrgb = ColorUtil.RgbToHsvInts(rr, rg, rb);
                particlePropsone.HsvaColor = [NatFloat.createUniform(hsvrgb[0], 0), NatFloat.createUniform(hsvrgb[1], 0), NatFloat.createUniform(hsvrgb[2], 0), NatFloat.createUniform(ra, 0)];

                Vec3f offsettoplayer = new(0, -1, 0); // vector pointing down from the point

                // random point on the sphere
                Vec3f randomdir = new((float)(player.World.Rand.NextDouble() - 0.5), (float)-Math.Abs(player.World.Rand.NextDouble()), (float)(player.World.Rand.NextDouble() - 0.5));
                randomdir.Normalize();

                float radiusone = radiusIn;

                // With radius 0.5, the points sit between 3.5 and 4 blocks above the target
                // position.
                Vec3d position = pos.AddCopy(randomdir.X * radiusIn, randomdir.Y * radiusIn, randomdir.Z * radiusIn);
                particlePropsone.basePos.Set(position.X, position.Y, position.Z);
                if (finishedIn)
                {
                    float strength = 30; // adjust strength of how much the particle goes away

                    // The offset (0, -1, 0) times 30 gives a Y velocity of -30, which sends the
                    // particles down toward the target.
                    Vec3f velocityoffset = offsettoplayer * strength;
                    particlePropsone.Velocity[1].avg = velocityoffset.Y;
                    particlePropsone.TerrainCollision = false;
                }
                player.World.SpawnParticles(particlePropsone);
            }
        }
    }
}
