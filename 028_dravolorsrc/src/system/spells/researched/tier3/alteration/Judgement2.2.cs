/*
 * Implements a tier-three alteration spell that deals rust-element damage to one living creature
 * the caster is looking at. During the cast, each step traces for an entity within Range and, if
 * one is found, draws a particle sphere on it. When the cast ends, the target is traced again. A
 * living target gets a falling particle burst on the client and damage on the server, after which
 * ConsumeManaForSpell runs. A dead or missing target sends a failure message instead and costs no
 * mana. Cancelling is accepted in every case.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using static dravolor.src.DravoLor;
using System;
using dravolor.src.system.effects;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class Judgement2 : SpellBase
    {
        /// <summary>
        /// Fills the spell's fixed attributes from configSpell. Damage here is only the base value;
        /// on the server, OnCastStop may replace it with the modifier system's figure.
        /// </summary>
        public Judgement2() : base(ESpellNames.judgement2.ToString())
        {

            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.alteration.ToString();
            Element = EnumMagicElement.rust.ToString();
            ManaCost = configSpell.JUDGEMENT2_BASE_MANACOST;
            CastTime = configSpell.JUDGEMENT2_BASE_CASTTIME;
            Damage = configSpell.JUDGEMENT2_BASE_DAMAGE;
            Range = configSpell.JUDGEMENT2_BASE_RANGE;
            MoveWhileCasting = true;
            RunParticlesCasting = EParticleSpellEffects.castingneutral.ToString();
            // School holds the alteration enum name, so the path resolves to
            // dravolor:sounds/effects/castcomplete-alteration.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");

        }

        /// <summary>
        /// Left empty, so all visible work happens in OnCastStep and OnCastStop.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }//end onCastStart

        /// <summary>
        /// Only draws casting feedback. It returns false in every case, whether or not the caster
        /// is a player or a target was found.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            if (byEntity is EntityPlayer player)
            {

                // Non-player casters, and casts with no entity within Range, produce no particles.
                if (RayTraceDestinationSelectedEntityAgent(player, Range) != null)
                {
                    Vec3d originalPos = RayTraceDestinationSelectedEntityAgent(player, Range).Pos.XYZ;

                    // Base colour 105,105,100 with alpha 220. The random spreads below go with it
                    // to the sphere helper.
                    int r = 105;
                    int g = 105;
                    int b = 100;
                    int a = 220;

                    int randomr = 25;
                    int randomg = 50;
                    int randomb = 5;
                    int randoma = 35;

                    float radius = 0.75f;
                    TrySpawnParticlesEntitySelectionSphere(player, 10, false, 250, originalPos, r, g, b, a, randomr, randomg, randomb, randoma, radius);

                }//if (RayTraceDestinationSelectedEntityAgent != null)

            }//end if (byEntity is EntityPlayer player)

            return false;

        }//end OnCastStep
        
        /// <summary>
        /// Finishes the cast by tracing for the target again, then either applies the hit or
        /// reports why not. Mana is charged only on the living-target path.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {

            if (byEntity is EntityPlayer player)
            {

                if (RayTraceDestinationSelectedEntityAgent(player, Range) != null)
                {

                    Vec3d originalPos = RayTraceDestinationSelectedEntityAgent(player, Range).Pos.XYZ;
                    Entity entity = RayTraceDestinationSelectedEntityAgent(player, Range);
                    int r = 105;
                    int g = 105;
                    int b = 100;
                    int a = 220;

                    // Dead targets are rejected before any particles, damage or mana cost.
                    if (entity.Alive)
                    {

                        // The client shows the completion effect; damage is started only on the
                        // server, so the client never applies the hit.
                        TrySpawnParticlesEntityCompletionSphereJudgement(player, 300, true, originalPos, r, g, b, a, 25, 50, 5, 35, 0.5f);
                        if (player.Api.World.Side.IsServer())//side server
                        {

                            //server do your thing

                            float totaldamage = Damage;

                            #region Modified Spell Attributes
                            // When this branch runs, the modifier system's result replaces the
                            // base Damage outright instead of adding to it. The spell variable is
                            // used only for the type test.
                            if (FullSpellDictionary[Id] is SpellBase spell)//if spell exists
                            {
                                SpellcastingModifierSystemRM spellmod = new SpellcastingModifierSystemRM();
                                totaldamage = spellmod.CalculateModifiedSpellAttributeDamage(player, Id);
                            }
                            #endregion

                            // The hit is an injury from an unknown source, with the caster as
                            // source entity. The Enum.Parse of rust's own name yields rust,
                            // matching the Element set in the constructor.
                            entity.ReceiveDamage(new ElementalDamageSource()
                            {
                                Source = EnumDamageSource.Unknown,
                                SourceEntity = player,
                                Type = EnumDamageType.Injury,
                                ElementalType = (EnumMagicElement)Enum.Parse(typeof(EnumMagicElement), EnumMagicElement.rust.ToString())
                            }, totaldamage);

                        }//end if (byEntity.World.Side == EnumAppSide.Server)//side server

                        // Sits outside the server check, so it runs on whichever side executes
                        // OnCastStop.
                        ConsumeManaForSpell(player, Id, isspellscrollIn);

                    }//end check if target alive
                    else
                    {
                        // Only reached when a target was found but is not alive.
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisdead");

                    }//end else not alive

                }//end entitydestination
                else
                {
                    // Reached when the trace finds no entity within Range.
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");

                }

            }//end if (byEntity is EntityPlayer player)

        }//end OnCastStop

        /// <summary>
        /// Accepts every cancel, whatever the reason or time used. Damage and mana are only handled
        /// in OnCastStop, so nothing needs undoing.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            return true;//on cast cancelled

        }//end OnCastCancel

        /// <summary>
        /// Client-only completion burst. It spawns maxloopIn particles, each with its own random
        /// colour, on the lower half of a sphere of radius radiusIn centred four blocks above
        /// blockposIn.
        /// </summary>
        protected void TrySpawnParticlesEntityCompletionSphereJudgement(EntityPlayer player, int maxloopIn, bool finishedIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
        {

            // On the server this returns at once, so a call from shared code draws nothing there.
            if (player.World.Side.IsServer()) return;//ends the code here

            // AddCopy leaves blockposIn untouched. For a target at Y 70, the centre sits at Y 74.
            Vec3d offsetblockpos = blockposIn.AddCopy(0, 4, 0);//this offsets the particles

            AdvancedParticleProperties particlespropsone;

            // One properties object serves every spawn. Colour, base position and, when finished,
            // Y velocity are overwritten each loop before SpawnParticles reads them.
            particlespropsone = new AdvancedParticleProperties()
            {
                Quantity = NatFloat.createUniform(0.8f, 0.1f),

                Velocity = new NatFloat[]
                {
                    NatFloat.createUniform(0, 0),//x vecloity
                    NatFloat.createUniform(0, 0),//y velocity
                    NatFloat.createUniform(0, 0),//z Velocity
                },

                VelocityEvolve = new EvolvingNatFloat[]
                {
                    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f),
                    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f),
                    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f),

                },

                Size = NatFloat.createUniform(0.35f, 0.12f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),

                VertexFlags = 100,
                GravityEffect = NatFloat.createUniform(0, 0),
                LifeLength = NatFloat.createUniform(0.175f, 0),

                ParticleModel = EnumParticleModel.Quad,

                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false,

            };

            // Replaces the 0.8 average set above, leaving quantity at 1.2 with a 0.1 spread.
            particlespropsone.Quantity.avg = 1.2f;

            for (int i = 0; i < maxloopIn; i++)
            {

                // Rand.Next(n) returns 0 to n-1. With the values from OnCastStop, red ranges 105
                // to 129, green 105 to 154, blue 100 to 104 and alpha 220 to 254.
                int r = rIn + player.World.Rand.Next(randomrIn);
                int g = gIn + player.World.Rand.Next(randomgIn);
                int b = bIn + player.World.Rand.Next(randombIn);
                int a = aIn + player.World.Rand.Next(randomaIn);

                // Only red, green and blue are converted to HSV; alpha goes in directly as the
                // fourth channel.
                int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);

                particlespropsone.HsvaColor = new NatFloat[]{
                    NatFloat.createUniform(hsv[0], 0),
                    NatFloat.createUniform(hsv[1], 0),
                    NatFloat.createUniform(hsv[2], 0),
                    NatFloat.createUniform(a, 0),};

                Vec3f upVec = new Vec3f(0, -1, 0);

                //creating the XYZ position of the current render point
                Vec3f randomVec = new Vec3f((float)(player.World.Rand.NextDouble() - 0.5), (float)(-Math.Abs(player.World.Rand.NextDouble())), (float)(player.World.Rand.NextDouble() - 0.5)).Normalize();

                float R = radiusIn; //radius around which to render particles

                // The direction's Y is minus the absolute value of a random number. After
                // normalising, every point lies at or below the centre, at distance radiusIn from
                // it; with 0.5, that is half a block.
                Vec3d point = offsetblockpos.AddCopy(randomVec.X * radiusIn, randomVec.Y * radiusIn, randomVec.Z * radiusIn);//this is the particle render position

                particlespropsone.basePos.Set(point.X, point.Y, point.Z);//setting the particle render position

                // With finishedIn false, the particle keeps zero velocity and its default terrain
                // collision.
                if (finishedIn)
                {

                    float speed = 30;

                    // upVec is (0,-1,0), so the Y velocity average becomes -30 and each particle
                    // moves straight down. X and Z stay at zero.
                    Vec3f particlevelocity = upVec * speed;

                    particlespropsone.Velocity[1].avg = particlevelocity.Y;
                    // Terrain collision is off, so the falling particles are not stopped by
                    // blocks.
                    particlespropsone.TerrainCollision = false;

                }//end if finished

                // Each iteration makes one spawn call with that iteration's values, so
                // OnCastStop's 300 gives 300 calls.
                player.World.SpawnParticles(particlespropsone);

            }//end for

        }//end TrySpawnParticlesEntityCompletionSphereJudgement

    }//end class
}//end namespace
