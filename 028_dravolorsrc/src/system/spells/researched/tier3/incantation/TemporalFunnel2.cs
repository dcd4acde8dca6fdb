/*
 * Moves temporal stability from the caster to another living player picked by a ray trace within
 * Range. While the cast is held, OnCastStep marks a targeted player with a particle sphere. On
 * release, OnCastStop checks the target, then on the server takes Stats from the caster, tops up
 * the target and charges mana. Each failed check sends the caster a failure message named after
 * its reason. The particle helper at the end builds one particle template and spawns it many
 * times, each time with a fresh colour and position.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.incantation
{
    ///////////////////////////////////////////////////////////////////////////////////
    //Temporal Funnel 2
    ///////////////////////////////////////////////////////////////////////////////////    

    public class TemporalFunnel2 : SpellBase
    {        
        public TemporalFunnel2() : base(ESpellNames.temporalfunnel2.ToString())
        {            
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.incantation.ToString();            
            // Stats is the amount of stability moved per cast and Range is the reach of the
            // targeting ray trace; both are read from the spell config at construction.
            ManaCost = DravoLor.configSpell.TEMPORALFUNNEL2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.TEMPORALFUNNEL2_BASE_CASTTIME;
            Stats = DravoLor.configSpell.TEMPORALFUNNEL2_BASE_STATS;            
            Range = DravoLor.configSpell.TEMPORALFUNNEL2_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // The ray trace returns the targeted entity within Range, or null; only a player
                // target gets the selection sphere.
                if (RayTraceDestinationSelectedEntityAgent(player, Range) != null)
                {
                    Vec3d checkblockspawner = RayTraceDestinationSelectedEntityAgent(player, Range).Pos.XYZ;

                    // Base particle colour; each channel is later raised by a random amount taken
                    // from the per-channel spreads passed with it.
                    int red = 55;
                    int green = 105;
                    int blue = 105;
                    int alpha = 220;

                    if (RayTraceDestinationSelectedEntityAgent(player, Range) is EntityPlayer)
                    {
                        TrySpawnParticlesEntitySelectionSphere(player, 10, false, 250f, checkblockspawner, red, green, blue, alpha, 50, 0, 50, 35, 0.75f);
                    }
                }
            }
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // The checks run in this order, and each failure sends its own message with no
                // mana charge: no target, dead target, target that is not a player.
                if (RayTraceDestinationSelectedEntityAgent(player, Range) != null)
                {
                    Vec3d checkblockspawner = RayTraceDestinationSelectedEntityAgent(player, Range).Pos.XYZ;

                    Entity ent = RayTraceDestinationSelectedEntityAgent(player, Range);

                    int red = 55;
                    int green = 105;
                    int blue = 105;
                    int alpha = 220;

                    if (ent.Alive == true)
                    {
                        if (ent is EntityPlayer)
                        {
                            TrySpawnParticlesEntityCompletionSphereTemporalFunnel(player, 300, true, checkblockspawner, red, green, blue, alpha, 50, 0, 50, 35, 0.5f);
                            if (player.Api.World.Side.IsServer() == true)
                            {
                                // This block runs only when the world config has temporalStability
                                // present and set to true. Otherwise the cast ends with no
                                // transfer, no mana charge and no message.
                                if (player.Api.World.Config.HasAttribute("temporalStability") && player.Api.World.Config.GetBool("temporalStability"))
                                {
                                    // The caster must hold at least Stats stability. Example with
                                    // Stats 0.2: a caster at 0.8 drops to 0.6, while a caster at
                                    // 0.15 gets the not-enough-stability message instead.
                                    if (player.WatchedAttributes.GetDouble("temporalStability") >= Stats)
                                    {
                                        double transferred = 0;

                                        if (ent.Api.World.Config.HasAttribute("temporalStability") && ent.Api.World.Config.GetBool("temporalStability"))
                                        {
                                            // The target gains Stats only while its stability is
                                            // below 1, and is capped at 1, so in the example a
                                            // target at 0.5 rises to 0.7 and one at 0.95 to 1. The
                                            // caster loses only what the target gains; the mana
                                            // charge below still happens.
                                            if (ent.WatchedAttributes.GetDouble("temporalStability") < 1)
                                            {
                                                transferred = Math.Min((double)Stats, 1 - ent.WatchedAttributes.GetDouble("temporalStability"));
                                                ent.WatchedAttributes.SetDouble("temporalStability", ent.WatchedAttributes.GetDouble("temporalStability") + transferred);
                                            }
                                        }

                                        player.WatchedAttributes.SetDouble("temporalStability", player.WatchedAttributes.GetDouble("temporalStability") - transferred);

                                        // Mana is charged only after stability has left the
                                        // caster, so a cast that fails any earlier check costs no
                                        // mana.
                                        ConsumeManaForSpell(player, Id, isspellscrollIn);
                                    }
                                    else
                                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notenoughstability");
                                }

                            }
                        }
                        else
                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisnotaplayer");
                    }
                    else
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisdead");
                }
                else
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        protected void TrySpawnParticlesEntityCompletionSphereTemporalFunnel(EntityPlayer player, int maxloopIn, bool finishedIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
        {
            // Returns at once when called on the server side.
            if (player.World.Side.IsServer() == true)
            {
                return;
            }
            // The particle sphere is centred four blocks above the given position.
            Vec3d basepos = blockposIn.AddCopy(0, 4, 0);

            AdvancedParticleProperties particlesEntitySelectionSphere = new AdvancedParticleProperties
            {
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[]{
                NatFloat.createUniform(0, 0),
                NatFloat.createUniform(0, 0),
                NatFloat.createUniform(0, 0)
                },
                VelocityEvolve = new EvolvingNatFloat[]{
                EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f),
                EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f),
                EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f),
                },
                Size = NatFloat.createUniform(0.35f, 0.12f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0.0f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
                VertexFlags = 0b1100100,
                GravityEffect = NatFloat.createUniform(0, 0),
                LifeLength = NatFloat.createUniform(0.175f, 0),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            // Overrides the 0.8 average set in the initialiser, so each spawn uses an average
            // quantity of 1.2.
            particlesEntitySelectionSphere.Quantity.avg = 1.2f;

            // One template object is reused: each pass rewrites its colour, position and possibly
            // its velocity, then spawns it, so maxloopIn is the number of spawn calls.
            for (int i = 0; i < maxloopIn; i++)
            {
                // Random.Next(n) yields 0 to n-1. With the caller's spreads, red ranges from 55 to
                // 104, green stays at 105 because Next(0) returns 0, blue ranges from 105 to 154
                // and alpha from 220 to 254.
                int r = rIn + player.World.Rand.Next(randomrIn);
                int g = gIn + player.World.Rand.Next(randomgIn);
                int b = bIn + player.World.Rand.Next(randombIn);
                int a = aIn + player.World.Rand.Next(randomaIn);

                // The particle colour is set in HSVA, so the RGB values are converted and the
                // randomised alpha is kept as the fourth channel.
                int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);
                particlesEntitySelectionSphere.HsvaColor = new NatFloat[]{
                NatFloat.createUniform(hsv[0], 0),
                NatFloat.createUniform(hsv[1], 0),
                NatFloat.createUniform(hsv[2], 0),
                NatFloat.createUniform(a, 0)
                };

                Vec3f goalpos = new Vec3f(0, -1, 0);
                // X and Z fall between -0.5 and 0.5 and Y between -1 and 0, so the normalised
                // direction points into the lower half of a unit sphere. Scaled by radiusIn, this
                // puts each particle on a half-sphere shell hanging below the centre.
                Vec3f randompos = new Vec3f((float)(player.World.Rand.NextDouble() - 0.5), (float)(-Math.Abs(player.World.Rand.NextDouble())), (float)(player.World.Rand.NextDouble() - 0.5)).Normalize();
                float startingradius = radiusIn;

                Vec3d particlePos = basepos.AddCopy(randompos.X * radiusIn, randompos.Y * radiusIn, randompos.Z * radiusIn);

                particlesEntitySelectionSphere.basePos.Set(particlePos.X, particlePos.Y, particlePos.Z);

                // For the finished effect, the Y velocity average becomes -30 (the downward goal
                // times speed 30) and terrain collision is turned off. The particles therefore
                // fall straight down through blocks during their 0.175 second life.
                if (finishedIn)
                {                    
                    float speed = 30;
                    Vec3f particleVelocity = goalpos * speed;
                    particlesEntitySelectionSphere.Velocity[1].avg = particleVelocity.Y;
                    particlesEntitySelectionSphere.TerrainCollision = false;
                }
                player.World.SpawnParticles(particlesEntitySelectionSphere, null);                
            }
        }        
    }
}
