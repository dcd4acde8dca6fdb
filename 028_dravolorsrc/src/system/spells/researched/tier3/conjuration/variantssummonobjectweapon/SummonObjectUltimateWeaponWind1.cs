/*
 * Summons an unstable wind weapon entity at the spot the caster aims at, up to Range away. While
 * the cast is held, OnCastStep traces the same ray on each tick and draws a sphere of grey
 * particles on the target. OnCastStop traces the ray again. On the server it then spawns a
 * fire-trail explosion burst at that point. It also plays explosion and metal-hit sounds, spawns
 * the summoned object facing the caster's yaw, starts the throw animation and takes the mana last.
 * Cancelling always reports true.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using dravolor.src.system.enums;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common.Entities;
using dravolor.src.common.entity;
using dravolor.src.common.entity.projectile;
using Vintagestory.GameContent;
using System;

namespace dravolor.src.system.spells.researched.tier3.conjuration.variantssummonobjectweapon;

public class SummonObjectUltimateWeaponWind1 : SpellBase
{
    /// <summary>
    /// Mana cost, cast time, damage and range are read from the spell config once, when the
    /// instance is built.
    /// </summary>
    public SummonObjectUltimateWeaponWind1() : base(ESpellNames.summonobjectultimateweaponwind1.ToString())
    {
        Tier = 3;
        EssenceType = ESpellEssenceType.dark.ToString();
        School = ESpellSchool.conjuration.ToString();
        ManaCost = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_CASTTIME;
        Damage = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_DAMAGE;
        Range = DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_RANGE;
        ResearchableBySpellforge = false;
        RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
        // The sound path is built from School, so School must be set before this line; for
        // conjuration it resolves to castcomplete-conjuration.ogg.
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"{DravoLor.MODID}:sounds/effects/castcomplete-{School.ToLower()}.ogg");
    }

    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
    }

    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        if (byEntity is EntityPlayer player)
        {
            // The target is the ray-traced point within Range of the player. When none is found,
            // the tick draws nothing but still returns false.
            var dest = RayTraceDestination(player, Range);
            if (dest != null)
            {
                // The main colour is mid-grey at alpha 120; the opposite colour is near-black at
                // alpha 135.
                int r = 150; int g = 150; int b = 150; int a = 120;
                int redOpposite = 15; int greenOpposite = 15; int blueOpposite = 15; int aOpposite = 135;
                TrySpawnParticlesEntitySelectionSphere(player, 2, true, 100.0f, dest, r, g, b, a, redOpposite, greenOpposite, blueOpposite, aOpposite, 0.15f);
            }
        }
        return false;
    }

    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        if (byEntity is EntityPlayer player)
        {
            Vec3d dest = RayTraceDestination(player, Range);

            if (player.World.Side.IsServer())
            {
                WeatherSystemServer weatherSysServer = ((player.Api as Vintagestory.API.Server.ICoreServerAPI)!).ModLoader.GetModSystem<WeatherSystemServer>(true);
                SimpleParticleProperties particles = ExplosionParticles.ExplosionFireParticles;

                // With strength 15 the multiplier is 5. That gives the simple explosion particles
                // a MinQuantity of 500 and an AddQuantity of (int)(20 * 15^0.75) = 152.
                int strength = 15;
                float particleMultiplier = strength / 3f;

                particles.MinPos.Set(dest.X, dest.Y, dest.Z);
                particles.MinQuantity = 100 * particleMultiplier;
                particles.AddQuantity = (int)(20 * Math.Pow(strength, 0.75));
                player.World.SpawnParticles(particles);

                AdvancedParticleProperties advParticles = ExplosionParticles.ExplosionFireTrailCubicles;
                // NatFloat.createUniform takes an average and a spread. Horizontal velocity is 0 ±
                // 1.25 and vertical velocity is 5.02 ± 0.45, so the trail shoots mostly upward.
                advParticles.Velocity = [NatFloat.createUniform(0, 1f + (particleMultiplier * 0.05f)), NatFloat.createUniform(0.02f + particleMultiplier, 0.2f + (particleMultiplier * 0.05f)), NatFloat.createUniform(0, 1f + (particleMultiplier * 0.05f))];
                advParticles.basePos.Set(dest.X, dest.Y, dest.Z);

                advParticles.GravityEffect = NatFloat.createUniform(0.5f, 0.0f);
                // With a multiplier of 5, the life length is 7.5 ± 0.5 and the quantity is 25 ±
                // 10.
                advParticles.LifeLength = NatFloat.createUniform(1.5f * particleMultiplier, 0.5f);
                advParticles.Quantity = NatFloat.createUniform(5f * particleMultiplier, 10);
                // pm3 = 5^0.75 ≈ 3.34. Main cubicles are therefore about 1.17 ± 0.40 in size, and
                // secondary ones about 0.19 ± 0.05.
                float pm3 = (float)(Math.Pow(particleMultiplier, 0.75));
                advParticles.Size = NatFloat.createUniform(0.35f * pm3, 0.12f * pm3);
                advParticles.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow(particleMultiplier, 0.15), 0.015f * pm3);

                player.World.SpawnParticles(advParticles);
            }

            // pitchMod is 0, so the last arguments of the two sounds come to 0.10 and 1.0. Both
            // sounds carry 16 blocks.
            float pitchMod = 0.0f;
            // Both sides run these two calls, and passing the caster as the dual-call player keeps
            // the caster from hearing each sound twice.
            IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);
            player.World.PlaySoundAt(new AssetLocation("game", "sounds/effect/smallexplosion"), player, byPlayer, false, 16.0f * 1, 0.10f + (-pitchMod * 0.5f));
            player.World.PlaySoundAt(new AssetLocation("game", "sounds/block/heavymetal-hit"), player, byPlayer, false, 16.0f * 1, 1.0f + (-pitchMod * 0.5f));

            if (player.World.Side.IsServer())
            {
                // The success sound plays only from the server, at the caster's position, with no
                // excluded player.
                player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1.0f, 16.0f * 1, 0.5f);
            }

            // The type code always names the unstable variant. Its registered class must be
            // EntitySpellSummonedObjectRM or derive from it, because the as-cast yields null
            // otherwise.
            EntityProperties entityType = player.World.GetEntityType(new AssetLocation(DravoLor.MODID, $"summonedobject-ultimateweaponwind-unstable"));
            var entityToSpawn = player.World.ClassRegistry.CreateEntity(entityType) as EntitySpellSummonedObjectRM;
            entityToSpawn!.Pos.SetPos(dest);
            entityToSpawn.ServerPos.SetFrom(entityToSpawn.Pos);
            entityToSpawn.World = player.World;
            // The summoned object copies the caster's yaw, so it faces the way the caster looks.
            entityToSpawn.Pos.Yaw = player.Pos.Yaw;

            player.World.SpawnEntity(entityToSpawn);
            player.StartAnimation("throw");
            // Mana is charged only after the entity has been spawned and the animation started.
            // The scroll flag is passed through unchanged.
            ConsumeManaForSpell(player, Id, isspellscrollIn);
        }
    }

    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return true;
    }
}
