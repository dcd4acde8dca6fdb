/*
 * Defines a tier 2 incantation. When the cast finishes on a living entity within Range of the
 * caster's aim, it damages that entity and raises the caster's temporal stability. The constructor
 * reads cost, cast time, damage, stat and range from the spell config. While the spell is held,
 * OnCastStep only draws a targeting sphere at whatever the ray trace hits. OnCastStop traces
 * again, spawns a falling particle burst on the client, applies modified damage and the stability
 * gain on the server, and calls ConsumeManaForSpell on both sides. It sends a failure message when
 * there is no target or the target is dead.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.incantation
{
    public class Siphon1 : SpellBase
    {
        /// <summary>
        /// The spell name enum value, as a string, is passed to the base class; it is the Id later
        /// used to look the spell up in DravoLor.FullSpellDictionary and to charge mana.
        /// </summary>
        public Siphon1() : base(ESpellNames.siphon1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.incantation.ToString();

            //spell attributes
            ManaCost = DravoLor.configSpell.SIPHON1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SIPHON1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.SIPHON1_BASE_DAMAGE; //finishing damage, 0 = no damage on cast complete
            // Stats is not a damage value here: OnCastStop uses it as the amount added to the
            // caster's temporal stability.
            Stats = DravoLor.configSpell.SIPHON1_BASE_STATS;
            // Range is the maximum distance passed to every RayTraceDestinationSelectedEntityAgent
            // call in this class.
            Range = DravoLor.configSpell.SIPHON1_BASE_RANGE;

            //spell property
            MoveWhileCasting = true; //Can you move while casting.

            //visual and audio effects
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();

            //spell casting success/complete sound
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        //---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---
        //---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---


        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            //noop
        }

        /// <summary>
        /// Runs each tick while the spell is held and never changes game state. It only shows where
        /// the spell would land, and it always returns false so the casting cycle goes on until
        /// release.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            //server to client judgment attack particle call trigger
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byEntityPlayer = (EntityPlayer)byEntity;
                // A null result means the ray trace within Range hit no entity, so no sphere is
                // drawn. Otherwise the trace is repeated on the next line to read the target's
                // position.
                if (RayTraceDestinationSelectedEntityAgent(byEntityPlayer, Range) != null) //check if client is targetting the entity
                {
                    Vec3d TargetEntityPos = RayTraceDestinationSelectedEntityAgent(byEntityPlayer, Range).Pos.XYZ;
                    //particle color info
                    int r = 55; int g = 105; int b = 105; int a = 220;
                    // The base colour 55,105,105 with alpha 220 is passed together with random
                    // spreads of 50 for each colour channel and 35 for alpha, so each particle's
                    // tint varies.
                    TrySpawnParticlesEntitySelectionSphere(byEntityPlayer, 10, false, 250, TargetEntityPos, r, g, b, a, 50, 50, 50, 35, 0.75f);
                }
            }

            // Returning false keeps the cast running instead of ending it from inside the step.
            return false;
        }

        /// <summary>
        /// Called when the cast is released. Every effect depends on a fresh ray trace at this
        /// moment, so a target that was aimed at during the steps but is no longer under the
        /// crosshair gets "-notargetselected".
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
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
                    // Dead targets are rejected with "-targetisdead"; no particles, damage or mana
                    // cost follow.
                    if (TargetEntity.Alive)
                    {
                        // Damage and the stability gain are server only; the mana call below runs
                        // on both sides whenever the target is alive.
                        //run client particle function
                        TrySpawnParticlesEntityCompletionSphereJudgement(byEntityPlayer, 300, true, TargetEntityPos, r, g, b, a, 50, 0, 50, 35, 0.5f);
                        if (byEntityPlayer.Api.World.Side.IsServer()) //check for server
                        {
                            //run damage to entity logic
                            float DamageModified = Damage;
                            // DamageModified starts as the config Damage. When the dictionary
                            // entry for this Id is not null, it is replaced by the modifier
                            // system's result for this player, so player-specific bonuses decide
                            // the final number.
                            SpellBase spellbase = DravoLor.FullSpellDictionary[Id]; //got spell from here.
                            if (spellbase != null)
                            {
                                SpellcastingModifierSystemRM spellcastmodifier = new SpellcastingModifierSystemRM();
                                DamageModified = spellcastmodifier.CalculateModifiedSpellAttributeDamage(byEntityPlayer, Id);
                            }
                            //damage source
                            ElementalDamageSource elementaldamagesource = new ElementalDamageSource();
                            elementaldamagesource.Source = EnumDamageSource.Entity;
                            elementaldamagesource.SourceEntity = byEntityPlayer;
                            elementaldamagesource.Type = EnumDamageType.Injury;
                            // Parsing the name of EnumMagicElement.rust gives back that same
                            // value, so the damage is always tagged as rust.
                            elementaldamagesource.ElementalType = (EnumMagicElement)Enum.Parse(typeof(EnumMagicElement), EnumMagicElement.rust.ToString());

                            // Applied with EnumDamageSource.Entity and the caster as SourceEntity,
                            // so the hit is attributed to the casting player.
                            TargetEntity.ReceiveDamage(elementaldamagesource, DamageModified);

                            //stat run code
                            float StatsModified = Stats;
                            SpellBase spellbasestats = DravoLor.FullSpellDictionary[Id]; //got spell from here.
                            if (spellbasestats != null)
                            {
                                SpellcastingModifierSystemRM spellcastmodifier = new SpellcastingModifierSystemRM();
                                // Same pattern as the damage: the config Stats is used unless the
                                // spell entry exists, in which case the modifier system's value
                                // for this player applies.
                                StatsModified = spellcastmodifier.CalculateModifiedSpellAttributeStats(byEntityPlayer, Id);
                            }

                            // The stability gain happens only when the world config has a
                            // temporalStability attribute and it is true; otherwise the siphon
                            // just deals damage.
                            if (byEntityPlayer.Api.World.Config.HasAttribute("temporalStability") && byEntityPlayer.Api.World.Config.GetBool("temporalStability", false))
                            {
                                // The gain is applied only when stability is under 1, and the sum
                                // is capped at 1.
                                if (byEntityPlayer.WatchedAttributes.GetDouble("temporalStability", 0) < 1)
                                {
                                    // Worked example: with stability 0.5 and StatsModified 0.25
                                    // the new value is 0.75; with stability 0.9 it is
                                    // Math.Min(1.0, 1.15) = 1.0.
                                    byEntityPlayer.WatchedAttributes.SetDouble("temporalStability", Math.Min(1.0, byEntityPlayer.WatchedAttributes.GetDouble("temporalStability", 0) + StatsModified));
                                }
                            }
                        }

                        //mana consumption
                        ConsumeManaForSpell(byEntityPlayer, Id, isspellscrollIn);
                    }
                    else
                    {
                        // Reached when the ray trace found an entity but its Alive flag is false.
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
        /// Returning true lets the cast be cancelled for any cancelReason, with no cleanup needed
        /// because nothing was applied before OnCastStop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            //no cancel reason really needed for player.
            return true;
        }


        //---CLIENT---CLIENT---CLIENT---CLIENT---CLIENT---CLIENT---CLIENT---CLIENT---CLIENT---CLIENT---CLIENT---

        protected void TrySpawnParticlesEntityCompletionSphereJudgement(EntityPlayer player, int maxloopIn, bool finishedIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
        {
            // Particles are a client-only effect, so a server-side call returns at once and
            // OnCastStop can call this on both sides.
            if (player.World.Side.IsServer()) { return; }
            // The sphere is centred 4 blocks above the target's position, not on the target
            // itself.
            Vec3d offsetVectorVec3d = blockposIn.AddCopy(0, 4, 0);
            //particle information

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
            // Overrides the Quantity average set in the initializer, so each spawn uses 1.2 with a
            // 0.1 variance.
            advancedPartProps.Quantity.avg = 1.2f;
            int maxloop = maxloopIn;
            // maxloopIn SpawnParticles calls are made, 300 from OnCastStop, and each one reuses
            // the same properties object after new colour and position are set.
            for (int i = 0; i < maxloop; i++)
            {
                // System.Random.Next(n) returns 0 to n-1, so with rIn 55 and randomrIn 50 red
                // ranges 55 to 104. A spread of 0 makes Next return 0, so green stays exactly 105
                // for the call in OnCastStop.
                int rv = rIn + player.World.Rand.Next(randomrIn);
                int gv = gIn + player.World.Rand.Next(randomgIn);
                int bv = bIn + player.World.Rand.Next(randombIn);
                int av = aIn + player.World.Rand.Next(randomaIn);
                // The particle properties take HSV rather than RGB, so the randomized RGB is
                // converted; alpha is passed through unchanged.
                int[] vhsv = ColorUtil.RgbToHsvInts(rv, gv, bv); //convert for particle color.
                advancedPartProps.HsvaColor = new[]
                {
            NatFloat.createUniform(vhsv[0], 0f),
            NatFloat.createUniform(vhsv[1], 0f),
            NatFloat.createUniform(vhsv[2], 0f),
            NatFloat.createUniform(av, 0f)
                };

                Vec3f direction = new Vec3f(0f, -1, 0);
                // X and Z are in -0.5 to 0.5 and Y is forced non-negative then negated, so after
                // Normalize the unit vector points into the lower hemisphere.
                Vec3f SphericalVec = new Vec3f((float)(player.World.Rand.NextDouble() - 0.5), (float)-Math.Abs(player.World.Rand.NextDouble()), (float)(player.World.Rand.NextDouble() - 0.5)).Normalize();

                float radius = radiusIn;
                // Scaling the unit vector by radiusIn puts each particle on a shell of that radius
                // below the centre; with 0.5 it spawns between 3.5 and 4 blocks above the target.
                Vec3d spiralvec = offsetVectorVec3d.AddCopy(SphericalVec.X * radiusIn, SphericalVec.Y * radiusIn, SphericalVec.Z * radiusIn);
                advancedPartProps.basePos.Set(spiralvec.X, spiralvec.Y, spiralvec.Z);

                // For a finished cast the Y velocity average becomes -30 (direction 0,-1,0 times
                // 30), so particles shoot downward onto the target, and terrain collision is
                // turned off so they pass through blocks.
                if (finishedIn)
                {
                    float velocityaddvalue = 30;
                    Vec3f velocityvec = direction * velocityaddvalue;
                    advancedPartProps.Velocity[1].avg = velocityvec.Y;
                    advancedPartProps.TerrainCollision = false;
                }

                player.World.SpawnParticles(advancedPartProps);
            }
        }
    }
}
