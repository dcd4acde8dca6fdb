/*
 * Raises the "generation" watched attribute of up to five non-player entities near the point the
 * casting player aims at, never past a configured maximum. While the cast is held, OnCastStep
 * traces from the player out to Range and draws a preview particle sphere at the hit point on each
 * step. OnCastStop traces again and draws an inward-rushing burst on the client. It then gathers
 * entities around the traced point, bumps each one's generation, and spends mana only if at least
 * one entity was found. Non-player casters get no effect in either step.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.items;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.general
{
    /// <summary>
    /// Spell whose real effect happens only at cast end; OnCastStart is empty and OnCastCancel
    /// returns true for any reason.
    /// </summary>
    public class BefriendAnimal3 : SpellBase
    {
        /// <summary>
        /// Tier, essence and school are fixed here, while cost, cast time, Stats and Range are read
        /// from the spell config. The success sound path is built from the lowercased school name,
        /// so with the general school it becomes
        /// "dravolor:sounds/effects/castcomplete-general.ogg".
        /// </summary>
        public BefriendAnimal3() : base(ESpellNames.befriendanimal3.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.BEFRIENDANIMAL3_BASE_MANACOST;
            CastTime = DravoLor.configSpell.BEFRIENDANIMAL3_BASE_CASTTIME;
            // Stats is later truncated to an int and used as the generation step, so a Stats of
            // 2.9 adds 2 per cast.
            Stats = DravoLor.configSpell.BEFRIENDANIMAL3_BASE_STATS;
            Range = DravoLor.configSpell.BEFRIENDANIMAL3_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        //================================================================================================
        //====================================ONCASTSTART=================================================

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            
        }

        //================================================================================================
        //====================================ONCASTSTEP==================================================

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            //==========RAYTRACE===========
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer;
                entityplayer = (EntityPlayer)byEntity;
                // The trace runs twice, once for the null test and once to take the point, both
                // with the same Range.
                if (RayTraceDestination(entityplayer, Range) != null)
                {
                    Vec3d raytracedestination = RayTraceDestination(entityplayer, Range);

                    //run particle expanding sphere
                    int addparticles = 20;
                    int particlesquantity = 250;
                    int particlesr = 220;
                    int particlesg = 220;
                    
                    // Draws the preview sphere at the traced point on every step the spell is
                    // held; nothing is drawn when the trace misses.
                    TrySpawnParticlesEntitySelectionSphere(entityplayer, 40, false, 250f, raytracedestination, addparticles, particlesquantity, particlesr, particlesg, 115, 15, 15, 35, 2.75f);
                }
            }

            // Returns false on every path, whether or not the trace hit.
            return false;
        }

        //================================================================================================
        //==========================================ONCASTSTOP============================================

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            // Only players proceed; any other EntityAgent leaves with no effect, message or mana
            // cost.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = (EntityPlayer)byEntity;

                //==========RAYTRACE===========
                Vec3d raytracedestination = RayTraceDestination(entityplayer, Range);
                if (RayTraceDestination(entityplayer, Range) != null)
                {
                    //run particle expanding sphere
                    int addparticles = 120;
                    int particlesquantity = 120;
                    int particlesr = 120;
                    int particlesg = 120;
                    // Argument order matters: the values named addparticles, particlesquantity,
                    // particlesr and particlesg fill the rIn, gIn, bIn and aIn slots, and 55, 155,
                    // 55, 135 are the random extras, so red comes out as 120 plus 0 to 54. 400
                    // iterations, finished true, speed 500 and radius 0.75 give a short inward
                    // burst.
                    TrySpawnParticlesEntitySelectionSphereBefriendAnimal(entityplayer, 400, true, 500f, raytracedestination, addparticles, particlesquantity, particlesr, particlesg, 55, 155, 55, 135, 0.75f);
                }
                //==========CHECK===========

                IPlayer byplayer = entityplayer.World.PlayerByUid(entityplayer.PlayerUID);
                
                //audio
                entityplayer.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), (Entity)entityplayer, byplayer, randomizePitch: false, 16,1);

                // Candidates come from the inherited area helper, called with the traced point and
                // 2.5.
                Entity[] nonplayerentitiesaffected = AOEGetAllNonPlayerEntities(entityplayer, raytracedestination, 2.5f);

                // At most five entities are processed, in the order the helper returns them; with
                // eight candidates the first five are handled and the rest ignored.
                int entitiesaffectermax = 5;
                int entitiesaffectecurrent = 0;

                //check
                bool somethingaffected = false;

                foreach (Entity entity in nonplayerentitiesaffected)
                {
                    // Checked before counting, so with a cap of 5 the sixth entity triggers the
                    // break.
                    if (entitiesaffectecurrent >= entitiesaffectermax)
                    {
                        break;
                    }
                    entitiesaffectecurrent++;
                    
                    // Set before the generation check, so an entity already at the maximum still
                    // counts as affected; the cast then succeeds and spends mana even if no
                    // generation changed.
                    somethingaffected = true;

                    // Generation is raised only below the configured maximum. The step is
                    // (int)Stats, clamped to the cap; for example, with a cap of 10 and a
                    // step of 3, a creature at 9 ends at 10.
                    if(entity.WatchedAttributes.GetInt("generation") < DravoLor.configSpell.BEFRIENDANIMAL3_BASE_MAXGENERATION)
                    {
                        entity.WatchedAttributes.SetInt("generation", System.Math.Min(entity.WatchedAttributes.GetInt("generation") + (int)Stats, DravoLor.configSpell.BEFRIENDANIMAL3_BASE_MAXGENERATION));
                        // Buff particles show only for entities whose generation actually rose;
                        // the 'as' cast yields null for entities that are not agents.
                        RunParticlesForSpellTypeBuff(entity as EntityAgent, EParticleSpellEffects.lightbuffeffect.ToString(), entityplayer.PlayerUID, Id.ToString());
                    }
                }

                // The success message is sent once per cast, not once per entity.
                if (somethingaffected)
                {
                    PlayerMessageGeneric(entityplayer, "msg-world-startspelleffect-befriendanimal3");
                }

                //==========CONSUME===========
                if (somethingaffected)
                {
                    somethingaffected = false;
                    // The success sound is played only from the server side.
                    if (entityplayer.World.Side == EnumAppSide.Server)
                    {
                        entityplayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityplayer.Pos.X, entityplayer.Pos.Y, entityplayer.Pos.Z, null, 1f, 16f, 0.5f);
                    }
                    // Mana is spent only when at least one entity was found; an empty area costs
                    // nothing and shows the no-target message instead.
                    ConsumeManaForSpell(entityplayer, Id, isspellscrollIn);
                }
                else
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
                }
            }
        }
        //================================================================================================
        //==================================CUSTOM FOR EFFECT=============================================
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        /// <summary>
        /// Client-side burst: for each of maxloopIn iterations it picks a random colour offset and
        /// a random point on a sphere of radiusIn around a centre half a block above blockposIn,
        /// then spawns one particle batch there. With finishedIn true, each batch also gets a
        /// random speed toward the centre and a longer lifetime.
        /// </summary>
        protected void TrySpawnParticlesEntitySelectionSphereBefriendAnimal(EntityPlayer player, int maxloopIn, bool finishedIn, float velocityIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
        {
            // On the server it returns at once, so the particles appear only where the client runs
            // this.
            if (player.World.Side == EnumAppSide.Server)
            {
                return;
            }

            Vec3d outerPos = blockposIn;

            AdvancedParticleProperties bps;
            // One properties object is built and then mutated on every iteration; each
            // SpawnParticles call uses the values set just before it.
            AdvancedParticleProperties particle = new AdvancedParticleProperties
            {
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[]
                {
                    NatFloat.createUniform(-0.2f, 0.4f),
                    NatFloat.createUniform(-0.2f, 0.4f),
                    NatFloat.createUniform(-0.2f, 0.4f)
                },
                VelocityEvolve = new EvolvingNatFloat[]
                {
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2F),
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2F),
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2F)
                },
                Size = NatFloat.createUniform(0.44f, 0.12f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.04F),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
                VertexFlags = 150,
                GravityEffect = NatFloat.createUniform(0.0f, 0.0f),
                LifeLength = NatFloat.createUniform(0.05f, 0.05f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false,
            };

            // bps and particle are the same object, not a copy.
            bps = particle;
            bps.Quantity.avg = 1.2f;
            // Zero position spread, so each batch starts exactly at the point later written into
            // basePos.
            bps.PosOffset[0].var = 0.0f;
            bps.PosOffset[1].var = 0.0f;
            bps.PosOffset[2].var = 0.0f;

            for (int i = 0; i < maxloopIn; i++)
            {
                // Random.Next(n) returns 0 to n-1, so with rIn 120 and randomrIn 55 red lies in
                // 120..174; alpha works the same way, 120 plus 0..134.
                int newr1 = rIn + player.World.Rand.Next(randomrIn);
                int newg1 = gIn + player.World.Rand.Next(randomgIn);
                int newb1 = bIn + player.World.Rand.Next(randombIn);
                int newa1 = aIn + player.World.Rand.Next(randomaIn);

                // The colour is converted to HSV and set with zero spread, so every particle of
                // one batch shares a single colour.
                int[] hsv1 = ColorUtil.RgbToHsvInts(newr1, newg1, newb1);
                bps.HsvaColor = new NatFloat[]{
                    NatFloat.createUniform(hsv1[0],0),
                    NatFloat.createUniform(hsv1[1],0),
                    NatFloat.createUniform(hsv1[2],0),
                    NatFloat.createUniform(newa1,0)
                };

                Vec3d center = outerPos.AddCopy(0, 0.5, 0);
                // A random vector in the unit cube around zero, normalized into a direction.
                Vec3f dirToCenter = new Vec3f(
                    (float)(player.Api.World.Rand.NextDouble() - 0.5),
                    (float)(player.Api.World.Rand.NextDouble() - 0.5),
                    (float)(player.Api.World.Rand.NextDouble() - 0.5)
                ).Normalize();

                float spawnRadius = radiusIn;
                // The spawn point lies on the sphere surface at centre plus direction times
                // radius; with radius 0.75 it sits 0.75 from the centre.
                Vec3d spawnPos = center.AddCopy(
                    dirToCenter.X * spawnRadius,
                    dirToCenter.Y * spawnRadius,
                    dirToCenter.Z * spawnRadius
                );

                bps.basePos.Set(spawnPos.X, spawnPos.Y, spawnPos.Z);

                // Points from the spawn point back to the centre, the reverse of the direction
                // above.
                Vec3f dirToBlock = new Vec3f(
                    (float)(center.X - spawnPos.X),
                    (float)(center.Y - spawnPos.Y),
                    (float)(center.Z - spawnPos.Z)
                ).Normalize();

                if (finishedIn == true)
                {
                    // Speed is velocityIn times a random factor in [0,1), so with 500 each batch
                    // moves inward at anywhere from 0 up to just under 500. The spread from the
                    // initializer still applies around this average.
                    float velocityMultiplier = velocityIn * (float)player.Api.World.Rand.NextDouble();
                    Vec3f finalVelo = dirToBlock * velocityMultiplier;

                    bps.Velocity[0].avg = finalVelo.X;
                    bps.Velocity[1].avg = finalVelo.Y;
                    bps.Velocity[2].avg = finalVelo.Z;
                    
                    // Because bps is shared, this lifetime stays set for all later iterations too.
                    bps.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                    bps.TerrainCollision = false;

                }

                // One spawn call per iteration, so maxloopIn sets the number of batches.
                player.World.SpawnParticles(bps);
            }
        }
    }
}
