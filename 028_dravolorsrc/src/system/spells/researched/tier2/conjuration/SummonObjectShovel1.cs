/*
 * Defines a tier 2 conjuration spell that summons a shovel entity,
 * dravolor:summonedobject-shovel1-unstable, at the point the casting player aims at. Only an
 * EntityPlayer caster triggers any effect. Each OnCastStep call traces the aim point and draws a
 * grey particle sphere there as a marker. OnCastStop traces the destination again and builds and
 * spawns fire trail particles at it on the server only. It then plays sounds at the caster, spawns
 * the entity facing the caster's yaw, starts the throw animation and charges mana.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;

namespace dravolor.src.system.spells.researched.tier2.conjuration
{
    public class SummonObjectShovel1 : SpellBase
    {
        /// <summary>
        /// Every stat is read from the SUMMONOBJECTSHOVEL1 values in DravoLor.configSpell when the
        /// spell object is constructed.
        /// </summary>
        public SummonObjectShovel1() : base(ESpellNames.summonobjectshovel1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.SUMMONOBJECTSHOVEL1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SUMMONOBJECTSHOVEL1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.SUMMONOBJECTSHOVEL1_BASE_DAMAGE;
            Range = DravoLor.configSpell.SUMMONOBJECTSHOVEL1_BASE_RANGE;
            RunParticlesCasting = enums.EParticleSpellEffects.castingdarkbuff.ToString();
            // Built from School, so it resolves to
            // dravolor:sounds/effects/castcomplete-conjuration.ogg and has to follow the School
            // assignment.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Empty; both OnCastStep and OnCastStop compute the destination on their own, so nothing
        /// needs preparing here.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,
                                         bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                var entity = (EntityPlayer)byEntity;

                // Traced twice, for the check and then for the value; when it returns null no
                // marker is drawn on that call.
                if (RayTraceDestination(entity, Range) != null)
                {
                    Vec3d destination = RayTraceDestination(entity, Range);
                    int r = 150, g = 150, b = 150, a = 120;
                    // Marker colour is RGB 150 grey at alpha 120, drawn as a sphere around the
                    // traced point.
                    TrySpawnParticlesEntitySelectionSphere(entity, 2, true, 50, destination, r, g, b, a, 0, 0, 0, 135, 0.25f);
                }
            }
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,
                                        bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                var entity = (EntityPlayer)byEntity;

                // With nothing hit in range, the trace gives the point Range ahead, so there is
                // always a destination.
                var destination = RayTraceDestination(entity, Range);

                if (entity.World.Side.IsServer())
                {
                    var system = (entity.Api as Vintagestory.API.Server.ICoreServerAPI).ModLoader.GetModSystem<Vintagestory.GameContent.WeatherSystemServer>(true);

                    SimpleParticleProperties sparks = ExplosionParticles.ExplosionFireParticles;
                    int blastRadius = 15;
                    // blastRadius 15 gives scale 5, so sparks.MinQuantity is 100 * 5 = 500 and
                    // AddQuantity is (int)(20 * 7.62) = 152.
                    float scale = blastRadius / 3f;
                    sparks.MinPos.Set(destination.X, destination.Y, destination.Z); //position of explosion
                    sparks.MinQuantity = 100 * scale; //how many particles spawn at start (also has option of being per-second)
                    sparks.AddQuantity = (int)(20 * Math.Pow(blastRadius, 0.75)); //add particles over time (per second)

                    AdvancedParticleProperties onFire = ExplosionParticles.ExplosionFireTrailCubicles;
                    // With scale 5 the horizontal axes use createUniform(0, 1.25), and the upward
                    // axis uses createUniform(5.02, 0.45).
                    onFire.Velocity = new NatFloat[]
                    {
                        NatFloat.createUniform(0, 1 + scale * 0.05f),
                        NatFloat.createUniform(0.02f + (scale), 0.2f + scale * 0.05f),//upward velocity
                        NatFloat.createUniform(0, 1 + scale * 0.05f)
                    };
                    onFire.basePos.Set(destination.X, destination.Y, destination.Z); //position of explosion
                    onFire.GravityEffect = NatFloat.createUniform(0.5f, 0); //gravity effect (positive is downward, negative is upward)
                    // For scale 5, lifetime is createUniform(7.5, 0.5) and quantity
                    // createUniform(25, 10).
                    onFire.LifeLength = NatFloat.createUniform(1.5f * scale, 0.5f); //how many seconds the particle survives
                    onFire.Quantity = NatFloat.createUniform(5 * scale, 10); //how many particles it keeps spawning
                    // 5^0.75 is about 3.34, so particle size becomes roughly (1.17, 0.40).
                    float mToTwoThirds = (float)Math.Pow(scale, 0.75); //M^(3/4), to prevent scaling proportionally
                    onFire.Size = NatFloat.createUniform(0.35f * mToTwoThirds, 0.12f * mToTwoThirds); //how big will the individual particles be, scaled to explosion power
                    // Needs at least one secondary particle entry; for scale 5 the trail size is
                    // about (0.19, 0.050).
                    onFire.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow(scale, 0.15), 0.015f * mToTwoThirds); //how big the trail looks

                    entity.World.SpawnParticles(onFire);
                }

                float soundDampening = 0;
                // Passed as dualCallByPlayer to the two unguarded sound calls below, which play at
                // the caster's entity with range 16.
                IPlayer dualCallByPlayer = entity.World.PlayerByUid(entity.PlayerUID);
                entity.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), entity, dualCallByPlayer, false, 16, 0.1f);
                entity.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), entity, dualCallByPlayer, false, 16, 1f);

                // The cast-complete sound is played only by the server, at the caster's
                // coordinates, with no player passed as dualCallByPlayer.
                if (entity.World.Side.IsServer()) entity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful,
                                                                    entity.Pos.X, entity.Pos.Y, entity.Pos.Z,
                                                                    null, 1f, 16, 0.5f);

                var entityType = entity.World.GetEntityType(new AssetLocation("dravolor:summonedobject-shovel1-unstable"));
                // If the type code is not registered or its class is not
                // EntitySpellSummonedObjectRM, bobject is null and the next lines throw.
                var bobject = entity.World.ClassRegistry.CreateEntity(entityType) as dravolor.src.common.entity.projectile.EntitySpellSummonedObjectRM;

                float missileDamage = 0;
                bobject.Pos.SetPos(destination);
                // Copies Pos after it was set, so ServerPos also starts at the destination.
                bobject.ServerPos.SetFrom(bobject.Pos);
                bobject.World = entity.World;
                // The summoned object takes the caster's yaw, so it faces the same way as the
                // caster.
                bobject.Pos.Yaw = entity.Pos.Yaw;

                entity.World.SpawnEntity(bobject);

                entity.StartAnimation("throw");

                // Charged last, after the spawn and animation.
                ConsumeManaForSpell(entity, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason,
                                        bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            return true;
        }
    }
}
