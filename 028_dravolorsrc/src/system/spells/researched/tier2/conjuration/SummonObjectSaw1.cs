/*
 * Defines a tier 2 conjuration spell that places a summoned saw entity at the point the casting
 * player aims at. Only casts by an EntityPlayer do anything. While the cast runs, OnCastStep
 * traces the aim point and marks it with a grey particle sphere. When the cast ends, OnCastStop
 * traces again, spawns fire trail particles there on the server, plays sounds, and spawns the
 * dravolor:summonedobject-saw1-unstable entity. It then plays the caster's throw animation and
 * charges mana last.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;

namespace dravolor.src.system.spells.researched.tier2.conjuration
{
    public class SummonObjectSaw1 : SpellBase
    {
        /// <summary>
        /// Cost, cast time, damage and range all come from the SUMMONOBJECTSAW1 entries of
        /// DravoLor.configSpell, so balance is tuned there rather than in this class.
        /// </summary>
        public SummonObjectSaw1() : base(ESpellNames.summonobjectsaw1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.SUMMONOBJECTSAW1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SUMMONOBJECTSAW1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.SUMMONOBJECTSAW1_BASE_DAMAGE;
            Range = DravoLor.configSpell.SUMMONOBJECTSAW1_BASE_RANGE;
            RunParticlesCasting = enums.EParticleSpellEffects.castinglightbuff.ToString();
            // This must stay below the School assignment, which makes the path
            // dravolor:sounds/effects/castcomplete-conjuration.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,
                                         bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                var entity = (EntityPlayer)byEntity;

                // The ray trace runs twice, once for this null check and once for the value; a
                // null result skips the marker for that call.
                if (RayTraceDestination(entity, Range) != null)
                {
                    Vec3d destination = RayTraceDestination(entity, Range);
                    // Grey, partly transparent marker colour (RGB 150, alpha 120) handed to the
                    // sphere particle helper at the traced point.
                    int r = 150, g = 150, b = 150, a = 120;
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

                // The weather system lookup and all particle setup below happen only on the server
                // side.
                if (entity.World.Side.IsServer())
                {
                    var system = (entity.Api as Vintagestory.API.Server.ICoreServerAPI).ModLoader.GetModSystem<Vintagestory.GameContent.WeatherSystemServer>(true);

                    SimpleParticleProperties sparks = ExplosionParticles.ExplosionFireParticles;
                    // With blastRadius 15, scale is 15 / 3 = 5, so sparks.MinQuantity becomes 500
                    // and AddQuantity is (int)(20 * 15^0.75) = (int)(20 * 7.62) = 152.
                    int blastRadius = 15;
                    float scale = blastRadius / 3f;
                    sparks.MinPos.Set(destination.X, destination.Y, destination.Z); //position of explosion
                    sparks.MinQuantity = 100 * scale; //how many particles spawn at start (also has option of being per-second)
                    sparks.AddQuantity = (int)(20 * Math.Pow(blastRadius, 0.75)); //add particles over time (per second)

                    AdvancedParticleProperties onFire = ExplosionParticles.ExplosionFireTrailCubicles;
                    // For scale 5, X and Z get createUniform(0, 1.25) and Y gets
                    // createUniform(5.02, 0.45).
                    onFire.Velocity = new NatFloat[]
                    {
                        NatFloat.createUniform(0, 1 + scale * 0.05f),
                        NatFloat.createUniform(0.02f + (scale), 0.2f + scale * 0.05f),//upward velocity
                        NatFloat.createUniform(0, 1 + scale * 0.05f)
                    };
                    onFire.basePos.Set(destination.X, destination.Y, destination.Z); //position of explosion
                    onFire.GravityEffect = NatFloat.createUniform(0.5f, 0); //gravity effect (positive is downward, negative is upward)
                    onFire.LifeLength = NatFloat.createUniform(1.5f * scale, 0.5f); //how many seconds the particle survives
                    onFire.Quantity = NatFloat.createUniform(5 * scale, 10); //how many particles it keeps spawning
                    // For scale 5 this is about 3.34, which gives onFire.Size about (1.17, 0.40)
                    // and a second trail-size value of about 0.050.
                    float mToTwoThirds = (float)Math.Pow(scale, 0.75); //M^(3/4), to prevent scaling proportionally
                    onFire.Size = NatFloat.createUniform(0.35f * mToTwoThirds, 0.12f * mToTwoThirds); //how big will the individual particles be, scaled to explosion power
                    // Indexing [0] requires SecondaryParticles to hold at least one entry; the
                    // first value here is 0.15 * 5^0.15, about 0.19.
                    onFire.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow(scale, 0.15), 0.015f * mToTwoThirds); //how big the trail looks

                    entity.World.SpawnParticles(onFire);
                }

                float soundDampening = 0;
                // The caster's IPlayer is passed as dualCallByPlayer to the next two sounds, which
                // are not wrapped in a side check.
                IPlayer dualCallByPlayer = entity.World.PlayerByUid(entity.PlayerUID);
                // Both sounds play at the caster rather than at the destination, with range 16:
                // the explosion at volume 0.1 and the metal hit at 1.
                entity.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), entity, dualCallByPlayer, false, 16, 0.1f);
                entity.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), entity, dualCallByPlayer, false, 16, 1f);

                if (entity.World.Side.IsServer()) entity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful,
                                                                    entity.Pos.X, entity.Pos.Y, entity.Pos.Z,
                                                                    null, 1f, 16, 0.5f);

                var entityType = entity.World.GetEntityType(new AssetLocation("dravolor:summonedobject-saw1-unstable"));
                // The type code must be registered with an entity class of
                // EntitySpellSummonedObjectRM; otherwise the as cast yields null and the position
                // setup below throws.
                var bobject = entity.World.ClassRegistry.CreateEntity(entityType) as dravolor.src.common.entity.projectile.EntitySpellSummonedObjectRM;

                float missileDamage = 0;
                // Pos is set before ServerPos copies it, so both start at the traced destination;
                // swapping these two lines would copy the old position.
                bobject.Pos.SetPos(destination);
                bobject.ServerPos.SetFrom(bobject.Pos);
                bobject.World = entity.World;
                bobject.Pos.Yaw = entity.Pos.Yaw;

                entity.World.SpawnEntity(bobject);

                entity.StartAnimation("throw");

                // Mana is charged only after the entity is spawned, with isspellscrollIn passed
                // through unchanged.
                ConsumeManaForSpell(entity, Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Returns true for every cancel reason, with no cleanup.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason,
                                        bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            return true;
        }
    }
}
