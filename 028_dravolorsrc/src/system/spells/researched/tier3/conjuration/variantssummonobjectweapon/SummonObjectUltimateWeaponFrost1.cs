/*
 * Conjures an object entity at the point the caster aims at, as a tier-3 conjuration spell with
 * dark essence whose stats come from the spell config in the constructor. OnCastStep draws a
 * particle sphere at the traced target on each held step. OnCastStop traces again, spawns
 * explosion particles there on the server, plays sounds, places the summoned entity facing the
 * caster's yaw and deducts mana. Cancelling is always allowed.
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
    /// Casts from anything other than an EntityPlayer skip both OnCastStep and OnCastStop entirely.
    /// </summary>
    public class SummonObjectUltimateWeaponFrost1 : SpellBase
    {
        public SummonObjectUltimateWeaponFrost1() : base(ESpellNames.summonobjectultimateweaponfrost1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_DAMAGE;
            Range = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_RANGE;

            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            // The lowercased school makes this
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

                // When the ray trace up to Range gives null, this step draws nothing.
                if (RayTraceDestination(player, Range) != null)
                {
                    Vec3d pos = RayTraceDestination(player, Range);
                    TrySpawnParticlesEntitySelectionSphere(player, 2, true, 100f, pos, 0, 150, 180, 120, 0, 10, 20, 135, 0.15f);
                }
            }

            // False is returned on every step, with or without a target.
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                // Tracing again here means the summon lands where the player looks at release, not
                // where the last step looked.
                Vec3d pos = RayTraceDestination(player, Range);

                if (player.World.Side.IsServer())
                {
                    WeatherSystemServer wsys = player.Api.ModLoader.GetModSystem<WeatherSystemServer>();
                    SimpleParticleProperties preparticleExplodeVictim = ExplosionParticles.ExplosionFireParticles;
                    AdvancedParticleProperties particleExplodeVictim = ExplosionParticles.ExplosionFireTrailCubicles;
                    int magmaticHeatLevel = 15;
                    // heatLevel = 15 / 3 = 5, and it drives the counts, speeds, lifetimes and
                    // sizes set below.
                    float heatLevel = (float)magmaticHeatLevel / 3;

                    preparticleExplodeVictim.MinPos.Set(pos.X, pos.Y, pos.Z);
                    preparticleExplodeVictim.MinQuantity = 100 * heatLevel;
                    // Worked out: MinQuantity = 500 and AddQuantity = (int)(20 * 15^0.75) =
                    // (int)(20 * 7.62) = 152.
                    preparticleExplodeVictim.AddQuantity = (int)(20 * Math.Pow(magmaticHeatLevel, 0.75));

                    // Each createUniform call is average then variance: sideways speeds 0 ± 1.25
                    // and upward speed 5.02 ± 0.45 for heatLevel 5.
                    particleExplodeVictim.Velocity = new NatFloat[] { NatFloat.createUniform(0, 1 + heatLevel * 0.05f), NatFloat.createUniform(0.02f + heatLevel, 0.2f + heatLevel * 0.05f), NatFloat.createUniform(0, 1 + heatLevel * 0.05f) };
                    particleExplodeVictim.basePos.Set(pos.X, pos.Y, pos.Z);
                    particleExplodeVictim.GravityEffect = NatFloat.createUniform(0.5f, 0f);
                    // Lifetime averages 7.5 ± 0.5 and quantity 25 ± 10.
                    particleExplodeVictim.LifeLength = NatFloat.createUniform(1.5f * heatLevel, 0.5f);
                    particleExplodeVictim.Quantity = NatFloat.createUniform(5 * heatLevel, 10);

                    float quantityFactor = (float)Math.Pow(heatLevel, 0.75);
                    // quantityFactor = 5^0.75 ≈ 3.34, making the main size about 1.17 ± 0.40 and
                    // the secondary size about 0.19 ± 0.05.
                    particleExplodeVictim.Size = NatFloat.createUniform(0.35f * quantityFactor, 0.12f * quantityFactor);
                    particleExplodeVictim.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow(heatLevel, 0.15), 0.015f * quantityFactor);

                    player.World.SpawnParticles(preparticleExplodeVictim);
                    player.World.SpawnParticles(particleExplodeVictim);
                }

                float damage = 0;

                var continueCastingOnPlayer = player.World.PlayerByUid(player.PlayerUID);
                // Both sounds are bound to the caster with range 16 and fixed pitch, the explosion
                // at volume 0.1 and the metal hit at volume 1, and play on whichever side calls
                // this.
                player.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), player, continueCastingOnPlayer, false, 16, 0.1f);
                player.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), player, continueCastingOnPlayer, false, 16, 1);

                if (player.World.Side.IsServer())
                {
                    // The server alone plays the success sound at the caster's position: pitch 1,
                    // range 16, volume 0.5.
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1, 16, 0.5f);
                }

                EntityProperties etype = player.World.GetEntityType(new AssetLocation("dravolor:summonedobject-ultimateweaponfrost-unstable"));
                EntitySpellSummonedObjectRM entity = player.World.ClassRegistry.CreateEntity(etype) as EntitySpellSummonedObjectRM;
                float randompitch = 0f;
                // The position is set before ServerPos is copied from it, so both start at the
                // traced point.
                entity.Pos.SetPos(pos);
                entity.ServerPos.SetFrom(entity.Pos);
                entity.World = player.World;
                entity.Pos.Yaw = player.Pos.Yaw;
                // The entity is spawned only after position, world and yaw are assigned, so it
                // appears already placed and turned.
                player.World.SpawnEntity(entity);
                player.StartAnimation("throw");

                // Mana is consumed as the final step, using Id and whether a scroll was the
                // source.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // A cancel is accepted in every case.
            return true;
        }
    }
}
