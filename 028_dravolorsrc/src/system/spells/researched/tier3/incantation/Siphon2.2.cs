/*
 * Damages a traced entity with rust-element injury and, when the world runs temporal stability,
 * adds to the caster's own stability. Each cast step draws a grey selection sphere on the entity
 * in view within Range. On cast stop, a living target triggers a downward particle burst, drawn
 * only on the client by the helper at the end of the class. The server then computes modified
 * damage and stats and applies them, and both sides consume mana. Missing or dead targets only
 * produce a failure message and cost nothing.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using System.Security;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.Server;

namespace dravolor.src.system.spells.researched.tier3.incantation
{
    public class Siphon2 : SpellBase
    {
        public Siphon2() : base(ESpellNames.siphon2.ToString())
        {
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.ManaCost = DravoLor.configSpell.SIPHON2_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.SIPHON2_BASE_CASTTIME;
            // Damage and Stats are base values. OnCastStop replaces them with modified values when
            // the spell is found in FullSpellDictionary.
            this.Damage = DravoLor.configSpell.SIPHON2_BASE_DAMAGE;
            this.Stats = DravoLor.configSpell.SIPHON2_BASE_STATS;
            this.Range = DravoLor.configSpell.SIPHON2_BASE_RANGE;
            MoveWhileCasting = true;
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();

            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(
                   "dravolor:sounds/effects/castcomplete-"
                   + School.ToLower()
                   + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { }
        /// <summary>
        /// Re-traces on every step so the selection sphere tracks the entity currently in view;
        /// returns false on every step.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;

                if (RayTraceDestinationSelectedEntityAgent(byPlayer, Range) != null)
                {
                    Vec3d pos = RayTraceDestinationSelectedEntityAgent(byPlayer, Range).Pos.XYZ;

                    int r = 105;
                    int g = 105;
                    int b = 100;
                    int a = 220;
                    int maxloop = 10;
                    // Ten particles per step, with red from 105 to 154, green fixed at 105 and
                    // blue from 100 to 149, because a random range of 0 adds nothing.
                    TrySpawnParticlesEntitySelectionSphere(byPlayer, maxloop, false, 250, pos, r, g, b, a, 50, 0, 50, 35, 0.75f);
                }
            }
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;

                // Without a traced entity, the cast fails with -notargetselected and no mana is
                // spent.
                if (RayTraceDestinationSelectedEntityAgent(byPlayer, Range) != null)
                {
                    Vec3d pos = RayTraceDestinationSelectedEntityAgent(byPlayer, Range).Pos.XYZ;


                    Entity entitytarget = RayTraceDestinationSelectedEntityAgent(byPlayer, Range);

                    // Dead targets fail with -targetisdead and cost no mana.
                    if (entitytarget.Alive)
                    {

                        // The client shows the particles; damage and the stability change only
                        // happen on the server.
                        int r = 55;
                        int g = 105;
                        int b = 105;
                        int a = 220;
                        int maxloop = 300;

                        // Spawns 300 particles in a half-sphere of radius 0.5 centred 4 blocks
                        // above the target. On the server the helper returns at once, so only the
                        // client draws them.
                        TrySpawnParticlesEntityCompletionSphereJudgement(byPlayer, maxloop, true, pos, r, g, b, a, 50, 0, 50, 35, 0.5f);
                        if (byPlayer.Api.World.Side.IsServer())
                        {
                            float damage = Damage;
                            // The modifier system is used only when the spell is found in
                            // FullSpellDictionary; otherwise the base Damage and Stats apply.
                            var spell = DravoLor.FullSpellDictionary[Id];
                            if (spell != null)
                            {
                                SpellcastingModifierSystemRM damagemodifier = new SpellcastingModifierSystemRM();
                                damage = damagemodifier.CalculateModifiedSpellAttributeDamage(byPlayer, Id);
                            }

                            // The damage source is the casting player, the type is Injury and the
                            // element is rust. Enum.Parse on rust's own name gives back rust.
                            entitytarget.ReceiveDamage(
                                new ElementalDamageSource()
                                {
                                    Source = EnumDamageSource.Unknown,
                                    SourceEntity = byPlayer,
                                    Type = EnumDamageType.Injury,
                                    ElementalType = (EnumMagicElement)Enum.Parse(typeof(EnumMagicElement), EnumMagicElement.rust.ToString())
                                },
                                damage);


                            float stats = Stats;
                            if (spell != null)
                            {
                                SpellcastingModifierSystemRM statsmodifier = new SpellcastingModifierSystemRM();
                                stats = statsmodifier.CalculateModifiedSpellAttributeStats(byPlayer, Id);
                            }

                            // Increase temporal stability
                            if (byPlayer.Api.World.Config.HasAttribute("temporalStability") && byPlayer.Api.World.Config.GetBool("temporalStability", false))
                            {
                                // The below-1 check happens before the addition, so the stored
                                // value can pass 1. For example, 0.7 plus stats of 0.5 stores 1.2.
                                // A missing value starts at 0.
                                if (byPlayer.WatchedAttributes.GetDouble("temporalStability", 0) < 1)
                                {
                                    byPlayer.WatchedAttributes.SetDouble("temporalStability", byPlayer.WatchedAttributes.GetDouble("temporalStability", 0) + stats);
                                }
                            }
                        }

                        // Mana is consumed on both client and server whenever the traced target
                        // was alive.
                        ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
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
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { return true; }

        /// <summary>
        /// Spawns maxloopIn particles on the lower half of a sphere around a point 4 blocks above
        /// blockposIn, on the client only. One particle-properties object is reused: each loop sets
        /// a new colour and base position on it before calling SpawnParticles.
        /// </summary>
        protected void TrySpawnParticlesEntityCompletionSphereJudgement(EntityPlayer player, int maxloopIn, bool finishedIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
        {
            if (player.World.Side.IsServer()) return;

            // Example: a target at (10, 64, 10) gives a centre of (10, 68, 10). With radius 0.5,
            // the particles then sit between Y 67.5 and 68.
            Vec3d blockposnudgeddown = blockposIn.AddCopy(0, 4, 0);

            AdvancedParticleProperties bps = new AdvancedParticleProperties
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
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),

                VertexFlags = 100,
                GravityEffect = NatFloat.createUniform(0f, 0f),
                LifeLength = NatFloat.createUniform(0.175f, 0f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,

                DieInLiquid = false,
                DieInAir = false
            };

            // Overrides the 0.8 average set above, so each spawn uses an average quantity of 1.2
            // while keeping the 0.1 variance.
            bps.Quantity.avg = 1.2f;

            for (int i = 0; i < maxloopIn; i++)
            {
                // Each channel gets its base plus Rand.Next(range), which adds 0 to range minus 1;
                // a range of 0 adds nothing.
                int r = rIn + player.World.Rand.Next(randomrIn);
                int g = gIn + player.World.Rand.Next(randomgIn);
                int b = bIn + player.World.Rand.Next(randombIn);
                int alpha = aIn + player.World.Rand.Next(randomaIn);
                // RGB is converted with RgbToHsvInts, and the three results plus alpha become
                // fixed HsvaColor values with zero variance.
                int[] hsl = ColorUtil.RgbToHsvInts(r, g, b);
                bps.HsvaColor = new NatFloat[]
                {
                    NatFloat.createUniform(hsl[0], 0),
                    NatFloat.createUniform(hsl[1], 0),
                    NatFloat.createUniform(hsl[2], 0),
                    NatFloat.createUniform(alpha, 0),
                };

                Vec3f posmod = new Vec3f(0f, -1f, 0f);
                // Random direction with X and Z in [-0.5, 0.5) and Y in (-1, 0], then normalised.
                // Every particle therefore sits at or below the centre's height.
                Vec3f dircurrent = new Vec3f(
                                            (float)player.World.Rand.NextDouble() - 0.50f,
                                            (float)-Math.Abs(player.World.Rand.NextDouble()),
                                            (float)player.World.Rand.NextDouble() - 0.50f
                                            ).Normalize();

                float speed = radiusIn;




                // Places the particle radiusIn away from the centre along that direction.
                Vec3d pos = blockposnudgeddown.AddCopy(dircurrent.X * radiusIn, dircurrent.Y * radiusIn, dircurrent.Z * radiusIn);
                bps.basePos.Set(pos.X, pos.Y, pos.Z);


                // Finished bursts give every particle a Y velocity of -30, from posmod (0,-1,0)
                // times 30. They also turn terrain collision off.
                if (finishedIn)
                {
                    float offset = 30f;
                    Vec3f dir = posmod * offset;
                    bps.Velocity[1].avg = dir.Y;

                    bps.TerrainCollision = false;
                }




                player.World.SpawnParticles(bps, null);
            }
        }
    }
}
