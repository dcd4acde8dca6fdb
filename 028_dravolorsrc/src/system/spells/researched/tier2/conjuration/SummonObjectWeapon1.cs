/*
 * Defines a tier 2 neutral-essence conjuration spell that summons a weapon entity,
 * dravolor:summonedobject-weapon1-unstable, where the casting player aims. Nothing happens unless
 * the caster is an EntityPlayer. During the cast, OnCastStep marks the traced aim point with a
 * grey particle sphere. OnCastStop then recomputes the point and spawns fire trail particles there
 * on the server. It plays sounds at the caster, spawns the entity at that point with the caster's
 * yaw, and plays the throw animation before charging mana.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;

namespace dravolor.src.system.spells.researched.tier2.conjuration
{
    public class SummonObjectWeapon1 : SpellBase
    {
        /// <summary>
        /// All stats come from the SUMMONOBJECTWEAPON1 entries in DravoLor.configSpell;
        /// HasElementalVariants is set true here as well.
        /// </summary>
        public SummonObjectWeapon1() : base(ESpellNames.summonobjectweapon1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.SUMMONOBJECTWEAPON1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SUMMONOBJECTWEAPON1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.SUMMONOBJECTWEAPON1_BASE_DAMAGE;
            Range = DravoLor.configSpell.SUMMONOBJECTWEAPON1_BASE_RANGE;
            HasElementalVariants = true;
            RunParticlesCasting = enums.EParticleSpellEffects.castingneutralbuff.ToString();
            // Depends on School being set above; the result is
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

                // Two separate ray traces are made for the check and the value; a null result
                // means no marker is drawn for that call.
                if (RayTraceDestination(entity, Range) != null)
                {
                    Vec3d destination = RayTraceDestination(entity, Range);
                    int r = 150, g = 150, b = 150, a = 120;
                    // The sphere marker uses grey RGB 150 at alpha 120, centred on the traced
                    // destination.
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

                // Only the server configures and spawns the explosion particles below.
                if (entity.World.Side.IsServer())
                {
                    var system = (entity.Api as Vintagestory.API.Server.ICoreServerAPI).ModLoader.GetModSystem<Vintagestory.GameContent.WeatherSystemServer>(true);

                    SimpleParticleProperties sparks = ExplosionParticles.ExplosionFireParticles;
                    int blastRadius = 15;
                    // With blastRadius 15, scale = 5: sparks.MinQuantity = 500 and AddQuantity =
                    // (int)(20 * 15^0.75) = 152.
                    float scale = blastRadius / 3f;
                    sparks.MinPos.Set(destination.X, destination.Y, destination.Z); //position of explosion
                    sparks.MinQuantity = 100 * scale; //how many particles spawn at start (also has option of being per-second)
                    sparks.AddQuantity = (int)(20 * Math.Pow(blastRadius, 0.75)); //add particles over time (per second)

                    AdvancedParticleProperties onFire = ExplosionParticles.ExplosionFireTrailCubicles;
                    // Scale 5 yields X and Z velocity createUniform(0, 1.25) and Y velocity
                    // createUniform(5.02, 0.45).
                    onFire.Velocity = new NatFloat[]
                    {
                        NatFloat.createUniform(0, 1 + scale * 0.05f),
                        NatFloat.createUniform(0.02f + (scale), 0.2f + scale * 0.05f),//upward velocity
                        NatFloat.createUniform(0, 1 + scale * 0.05f)
                    };
                    onFire.basePos.Set(destination.X, destination.Y, destination.Z); //position of explosion
                    onFire.GravityEffect = NatFloat.createUniform(0.5f, 0); //gravity effect (positive is downward, negative is upward)
                    // Scale 5 gives a lifetime of createUniform(7.5, 0.5), and the next line gives
                    // a quantity of createUniform(25, 10).
                    onFire.LifeLength = NatFloat.createUniform(1.5f * scale, 0.5f); //how many seconds the particle survives
                    onFire.Quantity = NatFloat.createUniform(5 * scale, 10); //how many particles it keeps spawning
                    // About 3.34 for scale 5, giving particle size roughly (1.17, 0.40).
                    float mToTwoThirds = (float)Math.Pow(scale, 0.75); //M^(3/4), to prevent scaling proportionally
                    onFire.Size = NatFloat.createUniform(0.35f * mToTwoThirds, 0.12f * mToTwoThirds); //how big will the individual particles be, scaled to explosion power
                    // SecondaryParticles must have an entry at index 0; the values come to about
                    // (0.19, 0.050) for scale 5.
                    onFire.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow(scale, 0.15), 0.015f * mToTwoThirds); //how big the trail looks

                    entity.World.SpawnParticles(onFire);
                }

                float soundDampening = 0;
                // Used as dualCallByPlayer for both following sounds, which carry no side check
                // and play at the caster.
                IPlayer dualCallByPlayer = entity.World.PlayerByUid(entity.PlayerUID);
                entity.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), entity, dualCallByPlayer, false, 16, 0.1f);
                entity.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), entity, dualCallByPlayer, false, 16, 1f);

                if (entity.World.Side.IsServer()) entity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful,
                                                                    entity.Pos.X, entity.Pos.Y, entity.Pos.Z,
                                                                    null, 1f, 16, 0.5f);

                var entityType = entity.World.GetEntityType(new AssetLocation("dravolor:summonedobject-weapon1-unstable"));
                // An unregistered code or a class other than EntitySpellSummonedObjectRM leaves
                // bobject null, and the position setup below then throws.
                var bobject = entity.World.ClassRegistry.CreateEntity(entityType) as dravolor.src.common.entity.projectile.EntitySpellSummonedObjectRM;

                float missileDamage = 0;
                // Set first so the following line copies the destination into ServerPos as well.
                bobject.Pos.SetPos(destination);
                bobject.ServerPos.SetFrom(bobject.Pos);
                bobject.World = entity.World;
                bobject.Pos.Yaw = entity.Pos.Yaw;

                // Spawned only after position, world and yaw are set, so it appears at the
                // destination.
                entity.World.SpawnEntity(bobject);

                entity.StartAnimation("throw");

                // Mana is taken at the very end, with isspellscrollIn forwarded as given.
                ConsumeManaForSpell(entity, Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Always returns true, whatever cancelReason is.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason,
                                        bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            return true;
        }
    }
}
