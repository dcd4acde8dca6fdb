/*
 * A tier-3 light-essence conjuration spell: while it charges, it keeps a lingering green particle
 * sphere at the point the caster's ray trace hits, and on release it places a summoned object at
 * that point. On release it also spawns explosion fire and trail particles there on the server,
 * plays impact and success sounds, starts the throw animation and takes mana. OnCastStep and
 * OnCastStop each run their own ray trace, so the marker follows the caster's aim until release.
 * OnCastStop spawns the entity at the point it traces on release. Cost, cast time, damage and
 * range come from DravoLor.configSpell when the spell is built.
 */
using System;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.conjuration.variantssummonobjectweapon
{
    public class SummonObjectUltimateWeaponNature1 : SpellBase
    {
        /// <summary>
        /// Tier, essence, school and casting particle are fixed here. ManaCost, CastTime, Damage
        /// and Range are taken from the config object.
        /// </summary>
        public SummonObjectUltimateWeaponNature1() : base(ESpellNames.summonobjectultimateweaponnature1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_DAMAGE;
            Range = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_RANGE;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            // School is the lowercased enum name, so this builds
            // dravolor:sounds/effects/castcomplete-conjuration.ogg, which OnCastStop plays on the
            // server.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Does nothing when the cast begins.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer player)
            {
                // The trace runs once for this null test and again for its value, so each step
                // traces twice. With no hit within Range, no marker is drawn for that step.
                if (RayTraceDestination(player, Range) != null)
                {
                    Vec3d _targetLocation = RayTraceDestination(player, Range);
                    // Read with the parameter names in SummonObjectUltimateWeaponWind1's call,
                    // this draws a level-2 lingering sphere at intensity 100 and visual size 0.15.
                    // Its colour fades from RGBA (0,100,0,120) to (30,100,30,135).
                    TrySpawnParticlesEntitySelectionSphere(
                         player,
                         2,
                         true,
                         100f,
                         _targetLocation,
                         0,
                         100,
                         0,
                         120,
                         30,
                         100,
                         30,
                         135,
                         0.15f
                     );
                }
            }
            // Returns false whether or not a target was found.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer player)
            {
                Vec3d position = RayTraceDestination(player, Range);

                // Only the server configures and spawns these particles. The sound calls further
                // down run on either side.
                if (player.World.Side.IsServer())
                {
                    WeatherSystemServer server = (player.Api as ICoreServerAPI).ModLoader.GetModSystem<WeatherSystemServer>(true);
                    // The ExplosionParticles property objects get their position and quantities
                    // overwritten on every cast before spawning.
                    SimpleParticleProperties explosionFireParticles = ExplosionParticles.ExplosionFireParticles;

                    int size = 15;
                    // With size 15, radiusScale = 5. Every figure below scales from it.
                    float radiusScale = (float)size / 3f;

                    explosionFireParticles.MinPos.Set(position.X, position.Y, position.Z);
                    // For size 15, MinQuantity = 100 × 5 = 500 and AddQuantity = (int)(20 ×
                    // 15^0.75) = (int)(20 × 7.62) = 152.
                    explosionFireParticles.MinQuantity = (float)(100.0 * (double)radiusScale);
                    explosionFireParticles.AddQuantity = (int)(20.0 * Math.Pow((double)size, 0.75));
                    player.World.SpawnParticles(explosionFireParticles);

                    AdvancedParticleProperties explosionFireTrailCubicles = ExplosionParticles.ExplosionFireTrailCubicles;

                    // Each NatFloat is an average with a spread. Sideways speed averages 0 within
                    // ±1.25, and upward speed averages 5.02 within ±0.45, so the trails burst
                    // mostly upward.
                    explosionFireTrailCubicles.Velocity = new NatFloat[3]
                    {
                        NatFloat.createUniform(0f, 1f + radiusScale * 0.05f),
                        NatFloat.createUniform(0.02f + radiusScale, 0.2f + radiusScale * 0.05f),
                        NatFloat.createUniform(0f, 1f + radiusScale * 0.05f),
                    };

                    explosionFireTrailCubicles.basePos.Set(position.X, position.Y, position.Z);
                    // Gravity is a fixed 0.5 with no spread. For radiusScale 5, lifetime is 7.5 ±
                    // 0.5 and the count is 25 ± 10.
                    explosionFireTrailCubicles.GravityEffect = NatFloat.createUniform(0.5f, 0f);
                    explosionFireTrailCubicles.LifeLength = NatFloat.createUniform(1.5f * radiusScale, 0.5f);
                    explosionFireTrailCubicles.Quantity = NatFloat.createUniform((float)(5.0 * (double)radiusScale), 10f);

                    // 5^0.75 ≈ 3.34. Size grows slower than radiusScale, so larger explosions do not
                    // produce huge particles.
                    float sizeScale = (float)Math.Pow(radiusScale, 0.75);
                    // Trail size works out to 1.17 ± 0.40. Secondary size is 0.15 × 5^0.15 ≈ 0.19
                    // ± 0.05, and indexing [0] needs the template to hold at least one secondary
                    // particle.
                    explosionFireTrailCubicles.Size = NatFloat.createUniform(0.35f * sizeScale, 0.12f * sizeScale);
                    explosionFireTrailCubicles.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow((double)radiusScale, 0.15), 0.015f * sizeScale);
                    player.World.SpawnParticles(explosionFireTrailCubicles);
                }

                IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);

                // These two sounds play at the caster with range 16 and no pitch randomising, at
                // volumes 0.1 and 1. The caster is passed as the dual-call player so the server
                // does not resend the sound to the client that already played it.
                player.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), player, byPlayer, false, 16f, 0.1f);
                player.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), player, byPlayer, false, 16f, 1f);

                if (player.World.Side.IsServer())
                {
                    // Played only on the server with no dual-call player, so everyone in range
                    // hears it once: pitch 1, range 16, volume 0.5.
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 0.5f);
                }

                // The entity type code decides which summoned object appears. The `as` cast yields
                // null if that type's class is not EntitySpellSummonedObjectRM.
                EntityProperties props = player.World.GetEntityType(new AssetLocation("dravolor:summonedobject-ultimateweaponnature-unstable"));
                dravolor.src.common.entity.projectile.EntitySpellSummonedObjectRM spell = player.World.ClassRegistry.CreateEntity(props) as dravolor.src.common.entity.projectile.EntitySpellSummonedObjectRM;
                spell.Pos.SetPos(position);
                // Copies the position just set into the server position, so the entity
                // starts where it was placed.
                spell.ServerPos.SetFrom(spell.Pos);
                // World and yaw are set before SpawnEntity, so the object enters the world already
                // facing the caster's direction.
                spell.World = player.World;
                spell.Pos.Yaw = player.Pos.Yaw;

                player.World.SpawnEntity(spell);

                player.StartAnimation("throw");

                // Mana is taken last, after the entity is spawned, on whichever side runs this.
                // The scroll flag is passed through unchanged.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Returns true for every cancel reason.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

    }
}
