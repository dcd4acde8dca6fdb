/*
 * Summons an object entity where the caster is looking, as a tier-3 conjuration spell with light
 * essence whose cost, cast time, damage and range come from the spell config. Each held step of
 * OnCastStep shows a particle sphere at the ray-traced target. When the cast stops, OnCastStop
 * retraces the target, spawns explosion particles on the server, plays sounds, spawns the entity
 * with the caster's yaw, starts a throw animation and charges mana. OnCastCancel always agrees to
 * stop.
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
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;

namespace dravolor.src.system.spells.researched.tier3.conjuration.variantssummonobjectweapon
{
    /// <summary>
    /// Non-player casters are ignored by the step and stop hooks.
    /// </summary>
    public class SummonObjectUltimateWeaponLightning1 : SpellBase
    {
        public SummonObjectUltimateWeaponLightning1() : base(ESpellNames.summonobjectultimateweaponlightning1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_DAMAGE;
            Range = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_RANGE;

            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            // Concatenating the lowercased school gives
            // dravolor:sounds/effects/castcomplete-conjuration.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // The target comes from a ray trace limited to Range, and a null result leaves the
                // step without particles.
                if (RayTraceDestination(player, Range) != null)
                {
                    Vec3d pos = RayTraceDestination(player, Range);
                    TrySpawnParticlesEntitySelectionSphere(player, 2, true, 100f, pos, 150, 150, 0, 120, 35, 35, 0, 135, 0.15f);
                }
            }

            // Whatever happened above, the step returns false.
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                // The target is traced at release too, so it matches the player's view at that
                // moment.
                Vec3d pos = RayTraceDestination(player, Range);

                if (player.World.Side.IsServer())
                {
                    WeatherSystemServer wsys = player.Api.ModLoader.GetModSystem<WeatherSystemServer>();
                    SimpleParticleProperties preparticleExplodeVictim = ExplosionParticles.ExplosionFireParticles;
                    AdvancedParticleProperties particleExplodeVictim = ExplosionParticles.ExplosionFireTrailCubicles;
                    int magmaticHeatLevel = 15;
                    // heatLevel = 15 / 3 = 5, the common scale for the particle settings that
                    // follow.
                    float heatLevel = (float)magmaticHeatLevel / 3;

                    preparticleExplodeVictim.MinPos.Set(pos.X, pos.Y, pos.Z);
                    preparticleExplodeVictim.MinQuantity = 100 * heatLevel;
                    // Traced through: MinQuantity = 100 * 5 = 500 and AddQuantity = (int)(20 *
                    // 7.62) = 152, since 15^0.75 ≈ 7.62.
                    preparticleExplodeVictim.AddQuantity = (int)(20 * Math.Pow(magmaticHeatLevel, 0.75));

                    // Arguments are average and variance, giving speeds of 0 ± 1.25 on X and Z and
                    // 5.02 ± 0.45 upward.
                    particleExplodeVictim.Velocity = new NatFloat[] { NatFloat.createUniform(0, 1 + heatLevel * 0.05f), NatFloat.createUniform(0.02f + heatLevel, 0.2f + heatLevel * 0.05f), NatFloat.createUniform(0, 1 + heatLevel * 0.05f) };
                    particleExplodeVictim.basePos.Set(pos.X, pos.Y, pos.Z);
                    particleExplodeVictim.GravityEffect = NatFloat.createUniform(0.5f, 0f);
                    // Particles live about 7.5 ± 0.5 and spawn about 25 ± 10 at a time.
                    particleExplodeVictim.LifeLength = NatFloat.createUniform(1.5f * heatLevel, 0.5f);
                    particleExplodeVictim.Quantity = NatFloat.createUniform(5 * heatLevel, 10);

                    float quantityFactor = (float)Math.Pow(heatLevel, 0.75);
                    // With quantityFactor = 5^0.75 ≈ 3.34, the main size is about 1.17 ± 0.40, and
                    // the secondary size on the next line is 0.15 * 5^0.15 ≈ 0.19 ± 0.05.
                    particleExplodeVictim.Size = NatFloat.createUniform(0.35f * quantityFactor, 0.12f * quantityFactor);
                    particleExplodeVictim.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow(heatLevel, 0.15), 0.015f * quantityFactor);

                    player.World.SpawnParticles(preparticleExplodeVictim);
                    player.World.SpawnParticles(particleExplodeVictim);
                }

                float damage = 0;

                var continueCastingOnPlayer = player.World.PlayerByUid(player.PlayerUID);
                // Both sounds play at the caster with range 16 and no random pitch, at volumes 0.1
                // and 1, on whichever side runs this method.
                player.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), player, continueCastingOnPlayer, false, 16, 0.1f);
                player.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), player, continueCastingOnPlayer, false, 16, 1);

                if (player.World.Side.IsServer())
                {
                    // The server plays the completion sound at the caster's coordinates, with
                    // pitch 1, range 16 and volume 0.5.
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1, 16, 0.5f);
                }

                EntityProperties etype = player.World.GetEntityType(new AssetLocation("dravolor:summonedobject-ultimateweaponlightning-unstable"));
                EntitySpellSummonedObjectRM entity = player.World.ClassRegistry.CreateEntity(etype) as EntitySpellSummonedObjectRM;
                float randompitch = 0f;
                // ServerPos is copied from Pos after it is set, so the entity starts at the traced
                // point on both.
                entity.Pos.SetPos(pos);
                entity.ServerPos.SetFrom(entity.Pos);
                entity.World = player.World;
                entity.Pos.Yaw = player.Pos.Yaw;
                // All placement is done before spawning, so the entity enters the world already
                // facing the caster's yaw.
                player.World.SpawnEntity(entity);
                player.StartAnimation("throw");

                // Mana is deducted at the very end, by spell Id and scroll flag.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns true whatever the reason or elapsed time.
            return true;
        }
    }
}
