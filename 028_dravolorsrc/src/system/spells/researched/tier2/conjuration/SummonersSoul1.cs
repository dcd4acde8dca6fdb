/*
 * Places a neutral conjuration summoned object at the point the caster is looking at. While the
 * cast is held, OnCastStep traces the view ray out to Range and draws one particle sphere there as
 * an aiming marker. OnCastStop traces again and, on the server, shapes and spawns the explosion
 * trail particles at that point. It then plays impact sounds at the caster and the school success
 * sound on the server, and spawns the unstable summoner's soul object at the traced point facing
 * the caster's yaw. Last, it plays the throw animation and charges mana.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using dravolor.src.system.particles;
using System;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.conjuration
{
	public class SummonersSoul1 : SpellBase
	{
        /// <summary>
        /// Stats and Range come from the spell config. Unlike the rune, this spell sets no Damage
        /// value.
        /// </summary>
        public SummonersSoul1()
            : base(ESpellNames.summonerssoul1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.SUMMONERSSOUL1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SUMMONERSSOUL1_BASE_CASTTIME;
            Stats = DravoLor.configSpell.SUMMONERSSOUL1_BASE_STATS;
            Range = DravoLor.configSpell.SUMMONERSSOUL1_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(
            ItemSlot itemslot,
            EntityAgent byEntity,
            BlockSelection? blockSel,
            EntitySelection? entitySel,
            bool firstEvent,
            ref EnumHandHandling handling,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn)
        {
            //Nothing for now
        }

        /// <summary>
        /// Runs on each tick while the cast is held; for players with a hit point it only draws
        /// particles and changes no game state.
        /// </summary>
        public override bool OnCastStep(
            float secondsUsed,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection? blockSel,
            EntitySelection? entitySel,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = (EntityPlayer)byEntity;

                //Check if raytrace is null before running any particle method
                if (RayTraceDestination(entityplayer, Range) != null)
                {
                    //Get the ray trace destination
                    Vec3d raytracedestination = RayTraceDestination(entityplayer, Range);

                    //Send the neutral particles
                    int redPrimary = 0;
                    // Compared with the rune's marker, this draws a single sphere, passes 2 as its
                    // second argument, and uses 155, 155 and 185 where the rune passes 20, 20 and
                    // 20.
                    int minRedRangePrimary = 150;
                    int baseGreenPrimary = 0;
                    int baseBluePrimary = 120;

                    //Spawn burst of particles
                    TrySpawnParticlesEntitySelectionSphere(
                        entityplayer,
                        2,
                        true,
                        50,
                        raytracedestination,
                        redPrimary,
                        minRedRangePrimary,
                        baseGreenPrimary,
                        baseBluePrimary,
                        155,
                        155,
                        185,
                        135,
                        0.25f
                    );
                }
            }

            return false; //This is always false otherwise this will continue forever
        }

        /// <summary>
        /// Fires when the cast completes. The destination is traced once here and shared by the
        /// particles and the spawned object.
        /// </summary>
        public override void OnCastStop(
            float secondsUsed,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection? blockSel,
            EntitySelection? entitySel,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn,
            float durationleftafterlogoutIn, bool applyAsInfiniteIn = false
        )
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = (EntityPlayer)byEntity;

                //Get the ray trace destination
                Vec3d raytracedestination = RayTraceDestination(entityplayer, Range);

                // Particle shaping and spawning happen only on the server.
                if (entityplayer.World.Side.IsServer())
                {
                    WeatherSystemServer weatherservermanager = (entityplayer.Api as ICoreServerAPI).ModLoader.GetModSystem<WeatherSystemServer>();
                    SimpleParticleProperties burst = ExplosionParticles.ExplosionFireParticles;
                    int size = 15;
                    // A size of 15 gives relativeSize = 15 / 3 = 5, and the trail figures below
                    // are derived from it.
                    float relativeSize = size / 3f;

                    burst.MinPos.Set(raytracedestination.X, raytracedestination.Y, raytracedestination.Z);

                    burst.MinQuantity = 100f * relativeSize;
                    burst.AddQuantity = (int)(20 * Math.Pow(size, 0.75));

                    AdvancedParticleProperties blast = ExplosionParticles.ExplosionFireTrailCubicles;


                    // With relativeSize 5, the X and Z velocity entries are createUniform(0, 1.25)
                    // and the Y entry is createUniform(5.02, 0.45).
                    blast.Velocity = new NatFloat[]
                    {
                        NatFloat.createUniform(0, 1f + (relativeSize * 0.05f)),
                        NatFloat.createUniform(0.02f + relativeSize, 0.2f + (relativeSize * 0.05f)),
                        NatFloat.createUniform(0, 1f + (relativeSize * 0.05f))
                    };
                    blast.basePos.Set(raytracedestination.X, raytracedestination.Y, raytracedestination.Z);
                    blast.GravityEffect = NatFloat.createUniform(0.5f, 0);
                    // Lifetime works out to createUniform(7.5, 0.5), and quantity to
                    // createUniform(25, 10).
                    blast.LifeLength = NatFloat.createUniform(1.5f * relativeSize, 0.5f);

                    blast.Quantity = NatFloat.createUniform(5f * relativeSize, 10f);
                    // 5^0.75 is about 3.34, so the main size is createUniform(1.17, 0.40) and the
                    // secondary size is createUniform(≈ 0.19, ≈ 0.05).
                    float numberToUse = (float)Math.Pow(relativeSize, 0.75);

                    blast.Size = NatFloat.createUniform(0.35f * numberToUse, 0.12f * numberToUse);
                    // Index 0 requires the trail properties to hold at least one secondary
                    // particle definition.
                    blast.SecondaryParticles[0].Size = NatFloat.createUniform(
                        0.15f * (float)Math.Pow(relativeSize, 0.15),
                        0.015f * numberToUse
                    );

                    // Only the trail particles are spawned here, at the traced destination.
                    entityplayer.World.SpawnParticles(blast);
                }

                IPlayer byPlayer = entityplayer.World.PlayerByUid(entityplayer.PlayerUID);
                // Both impact sounds play at the caster with range 16 and no pitch randomisation,
                // the first at volume 0.1 and the second at full volume.
                entityplayer.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), entityplayer, byPlayer, false, 16f, 0.1f);
                entityplayer.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), entityplayer, byPlayer, false, 16f, 1f);
                if (entityplayer.World.Side.IsServer())
                {
                    // The school success sound plays only on the server, at the caster's
                    // coordinates, with volume 0.5.
                    entityplayer.World.PlaySoundAt(
                        SoundAssetLocationSpellCastingSuccessful,
                        entityplayer.Pos.X,
                        entityplayer.Pos.Y,
                        entityplayer.Pos.Z,
                        null,
                        1,
                        16f,
                        0.5f
                    );
                }
                //Send out the summoner's soul spell
                EntityProperties spellProjectile = entityplayer.World.GetEntityType(new AssetLocation("dravolor:summonedobject-summonerssoul1-unstable"));
                // The unstable summoner's soul type is created and cast to
                // EntitySpellSummonedObjectRM. No damage or modifier lookup is applied to it.
                EntitySpellSummonedObjectRM spell = entityplayer.World.ClassRegistry.CreateEntity(spellProjectile) as EntitySpellSummonedObjectRM;

                // Pos is set to the traced point and copied into ServerPos before spawning, so
                // both agree. The object takes the caster's yaw.
                spell.Pos.SetPos(raytracedestination);
                spell.ServerPos.SetFrom(spell.Pos);
                spell.World = entityplayer.World;
                spell.Pos.Yaw = entityplayer.Pos.Yaw;
                // The object is spawned before the throw animation and the mana charge.
                entityplayer.World.SpawnEntity(spell);

                //This is the animation shown in third person 
                entityplayer.StartAnimation("throw");

                //Consume mana from the playerattributes
                this.ConsumeManaForSpell(entityplayer, this.Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Returns true for any cancel reason, since no mana is charged and nothing is spawned
        /// before OnCastStop.
        /// </summary>
        public override bool OnCastCancel(
            float secondsUsed,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection? blockSel,
            EntitySelection? entitySel,
            EnumItemUseCancelReason cancelReason,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
