/*
 * Casts an area blast of the rust element at the point the caster's view ray reaches, within the
 * spell's range. While the cast is held, each step draws a small grey particle puff at that point.
 * On release, the server spawns explosion fire and trail particles there, and the client draws a
 * 400-particle burst that collapses toward the point. Both sides play two sounds, damage entities
 * around the point using the base damage, and then consume mana. An invalid target ends the cast
 * early with a failure message, before any mana is spent.
 */
using System;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.evocation
{
    /// <summary>
    /// Spell definition that keeps no state of its own; every value it uses comes from the base
    /// properties set in the constructor.
    /// </summary>
    public class Cataclysm1: SpellBase
    {
        /// <summary>
        /// The spell id passed to the base is the enum name, so it must match the cataclysm1 entry
        /// that the rest of the spell system looks up.
        /// </summary>
        public Cataclysm1() : base
        (
            ESpellNames.cataclysm1.ToString()
        )
        {
            // Tier, essence, school and element are stored as enum-name strings, so comparisons
            // elsewhere are on those exact lowercase names.
            Tier=3;
            EssenceType=ESpellEssenceType.neutral.ToString();
            School=ESpellSchool.evocation.ToString();
            Element=EnumMagicElement.rust.ToString();
            
            // Cost, cast time, damage and range are read once, at construction, from the loaded
            // spell config, so a config change only affects instances built after it.
            ManaCost=DravoLor.configSpell.CATACLYSM1_BASE_MANACOST;
            CastTime=DravoLor.configSpell.CATACLYSM1_BASE_CASTTIME;
            Damage=DravoLor.configSpell.CATACLYSM1_BASE_DAMAGE;
            Range=DravoLor.configSpell.CATACLYSM1_BASE_RANGE;

            // Lets the caster keep moving while the cast is held.
            MoveWhileCasting=true;
            
            RunParticlesCasting=EParticleSpellEffects.castingneutralattackrust.ToString();
            // The school string is lowercased into the path, so evocation gives
            // "dravolor:sounds/effects/castcomplete-evocation.ogg".
            SoundAssetLocationSpellCastingSuccessful=new AssetLocation("dravolor:sounds/effects/castcomplete-"+School.ToLower()+".ogg");
        }

        //METHODS
        
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling,bool isspellscrollIn,bool inprismofmagnificationIn,bool inprismofduplicationIn)
        {
            
        }

        /// <summary>
        /// Runs on every tick of a held cast; it only draws a preview at the aimed point and does
        /// no damage or mana work.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,bool isspellscrollIn,bool inprismofmagnificationIn,bool inprismofduplicationIn)
        {
            if(byEntity is EntityPlayer)
            {
                EntityPlayer player=(EntityPlayer)byEntity;
                // Non-player casters and rays that find no destination within Range get no
                // preview.
                if(RayTraceDestination(player,Range)!=null)
                {
                    Vec3d blockpos=RayTraceDestination(player,Range);
                    // Each colour channel is 120 plus Rand.Next(155), which gives 120 to 274;
                    // alpha is 120 plus Rand.Next(135), which gives 120 to 254.
                    int r=120;int g=120;int b=120;int a=120;
                    TrySpawnParticlesEntitySelectionSphere
                        (
                            player:player,
                            maxloopIn:2,
                            finishedIn:true,
                            velocityIn:50,
                            blockposIn:blockpos,
                            rIn:r,
                            gIn:g,
                            bIn:b,
                            aIn:a,
                            randomrIn:155,
                            randomgIn:155,
                            randombIn:155,
                            randomaIn:135,
                            radiusIn:0.25f
                        );
                }
            }
            
            // Returns false on every call, whether or not particles were spawned.
            return false;
        }
    
        /// <summary>
        /// Resolves the cast when it is released: validate the target, add visuals and sound, apply
        /// damage, then charge mana.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,bool isspellscrollIn,bool inprismofmagnificationIn,bool inprismofduplicationIn,float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if(byEntity is EntityPlayer)
            {
                EntityPlayer player=(EntityPlayer)byEntity;
                
                Vec3d blockPos=RayTraceDestination(player,Range);
                
                // A null destination means the ray found no valid target; returning here skips the
                // damage and the mana cost entirely.
                if(blockPos==null)
                {
                    PlayerMessageSpellFailed(player,"-targetisinvalid");
                    return;
                }
                
                // The explosion particles are spawned only on the server, which leaves the
                // client-side burst below to TrySpawnParticlesEntitySelectionSphereCataclysm1.
                if(player.World.Side.IsServer())
                {
                    SimpleParticleProperties customfireParticles=ExplosionParticles.ExplosionFireParticles;
                    // Worked values: diameter 15 gives diameterIntercal 5, MinQuantity 500, and
                    // AddQuantity (int)(20 × 15^0.75) = (int)152.4 = 152.
                    int diameterExplosion=15;
                    float diameterIntercal=diameterExplosion/3f;
                    customfireParticles.MinPos.Set(blockPos.X,blockPos.Y,blockPos.Z);
                    customfireParticles.MinQuantity= 100f * diameterIntercal;
                    customfireParticles.AddQuantity=(int)(20f*Math.Pow(diameterExplosion,0.75));
                    
                    // These settings are written onto the object returned by ExplosionParticles,
                    // then re-centred on the target before spawning.
                    AdvancedParticleProperties customfireTrailParticles=ExplosionParticles.ExplosionFireTrailCubicles;
                    // With diameterIntercal 5, the horizontal velocity axes use base 0 with spread
                    // 7.25, and the vertical axis uses base 5.2 with spread 6.45.
                    customfireTrailParticles.Velocity=new NatFloat[]
                    {
                        NatFloat.createUniform(0,1f+diameterIntercal*1.25f),
                        NatFloat.createUniform(0.2f+diameterIntercal,0.2f+diameterIntercal*1.25f),
                        NatFloat.createUniform(0,1f+diameterIntercal*1.25f)
                    };
                    customfireTrailParticles.basePos.Set(blockPos.X,blockPos.Y,blockPos.Z);
                    customfireTrailParticles.GravityEffect=NatFloat.createUniform(1.5f,0.25f);
                    // With diameterIntercal 5: LifeLength is base 7.5 with spread 0.5, and
                    // Quantity is base 125 with spread 25.
                    customfireTrailParticles.LifeLength=NatFloat.createUniform(1.5f*diameterIntercal,0.5f);
                    customfireTrailParticles.Quantity=NatFloat.createUniform(25f*diameterIntercal,25f);
                    // 5^0.75 is about 3.344, so Size is about 1.17 with spread 0.40. The secondary
                    // size is 0.15 × 5^0.15, about 0.19, with spread 0.015 × 3.344, about 0.05.
                    float powfloat=(float)Math.Pow(diameterIntercal,0.75);
                    customfireTrailParticles.Size=NatFloat.createUniform(0.35f*powfloat,0.12f*powfloat);
                    customfireTrailParticles.SecondaryParticles[0].Size=NatFloat.createUniform(0.15f*(float)Math.Pow(diameterIntercal,0.15),0.015f*powfloat);
                    
                    player.World.SpawnParticles(customfireParticles);
                    player.World.SpawnParticles(customfireTrailParticles);
                }

                // Traces the ray again rather than reusing blockPos; the burst is drawn only when
                // this second trace also finds a destination.
                if(RayTraceDestination(player,Range)!=null)
                {
                    int r=120;int g=120;int b=120;int a=120;
                    // Draws 400 particles on a sphere shell of radius 0.75, each pulled inward at
                    // up to 500 speed.
                    TrySpawnParticlesEntitySelectionSphereCataclysm1
                        (
                            player:player,
                            maxloopIn:400,
                            finishedIn:true,
                            velocityIn:500,
                            blockposIn:blockPos,
                            rIn:r,
                            gIn:g,
                            bIn:b,
                            aIn:a,
                            randomrIn:155,
                            randomgIn:155,
                            randombIn:155,
                            randomaIn:135,
                            radiusIn:0.75f
                        );
                }
                
                // Looks up the IPlayer for the caster and passes it into both PlaySoundAt calls,
                // each with range 16.
                IPlayer byPlayer=null;
                byPlayer=player.World.PlayerByUid(player.PlayerUID);
                player.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"),player,byPlayer,false,16,0.1f);
                player.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"),player,byPlayer,false,16,1);
                
                // Damage uses the unmodified base Damage, not GetModifiedDamage, with radius 3.5,
                // the 6 and 4 limits, and the rust element.
                DamageEntitiesWithArea(player,blockPos,3.5f,6,Damage,EnumMagicElement.rust.ToString(),4);
                
                // Mana is charged last, so only casts that got past the target check pay; the
                // scroll flag is passed through for the base to handle.
                ConsumeManaForSpell(player,Id,isspellscrollIn);
            }
        }
        
        /// <summary>
        /// Always allows the cancel; nothing is undone, because nothing is charged before
        /// OnCastStop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason,bool isspellscrollIn,bool inprismofmagnificationIn,bool inprismofduplicationIn)
        {
            return true;
            
        }
        
        /// <summary>
        /// Client-only particle burst. It spawns maxloopIn particles at random points on a sphere
        /// of radius radiusIn around a point half a block above blockposIn, each aimed at that
        /// centre.
        /// </summary>
        protected void TrySpawnParticlesEntitySelectionSphereCataclysm1(EntityPlayer player,int maxloopIn,bool finishedIn,float velocityIn,Vec3d blockposIn,int rIn,int gIn,int bIn,int aIn,int randomrIn,int randomgIn,int randombIn,int randomaIn,float radiusIn)
        {
            // The server returns at once, so this method only ever draws particles on the client.
            if(player.World.Side.IsServer()) return;
            
            Vec3d blockPos=blockposIn;
            
            AdvancedParticleProperties customparticles;
            AdvancedParticleProperties customparticles2=new AdvancedParticleProperties
            {
                Quantity=NatFloat.createUniform(0.8f,0.1f),
                Velocity=new NatFloat[]
                {
                    NatFloat.createUniform(-0.2f,0.4f),
                    NatFloat.createUniform(-0.2f,0.4f),
                    NatFloat.createUniform(-0.2f,0.4f)
                },
                VelocityEvolve=new EvolvingNatFloat[]
                {
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC,-0.2f),
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC,-0.2f),
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC,-0.2f)
                },
                Size=NatFloat.createUniform(0.44f,0.12f),
                SizeEvolve=EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC,-0.04f),
                OpacityEvolve=EvolvingNatFloat.create(EnumTransformFunction.LINEAR,-1f),
                VertexFlags=150,
                GravityEffect=NatFloat.createUniform(0,0),
                LifeLength=NatFloat.createUniform(0.05f,0.05f),
                ParticleModel=EnumParticleModel.Quad,
                SelfPropelled=true,
                DieInLiquid=false,
                DieInAir=false,
            };
            // customparticles is the object built just above; one object is reused and spawned
            // once per loop pass, so each pass overwrites colour, position and velocity before
            // spawning.
            customparticles=customparticles2;
            // Raises the quantity base from 0.8 to 1.2 and zeroes the position offset spread, so
            // each particle appears exactly at basePos.
            customparticles.Quantity.avg=1.2f;
            customparticles.PosOffset[0].var=0.0f;
            customparticles.PosOffset[1].var=0.0f;
            customparticles.PosOffset[2].var=0.0f;
            
            for(int i=0;i<maxloopIn;i++)
            {
                // Channels are randomised independently on each pass with the same ranges as the
                // casting preview; for example, 120 + 30, 120 + 0 and 120 + 100 give RGB 150, 120,
                // 220.
                int colorr=rIn+player.World.Rand.Next(randomrIn);
                int colorg=gIn+player.World.Rand.Next(randomgIn);
                int colorb=bIn+player.World.Rand.Next(randombIn);
                int colora=aIn+player.World.Rand.Next(randomaIn);
                
                // HsvaColor takes HSV, so the RGB result is converted, and every component is
                // given zero spread so the colour is fixed per particle.
                int[] hsv=ColorUtil.RgbToHsvInts(colorr,colorg,colorb);
                
                customparticles.HsvaColor=
                    [
                        NatFloat.createUniform(hsv[0],0f),
                        NatFloat.createUniform(hsv[1],0f),
                        NatFloat.createUniform(hsv[2],0f),
                        NatFloat.createUniform(colora,0f)
                    ];

                // The sphere centre sits 0.5 above the traced point.
                Vec3d blockVec=blockPos.AddCopy(0,0.5,0);
                // Each component is drawn from -0.5 to 0.5 and then normalised, so the result is a
                // unit direction.
                Vec3f randomVec=new Vec3f(
                    (float)(player.Api.World.Rand.NextDouble()-0.5),
                    (float)(player.Api.World.Rand.NextDouble()-0.5),
                    (float)(player.Api.World.Rand.NextDouble()-0.5)
                ).Normalize();
                
                
                float randomScale=radiusIn;
                // The unit direction is scaled by radiusIn, which puts the particle on the sphere
                // surface; radius 0.75 places it exactly 0.75 from the centre.
                Vec3d pos=blockVec.AddCopy(randomVec.X*randomScale,randomVec.Y*randomScale,randomVec.Z*randomScale);
                customparticles.basePos.Set
                (
                    pos.X,
                    pos.Y,
                    pos.Z
                );

                // The vector from the particle back to the centre is normalised, so the velocity
                // points inward and the burst collapses.
                Vec3f velocity=new Vec3f
                (
                    (float)(blockVec.X-pos.X),
                    (float)(blockVec.Y-pos.Y),
                    (float)(blockVec.Z-pos.Z)
                ).Normalize();
                

                if(finishedIn)
                {
                    // Speed is velocityIn times a value from 0 up to 1; with velocityIn 500, each
                    // particle moves at anywhere from 0 to just under 500 along the inward
                    // direction.
                    float strength=velocityIn*(float)player.Api.World.Rand.NextDouble();
                    Vec3f result=velocity*strength;
                    customparticles.Velocity[0].avg=result.X;
                    customparticles.Velocity[1].avg=result.Y;
                    customparticles.Velocity[2].avg=result.Z;
                    // Once finished, the particle lives about 0.25 with 0.05 spread and passes
                    // through terrain.
                    customparticles.LifeLength=NatFloat.createUniform(0.25f,0.05f);
                    customparticles.TerrainCollision=false;
                }

                // Spawns one particle set per pass, with the properties as they stand after this
                // pass's changes.
                player.World.SpawnParticles(customparticles);
            }
        }
    }
}
