/*
 * Defines a tier 2 rust-element alteration spell that damages one living creature the caster is
 * looking at. The constructor takes mana cost, cast time, damage and range from the spell config.
 * While the cast is held, OnCastStep marks the ray-traced target with a particle sphere on every
 * step. OnCastStop traces the target again and checks that it is alive; it then plays a downward
 * particle burst on the client, applies modified damage on the server and consumes mana. Casts by
 * non-player entities do nothing.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.alteration
{
    public class Judgement1 : SpellBase
    {
        public Judgement1() : base(ESpellNames.judgement1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.Element = EnumMagicElement.rust.ToString();
            this.ManaCost = DravoLor.configSpell.JUDGEMENT1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.JUDGEMENT1_BASE_CASTTIME;
            this.Damage = DravoLor.configSpell.JUDGEMENT1_BASE_DAMAGE;
            this.Range = DravoLor.configSpell.JUDGEMENT1_BASE_RANGE;
            this.MoveWhileCasting = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutral.ToString();
            // School is "alteration", so the sound resolves to
            // dravolor:sounds/effects/castcomplete-alteration.ogg, and changing School changes
            // which file is loaded.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }
        /// <summary>
        /// Only draws a targeting effect on each step of the held cast. It deals no damage, spends
        /// no mana and returns false whether or not a target was found.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            //Particles
            if (byEntity is EntityPlayer)
            {
                EntityPlayer playerOwner = (EntityPlayer)byEntity;
                if (RayTraceDestinationSelectedEntityAgent(playerOwner, Range) != null)
                {
                    Vec3d position = RayTraceDestinationSelectedEntityAgent(playerOwner, Range).Pos.XYZ;
                    // These are the base RGBA values. The same numbers and spreads are passed to
                    // the completion burst in OnCastStop, so both effects share a colour range.
                    int r = 105;
                    int g = 105;
                    int b = 100;
                    int a = 220;
                    TrySpawnParticlesEntitySelectionSphere(playerOwner, 10, false, 250f, position, r, g, b, a, 25, 50, 5, 35, 0.75f);
                }
            }
            return false;
        }
        /// <summary>
        /// The target must exist within Range and be alive. Otherwise the player gets a failure
        /// message with the suffix "-targetisdead" or "-notargetselected", and in both failure
        /// cases no damage is dealt and no mana is spent.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer playerOwner = (EntityPlayer)byEntity;
                if (RayTraceDestinationSelectedEntityAgent(playerOwner, Range) != null)
                {
                    Vec3d position = RayTraceDestinationSelectedEntityAgent(playerOwner, Range).Pos.XYZ;
                    Vintagestory.API.Common.Entities.Entity targetEntity = RayTraceDestinationSelectedEntityAgent(playerOwner, Range);
                    //Particles
                    int r1 = 105;
                    int g1 = 105;
                    int b1 = 100;
                    int a1 = 220;
                    if (targetEntity.Alive)
                    {
                        // The client shows the completion particles and damage runs only on the
                        // server, but mana is consumed on both sides.
                        TrySpawnParticlesEntityCompletionSphereJudgement(playerOwner, 300, true, position, r1, g1, b1, a1, 25, 50, 5, 35, 0.5f);
                        if (playerOwner.Api.World.Side.IsServer())
                        {
                            // Starts from the base config damage. When the entry for Id in
                            // FullSpellDictionary is non-null, this is replaced by the
                            // player-modified value from SpellcastingModifierSystemRM.
                            float damage = this.Damage;
                            if (DravoLor.FullSpellDictionary[Id] != null)
                            {
                                SpellcastingModifierSystemRM SpellcastingModifierSystemRMInstance = new SpellcastingModifierSystemRM();
                                damage = SpellcastingModifierSystemRMInstance.CalculateModifiedSpellAttributeDamage(playerOwner, Id);
                            }
                            targetEntity.ReceiveDamage(new ElementalDamageSource
                            {
                                Source = EnumDamageSource.Entity,
                                SourceEntity = playerOwner,
                                Type = EnumDamageType.Injury,
                                ElementalType = (EnumMagicElement)Enum.Parse(typeof(EnumMagicElement), EnumMagicElement.rust.ToString()),
                            }, damage);
                        }
                        ConsumeManaForSpell(playerOwner, Id, isspellscrollIn);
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
        /// <summary>
        /// Returns true for every cancel reason. Nothing is applied or spent before OnCastStop, so
        /// a cancelled cast has nothing to undo.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        /// <summary>
        /// Spawns maxloopIn single particles around a point 4 blocks above blockposIn, on the
        /// client only. The server branch is empty, so server-side calls draw nothing.
        /// </summary>
        protected void TrySpawnParticlesEntityCompletionSphereJudgement(EntityPlayer player, int maxloopIn, bool finishedIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
        {
            if (player.World.Side.IsServer())
            {

            }
            else
            {
                Vec3d blockpos = blockposIn.AddCopy(0, 4, 0);
                AdvancedParticleProperties bps;
               
                // The template is built once and then changed inside the loop, so each
                // SpawnParticles call uses whatever colour, position and velocity it holds at that
                // moment. Zero velocity and gravity keep the particles still unless finishedIn
                // gives them speed, and each particle lives 0.175 s.
                AdvancedParticleProperties APPNew = new AdvancedParticleProperties
                {
                    Quantity = NatFloat.createUniform(0.8f, 0.1f),
                    Velocity = new NatFloat[]
                    {
                        NatFloat.createUniform(0f, 0f),
                        NatFloat.createUniform(0f, 0f),
                        NatFloat.createUniform(0f, 0f)
                    },
                    VelocityEvolve = new EvolvingNatFloat[]
                    {
                        EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f),
                        EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f),
                        EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f)
                    },
                    Size = NatFloat.createUniform(0.35f, 0.12f),
                    SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.SINUS, 0),
                    OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
                    VertexFlags = 100,
                    GravityEffect = NatFloat.createUniform(0f, 0f),
                    LifeLength = NatFloat.createUniform(0.175f, 0),
                    ParticleModel = EnumParticleModel.Quad,
                    SelfPropelled = true,
                    DieInLiquid = false,
                    DieInAir = false,
                };
                bps = APPNew;
                // Overrides the 0.8 average set above, so each spawn uses 1.2 with a spread of
                // 0.1, which is about 1.1 to 1.3 particles.
                bps.Quantity.avg = 1.2f;

                for (int i = 0; i < maxloopIn; i++)
                {
                    // Random.Next(n) returns 0 to n-1. With the values from OnCastStop, r falls in
                    // 105–129, g in 105–154, b in 100–104 and alpha in 220–254, and the result is
                    // then converted to HSV for the particle colour.
                    int r = rIn + player.World.Rand.Next(randomrIn);
                    int g = gIn + player.World.Rand.Next(randomgIn);
                    int b = bIn + player.World.Rand.Next(randombIn);
                    int a = aIn + player.World.Rand.Next(randomaIn);

                    int[] hsvInts = ColorUtil.RgbToHsvInts(r, g, b);
                    bps.HsvaColor = new NatFloat[]
                    {
                        NatFloat.createUniform(hsvInts[0], 0f),
                        NatFloat.createUniform(hsvInts[1], 0f),
                        NatFloat.createUniform(hsvInts[2], 0),
                        NatFloat.createUniform(a, 0f)
                    };

                    Vec3f initialDirection = new Vec3f(0f, -1f, 0f);
                    // X and Z lie in -0.5 to 0.5 and Y in -1 to 0, so after normalizing, the point
                    // sits on the lower half of a unit sphere. Scaled by radiusIn (0.5 from
                    // OnCastStop), each particle starts up to half a block below the raised
                    // centre, or level with it.
                    Vec3f randomPositionOnCircle = new Vec3f(
                        (float)(player.World.Rand.NextDouble() - 0.5),
                        (float)(-Math.Abs(player.World.Rand.NextDouble())), //negative
                        (float)(player.World.Rand.NextDouble() - 0.5)
                    ).Normalize();

                    Vec3d startingPositionOppositeSide = blockpos.AddCopy(randomPositionOnCircle.X * radiusIn, randomPositionOnCircle.Y * radiusIn, randomPositionOnCircle.Z * radiusIn);

                    bps.basePos.Set(startingPositionOppositeSide.X, startingPositionOppositeSide.Y, startingPositionOppositeSide.Z);

                    if (finishedIn)
                    {
                        // With finishedIn set, every particle gets a Y velocity of -30 ((0,-1,0)
                        // times 30) and ignores terrain. The burst therefore streaks down from
                        // above the target rather than stopping on blocks.
                        float fastvelocity = 30.0f;
                        Vec3f direction = initialDirection * fastvelocity;
                        bps.Velocity[1].avg = direction.Y;
                        bps.TerrainCollision = false;
                    }
                    player.World.SpawnParticles(bps);
                }
            }
        }
    }
}
