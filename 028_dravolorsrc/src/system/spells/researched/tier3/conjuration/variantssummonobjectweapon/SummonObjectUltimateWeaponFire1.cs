/*
 * Summons an object entity at the spot the caster is aiming at, as a tier-3 conjuration spell
 * whose stats are read from the spell config when it is built. While the cast is held, OnCastStep
 * marks the target with a particle sphere. On release, OnCastStop traces the target again, has the
 * server emit explosion particles there, plays sounds, spawns the entity and charges mana. A
 * cancel is always accepted.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using dravolor.src.system.abstracts;
using Vintagestory.GameContent;
using dravolor.src.common.entity.projectile;
using Vintagestory.API;
using System;
using Vintagestory.API.MathTools;
using dravolor.src.system.spells;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;

namespace dravolor.src.system.spells.researched.tier3.conjuration.variantssummonobjectweapon
{
    /// <summary>
    /// Only player casters are handled: for any other EntityAgent, OnCastStep and OnCastStop do
    /// nothing.
    /// </summary>
    public class SummonObjectUltimateWeaponFire1 : SpellBase
    {
        public SummonObjectUltimateWeaponFire1() : base(ESpellNames.summonobjectultimateweaponfire1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_DAMAGE;
            Range = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_RANGE;

            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            // Built from the lowercased school, this resolves to
            // dravolor:sounds/effects/castcomplete-conjuration.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower()+ ".ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // The target is ray-traced from the player out to Range, and no marker is drawn
                // when the trace gives null.
                if (RayTraceDestination(player, Range) != null)
                {
                    Vec3d pos = RayTraceDestination(player, Range);
                    TrySpawnParticlesEntitySelectionSphere(player, 2, true, 100f, pos, 150, 0, 0, 120, 155, 105, 15, 135, 0.15f);
                }
            }

            // Returns false on every step, whatever the elapsed time and whether a target was
            // found.
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                // The target is traced anew at release, so it follows where the player looks at
                // that moment rather than during the steps.
                Vec3d pos = RayTraceDestination(player, Range);

                if (player.World.Side.IsServer())
                {
                    WeatherSystemServer wsys = player.Api.ModLoader.GetModSystem<WeatherSystemServer>();
                    SimpleParticleProperties preparticleExplodeVictim = ExplosionParticles.ExplosionFireParticles;
                    AdvancedParticleProperties particleExplodeVictim = ExplosionParticles.ExplosionFireTrailCubicles;
                    int magmaticHeatLevel = 15;
                    // A fixed level of 15 gives heatLevel = 15 / 3 = 5, which scales every
                    // particle value below.
                    float heatLevel = (float)magmaticHeatLevel / 3;

                    preparticleExplodeVictim.MinPos.Set(pos.X, pos.Y, pos.Z);
                    preparticleExplodeVictim.MinQuantity = 100 * heatLevel;
                    // With these numbers, MinQuantity = 100 * 5 = 500 and AddQuantity = (int)(20 *
                    // 15^0.75) = (int)(20 * 7.62) = 152.
                    preparticleExplodeVictim.AddQuantity = (int)(20 * Math.Pow(magmaticHeatLevel, 0.75));

                    // NatFloat.createUniform takes an average and a variance, so the horizontal
                    // velocities come out as 0 ± 1.25 and the upward one as 5.02 ± 0.45.
                    particleExplodeVictim.Velocity = new NatFloat[] { NatFloat.createUniform(0, 1 + heatLevel * 0.05f), NatFloat.createUniform(0.02f + heatLevel, 0.2f + heatLevel * 0.05f), NatFloat.createUniform(0, 1 + heatLevel * 0.05f) };
                    particleExplodeVictim.basePos.Set(pos.X, pos.Y, pos.Z);
                    particleExplodeVictim.GravityEffect = NatFloat.createUniform(0.5f, 0f);
                    particleExplodeVictim.LifeLength = NatFloat.createUniform(1.5f * heatLevel, 0.5f);
                    particleExplodeVictim.Quantity = NatFloat.createUniform(5 * heatLevel, 10);

                    float quantityFactor = (float)Math.Pow(heatLevel, 0.75);
                    // quantityFactor = 5^0.75 ≈ 3.34, so the main size is about 1.17 ± 0.40 and
                    // the secondary size is 0.15 * 5^0.15 ≈ 0.19 ± 0.05.
                    particleExplodeVictim.Size = NatFloat.createUniform(0.35f * quantityFactor, 0.12f * quantityFactor);
                    particleExplodeVictim.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow(heatLevel, 0.15), 0.015f * quantityFactor);

                    player.World.SpawnParticles(preparticleExplodeVictim);
                    player.World.SpawnParticles(particleExplodeVictim);
                }

                float damage = 0;

                var continueCastingOnPlayer = player.World.PlayerByUid(player.PlayerUID);
                // Both sounds play at the caster with range 16 and no pitch randomization, the
                // explosion at volume 0.1 and the metal hit at full volume, on whichever side runs
                // this method.
                player.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), player, continueCastingOnPlayer, false, 16, 0.1f);
                player.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), player, continueCastingOnPlayer, false, 16, 1);

                if (player.World.Side.IsServer())
                {
                    // The cast-complete sound comes only from the server, at the caster's
                    // coordinates with pitch 1, range 16 and volume 0.5.
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1, 16, 0.5f);
                }

                EntityProperties etype = player.World.GetEntityType(new AssetLocation("dravolor:summonedobject-ultimateweaponfire-unstable"));
                EntitySpellSummonedObjectRM entity = player.World.ClassRegistry.CreateEntity(etype) as EntitySpellSummonedObjectRM;
                float randompitch = 0f;
                // Pos is set first and ServerPos is copied from it, so both hold the traced target
                // before spawning.
                entity.Pos.SetPos(pos);
                entity.ServerPos.SetFrom(entity.Pos);
                entity.World = player.World;
                entity.Pos.Yaw = player.Pos.Yaw;
                player.World.SpawnEntity(entity);
                player.StartAnimation("throw");

                // Mana is charged last, once the entity is in the world, keyed by this spell's Id
                // and the scroll flag.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }
        /// <summary>
        /// Accepts a cancel for any reason at any time.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
