/*
 * Defines a tier-two neutral alteration attack that hits a living entity the caster is looking at
 * with rust-element injury damage, and can be cast while moving. While casting, OnCastStep draws a
 * selection sphere around any entity in range. On release, OnCastStop finds the target again. On
 * the server it then computes the modified damage, checks CanDamageTarget, applies an
 * ElementalDamageSource and charges mana. A missing, dead or invalid target ends the cast with a
 * failure message and no mana spent. TrySpawnParticlesEntityCompletionSphereJudgement spreads
 * particles over a small sphere above a position and, when finished, sends them straight down.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier2.alteration
{
    public class Judgement1 : SpellBase
    {
        /// <summary>
        /// Damage and range come from config. Element is set to rust, and the damage source built
        /// below uses the same element.
        /// </summary>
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
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(
            ItemSlot itemslot, 
            EntityAgent byEntity, 
            BlockSelection blockSel, 
            EntitySelection entitySel, 
            bool firstEvent, 
            ref EnumHandHandling handling, 
            bool isspellscrollIn, 
            bool inprismofmagnificationIn, 
            bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Each tick traces for a target twice, once to test and once for its position, and draws a
        /// selection sphere there. It returns false whether or not a target was found.
        /// </summary>
        public override bool OnCastStep(
            float secondsUsed, 
            ItemSlot slot, 
            EntityAgent byEntity, 
            BlockSelection blockSel, 
            EntitySelection entitySel, 
            bool isspellscrollIn, 
            bool inprismofmagnificationIn, 
            bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer player)
            {
                if (this.RayTraceDestinationSelectedEntityAgent(player, this.Range) != null)
                {
                    Vintagestory.API.MathTools.Vec3d pos = this.RayTraceDestinationSelectedEntityAgent(player, this.Range).Pos.XYZ;

                    int maxloopsmall = 105;
                    int rValueDesired = 105;
                    int gValueDesired = 100;
                    int bValueDesired = 220;

                    this.TrySpawnParticlesEntitySelectionSphere(
                        player,
                        10,
                        false,
                        250,
                        pos,

                        maxloopsmall,
                        rValueDesired,
                        gValueDesired,
                        bValueDesired,
                        25,
                        50,
                        5, 
                        35,

                        0.75f);
                }
            }

            return false;
        }

        public override void OnCastStop(
            float secondsUsed, 
            ItemSlot slot, 
            EntityAgent byEntity, 
            BlockSelection blockSel, 
            EntitySelection entitySel, 
            bool isspellscrollIn, 
            bool inprismofmagnificationIn, 
            bool inprismofduplicationIn, 
            float durationleftafterlogoutIn,
            bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer player)
            {
                // The same ray is traced three times: to test for a hit, to read the position and
                // to get the entity itself. All three are expected to find the same agent within
                // Range.
                if (this.RayTraceDestinationSelectedEntityAgent(player, this.Range) != null)
                {
                    Vintagestory.API.MathTools.Vec3d pos = this.RayTraceDestinationSelectedEntityAgent(player, this.Range).Pos.XYZ;
                    Entity entity = this.RayTraceDestinationSelectedEntityAgent(player, this.Range);

                    // These four values fill the r, g, b and a parameters of the completion
                    // helper, in that order. 25, 50, 5 and 35 are passed as the matching random
                    // spreads.
                    int rValueDesired = 105;
                    int gValueDesired = 105;
                    int bValueDesired = 100;
                    int aValueDesired = 220;

                    // A dead target fails with a message on either side. For a living target
                    // the client shows the completion burst and the server does the rest.
                    if (entity.Alive)
                    {
                        this.TrySpawnParticlesEntityCompletionSphereJudgement(
                            player, 
                            300, 
                            true, 
                            pos,

                            rValueDesired,
                            gValueDesired,
                            bValueDesired,
                            aValueDesired,
                            25,
                            50,
                            5, 
                            35,

                            0.5f);
                        if (player.Api.World.Side.IsServer())
                        {
                            // Starts from the base Damage. When the spell's entry in
                            // FullSpellDictionary is a SpellBase, that value is replaced by the
                            // caster's modified damage, and a new SpellcastingModifierSystemRM is
                            // created on each cast to compute it.
                            float damageamount = this.Damage;
                            if (DravoLor.FullSpellDictionary[this.Id] is SpellBase spell)
                            {
                                SpellcastingModifierSystemRM sms = new SpellcastingModifierSystemRM();
                                damageamount = sms.CalculateModifiedSpellAttributeDamage(player, this.Id);
                            }

                            // CanDamageTarget decides whether this player may hurt this entity.
                            // Only then is damage dealt and mana charged; otherwise the cast fails
                            // as an invalid target.
                            if (this.CanDamageTarget(player, entity))
                            {
                                // The player is named as both source and cause. Parsing the rust
                                // enum's own name gives EnumMagicElement.rust as the element.
                                entity.ReceiveDamage(new ElementalDamageSource()
                                {
                                    Source = EnumDamageSource.Player,
                                    SourceEntity = player,
                                    CauseEntity = player,
                                    Type = EnumDamageType.Injury,
                                    ElementalType = (EnumMagicElement)Enum.Parse(typeof(EnumMagicElement), EnumMagicElement.rust.ToString())
                                }, damageamount);

                                this.ConsumeManaForSpell(player, this.Id, isspellscrollIn);
                            }
                            else
                            {
                                this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                                return;
                            }
                        }
                    }
                    else
                    {
                        this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisdead");
                        return;
                    }
                }
                else
                {
                    // No entity within Range: the cast fails and nothing is spent.
                    this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
                    return;
                }
            }
        }
        /// <summary>
        /// Always returns true, whatever the cancel reason.
        /// </summary>
        public override bool OnCastCancel(
            float secondsUsed, 
            ItemSlot slot, 
            EntityAgent byEntity, 
            BlockSelection blockSel, 
            EntitySelection entitySel, 
            EnumItemUseCancelReason cancelReason, 
            bool isspellscrollIn, 
            bool inprismofmagnificationIn, 
            bool inprismofduplicationIn)
        {
            return true;
        }
        /// <summary>
        /// Builds one particle template and spawns it maxloopIn times, giving it a new colour and
        /// start point on each pass. Particles start on the lower half of a sphere of radius
        /// radiusIn, centred four blocks above blockposIn. With finishedIn set, they get a vertical
        /// velocity of -30.
        /// </summary>
        protected void TrySpawnParticlesEntityCompletionSphereJudgement(
            EntityPlayer player,
            int maxloopIn,
            bool finishedIn,
            Vintagestory.API.MathTools.Vec3d blockposIn,

            int rIn,
            int gIn,
            int bIn,
            int aIn,
            int randomrIn,
            int randomgIn,
            int randombIn,
            int randomaIn,
            float radiusIn)
        {
            // Returns at once on the server; spawning happens only on the client side.
            if (player.World.Side.IsServer()) return;

            // Centre of the sphere, four blocks above the given position: a target at Y 70 gives a
            // centre at Y 74.
            Vec3d adjustedpos = blockposIn.AddCopy(0, 4, 0);

            // The template has zero base velocity, no gravity, a 0.175 life length and opacity
            // that falls linearly. Without finishedIn, the particles hang briefly in place and
            // fade.
            AdvancedParticleProperties memory = new AdvancedParticleProperties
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
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
                VertexFlags = 100,
                GravityEffect = NatFloat.createUniform(0f, 0f),
                LifeLength = NatFloat.createUniform(0.175f, 0f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            // Replaces the quantity average of 0.8 set just above, so each spawn uses 1.2 with a
            // variance of 0.1.
            memory.Quantity.avg = 1.2f;

            for (int i = 0; i < maxloopIn; i++)
            {
                // Rand.Next(n) adds 0 to n-1. With r 105 and a spread of 25, red lands between 105
                // and 129; blue, with a spread of 5, lands between 100 and 104.
                int r = (int)(rIn + player.World.Rand.Next(randomrIn));
                int g = (int)(gIn + player.World.Rand.Next(randomgIn));
                int b = (int)(bIn + player.World.Rand.Next(randombIn));
                int a = (int)(aIn + player.World.Rand.Next(randomaIn));

                // The template takes its colour as HsvaColor, so the RGB triple is converted to
                // HSV while alpha is copied across unchanged.
                int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);

                memory.HsvaColor = new NatFloat[]
                {
                    NatFloat.createUniform(hsv[0], 0f),
                    NatFloat.createUniform(hsv[1], 0f),
                    NatFloat.createUniform(hsv[2], 0f),
                    NatFloat.createUniform(a, 0f)
                };

                // Direction used for the finished burst: straight down.
                Vec3f positionIn = new Vec3f(0, -1, 0);

                // X and Z fall between -0.5 and 0.5, and Y between -1 and 0. After normalising,
                // the direction never points upward. Scaled by the 0.5 radius from the call above,
                // each particle starts up to half a block below or beside the centre.
                Vec3f dir = new Vec3f(
                    (float)(player.World.Rand.NextDouble() - 0.5),
                    (float)-Math.Abs(player.World.Rand.NextDouble()),
                    (float)(player.World.Rand.NextDouble() - 0.5)
                ).Normalize();

                float radius = radiusIn;
                Vec3d blockpos = adjustedpos.AddCopy(
                    dir.X * radiusIn,
                    dir.Y * radiusIn,
                    dir.Z * radiusIn
                );

                // basePos is set in place on the shared template, so each pass overwrites the
                // previous position before spawning.
                memory.basePos.Set(blockpos.X, blockpos.Y, blockpos.Z);

                // With finishedIn set, the Y velocity becomes -1 × 30 = -30 and terrain collision
                // is turned off, so the particles shoot down onto the target without stopping at
                // blocks.
                if (finishedIn == true)
                {
                    float speed = 30f;
                    Vec3f jumpVel = positionIn * speed;

                    memory.Velocity[1].avg = jumpVel.Y;

                    memory.TerrainCollision = false;
                }

                // Every pass spawns from the same mutated template, so the colour and position
                // must already be set before this call.
                player.World.SpawnParticles(memory, null);
            }
        }
    }
}
