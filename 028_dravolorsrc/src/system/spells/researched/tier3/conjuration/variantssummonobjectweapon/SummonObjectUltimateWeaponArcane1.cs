/*
 * Summons an arcane "ultimate weapon" object at the point the caster's ray trace hits, as a tier 3
 * dark conjuration spell that spellforge research cannot unlock. While the cast is held, each step
 * draws purple particles at the traced point. When the cast stops with a hit, the server spawns a
 * fire explosion of particles sized from a fixed radius, and both sides play explosion sounds. The
 * spell then creates the unstable summoned entity at that point facing the caster's yaw, plays a
 * throw animation and charges mana. A miss ends the cast with no effect and no cost.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.conjuration.variantssummonobjectweapon
{
    public class SummonObjectUltimateWeaponArcane1 : SpellBase
    {
        /// <summary>
        /// Mana cost, cast time, damage and range come from the spell config. Unlike the vault
        /// spell, no element or duration is set here.
        /// </summary>
        public SummonObjectUltimateWeaponArcane1() : base(ESpellNames.summonobjectultimateweaponarcane1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.conjuration.ToString();

            ManaCost = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_MANACOST; 
            CastTime = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_CASTTIME;

            Damage = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_DAMAGE;

            Range = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_RANGE;

            ResearchableBySpellforge = false;

            RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Traces to a point rather than a block, and draws a purple particle sphere there each
        /// step while something is in Range. Returning false keeps the cast running.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
          
            if (byEntity is EntityPlayer eplayer)
            {           
               if(RayTraceDestination(eplayer, Range) != null)
                {
                    Vec3d particlePosition = RayTraceDestination(eplayer,Range);

                    int particleColorR = 100;
                    int particleColorG = 0;
                    int particleColorB = 100;
                    int particleColorA = 120;
                    int particleMinR = 50;
                    int particleMinG = 20;
                    int particleMinB = 50;
                    int particleMaxA = 135;

                   
                    // Passes the traced point with the base colour 100/0/100 at alpha 120, the
                    // minimum colour 50/20/50 and the maximum alpha 135.
                    TrySpawnParticlesEntitySelectionSphere(eplayer,2,true, 100, particlePosition, particleColorR, particleColorG, particleColorB, particleColorA, particleMinR, particleMinG, particleMinB, particleMaxA, 0.15f);
                    
                }                       
            }

            return false; // continue
        }


        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
        

            if (byEntity is EntityPlayer eplayer)
            {           
                Vec3d summonPosition = RayTraceDestination(eplayer, Range);// spellhelper ray trace and summon here
                // Returning on a miss skips the particles, sounds, spawn and mana charge.
                if (summonPosition == null) return;

                // visual explosion effect etc

                if (eplayer.World.Side.IsServer())
                {
                    var forceaccess = (eplayer.Api as ICoreServerAPI).ModLoader.GetModSystem<WeatherSystemServer>(true); // force access so ambient not null

                    var pos = summonPosition; 

                    SimpleParticleProperties p = ExplosionParticles.ExplosionFireParticles;
                    int radius = 15;
                    // Integer 15 divided by 3f gives strength 5.0, which scales every particle
                    // setting below.
                    double strength= radius/(float)3;
                    p.MinPos.Set(pos.X, pos.Y, pos.Z);
                    // With strength 5, MinQuantity becomes 500. AddQuantity is 20 × 15^0.75 ≈ 20 ×
                    // 7.62, which truncates to 152.
                    p.MinQuantity = (float)(100 * strength);
                    p.AddQuantity = (int)(20 * Math.Pow(radius, 0.75));

                    AdvancedParticleProperties terrainDust = ExplosionParticles.ExplosionFireTrailCubicles;
                    // Each NatFloat is (average, variance). With strength 5, X and Z are
                    // uniform(0, 1.25) and Y is uniform(5.02, 0.45), so the cubes burst mostly
                    // upward.
                    terrainDust.Velocity = new NatFloat[]
                    {
                            NatFloat.createUniform(0.0f, 1f+(float)strength*0.05f),
                            NatFloat.createUniform(0.02f+(float)strength, +0.2f+(float)strength*0.05f), 
                            NatFloat.createUniform(0.0f, 1f+(float)strength*0.05f)
                    };
                    terrainDust.basePos.Set(pos.X, pos.Y, pos.Z);
                    terrainDust.GravityEffect = NatFloat.createUniform(.5f, 0f);
                    // With strength 5, life length averages 7.5 seconds with 0.5 variance, and
                    // quantity averages 25 with 10 variance.
                    terrainDust.LifeLength = NatFloat.createUniform(1.5f * (float)strength, .5f);
                    terrainDust.Quantity = NatFloat.createUniform(5 * (float)strength, 10f);
                    // 5^0.75 ≈ 3.34, so the main cube size is uniform(1.17, 0.40). The secondary
                    // size is uniform(0.15 × 5^0.15 ≈ 0.19, 0.05).
                    float sizeModifier = (float)Math.Pow((float)strength, 0.75);
                    terrainDust.Size = NatFloat.createUniform(0.35f * sizeModifier, 0.12f * sizeModifier);
                    terrainDust.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow((double)strength, 0.15), 0.015f * sizeModifier);
                    // Both particle sets are spawned only from the server branch, at the summon
                    // point.
                    eplayer.World.SpawnParticles(p);
                    eplayer.World.SpawnParticles(terrainDust);
                }

                // audio for explosion

                var player = eplayer.World.PlayerByUid(eplayer.PlayerUID);
                // These calls sit outside the server check. Passing the caster as the dual-call
                // player keeps that player from hearing the sound twice when both sides run this
                // code. The explosion plays at volume 0.1 and the metal hit at volume 1, both with
                // a range of 16.
                eplayer.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), eplayer,player, randomizePitch: false, 16f, 0.1f);
                eplayer.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), eplayer,player, randomizePitch: false, 16f, 1f);

                // sound for confirming spell success
                if (eplayer.World.Side.IsServer()) eplayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, eplayer.Pos.X, eplayer.Pos.Y, eplayer.Pos.Z, null, 1f, 16, .5f); // for final sound for now to know spell cast success

                // * what to summon

                // here summon actual entity

                // create entity
                EntityProperties summonTypeUnstable  = eplayer.World.GetEntityType(new AssetLocation("dravolor:summonedobject-ultimateweaponarcane-unstable"));             
                // The entity type is looked up by asset code and the created entity is cast with
                // as, so the code relies on that type building an EntitySpellSummonedObjectRM.
                EntitySpellSummonedObjectRM summonedentityUnstable = eplayer.World.ClassRegistry.CreateEntity(summonTypeUnstable) as EntitySpellSummonedObjectRM;

                // prepare it for arrival

                summonedentityUnstable.Pos.SetPos(summonPosition);
                // After SetPos, the position is copied into the server position and the yaw is
                // then set from the caster so the weapon faces their way.
                summonedentityUnstable.ServerPos.SetFrom(summonedentityUnstable.Pos);
                // World is set on the entity before it is spawned.
                summonedentityUnstable.World = eplayer.World;
                summonedentityUnstable.Pos.Yaw = eplayer.Pos.Yaw;

                // The entity is spawned only after its position, world and yaw are set, so it
                // appears already placed and facing the caster's way.
                eplayer.World.SpawnEntity(summonedentityUnstable);

                eplayer.StartAnimation("throw");

                // Mana is charged after every stop that found a target; no other check is made
                // first.
                ConsumeManaForSpell(eplayer, Id, isspellscrollIn);                        
            }
        }


        /// <summary>
        /// Cancelling is always allowed and undoes nothing, since nothing happens before the stop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }


    }
}
