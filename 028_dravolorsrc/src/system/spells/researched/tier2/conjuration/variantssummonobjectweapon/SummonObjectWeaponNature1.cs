/*
 * Summons a nature weapon object at the traced aim point, as a tier-2 conjuration spell. While
 * casting, OnCastStep traces from the player up to Range and draws a green dust sphere where the
 * trace hits. On release, OnCastStop traces again, emits an explosion burst and sounds, spawns the
 * summoned entity at that point facing the caster's yaw, plays a throw animation and charges mana.
 * Nothing happens unless the caster is an EntityPlayer, and the stats are loaded from the shared
 * spell config.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.conjuration.variantssummonobjectweapon
{
    public class SummonObjectWeaponNature1 : SpellBase
    {
        /// <summary>
        /// Essence is light, the casting effect is the light buff one, and the four numeric stats
        /// come from the nature-weapon config entries.
        /// </summary>
        public SummonObjectWeaponNature1() : base(ESpellNames.summonobjectweaponnature1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.SUMMONOBJECTNATUREWEAPON1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SUMMONOBJECTNATUREWEAPON1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.SUMMONOBJECTNATUREWEAPON1_BASE_DAMAGE;
            Range = DravoLor.configSpell.SUMMONOBJECTNATUREWEAPON1_BASE_RANGE;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            // With School set to conjuration, the sound path is
            // dravolor:sounds/effects/castcomplete-conjuration.ogg; only the server plays it, in
            // OnCastStop.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// No setup is done here; OnCastStep and OnCastStop do the spell's work.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = byEntity as EntityPlayer;
                
                // The trace is done once to test for null and again to get the point, so dust
                // appears only when something within Range is hit.
                if (RayTraceDestination(byPlayer, Range) != null) 
                {
                    Vec3d dustSpawnLocation = RayTraceDestination(byPlayer, Range);
                    
                    // The base colour is red 0, green 100, blue 0 at alpha 120, so green is the
                    // only base channel.
                    var particleColorRed = 000;
                    var particleColorGreen = 100;
                    var particleColorBlue = 000;
                    var particleColorAlpha = 120;
                    //random color offset range
                    var particleColorOffsetRed = 030;
                    var particleColorOffsetGreen = 100;
                    var particleColorOffsetBlue = 030;
                    var particleColorOffsetAlpha = 135;

                    TrySpawnParticlesEntitySelectionSphere(byPlayer, 2, true, 100f, dustSpawnLocation, particleColorRed, particleColorGreen, particleColorBlue, particleColorAlpha, particleColorOffsetRed, particleColorOffsetGreen, particleColorOffsetBlue, particleColorOffsetAlpha, 0.15f);
                }
            }
            // Returns false on every step, whether or not the marker was drawn.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = byEntity as EntityPlayer;

                // This point is the place for both the explosion effects and the summoned entity.
                var SpawnLocation = RayTraceDestination(byPlayer, Range);

                // The server alone spawns the particles, while the next two sounds run on both
                // sides.
                if (byPlayer.World.Side.IsServer())
                {
                    SimpleParticleProperties fireParticles = ExplosionParticles.ExplosionFireParticles;
                    // blastScale is 15 / 3 = 5, so MinQuantity is 100 × 5 = 500 and AddQuantity is
                    // (int)(20 × 15^0.75) = 152.
                    int blastSize = 15;
                    float blastScale = blastSize / 3f;
                    fireParticles.MinPos.Set(SpawnLocation.X, SpawnLocation.Y, SpawnLocation.Z);
                    fireParticles.MinQuantity = 100f * blastScale;
                    fireParticles.AddQuantity = (int)(20d * Math.Pow(blastSize, 0.75));
                    byPlayer.World.SpawnParticles(fireParticles, null);

                    AdvancedParticleProperties trailParticles = ExplosionParticles.ExplosionFireTrailCubicles;
                    // For blastScale 5, the velocities average 0, 5.02 and 0 with spreads 1.25,
                    // 0.45 and 1.25, so the trail is thrown mainly upward.
                    trailParticles.Velocity = new NatFloat[]
                    {
                        NatFloat.createUniform(0f, 1f + blastScale * 0.05f),
                        NatFloat.createUniform(0.02f + blastScale, 0.2f + blastScale * 0.05f),
                        NatFloat.createUniform(0f, 1f + blastScale * 0.05f)
                    };
                    trailParticles.basePos.Set(SpawnLocation.X, SpawnLocation.Y, SpawnLocation.Z);
                    trailParticles.GravityEffect = NatFloat.createUniform(0.5f, 0f);
                    // LifeLength averages 7.5 with spread 0.5, and Quantity averages 25 with
                    // spread 10.
                    trailParticles.LifeLength = NatFloat.createUniform(1.5f * blastScale, 0.5f);
                    trailParticles.Quantity = NatFloat.createUniform(5f * blastScale, 10f);
                    // sizeScale is 5^0.75 ≈ 3.34, so the trail size is about 1.17 ± 0.40 and the
                    // first secondary size about 0.19 ± 0.05. Index 0 requires the template to
                    // have a secondary particle.
                    float sizeScale = (float)Math.Pow(blastScale, 0.75);
                    trailParticles.Size = NatFloat.createUniform(0.35f * sizeScale, 0.12f * sizeScale);
                    trailParticles.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow(blastScale, 0.15), 0.015f * sizeScale);
                    byPlayer.World.SpawnParticles(trailParticles, null);
                }

                // The caster is passed as the dual-call player, so the explosion and metal-hit
                // sounds at range 16 (volumes 0.1 and 1) reach the caster through the client and
                // others through the server.
                IPlayer player = byPlayer.World.PlayerByUid(byPlayer.PlayerUID);
                byPlayer.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), byPlayer, player, false, 16f, 0.1f);
                byPlayer.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), byPlayer, player, false, 16f, 1f);

                if (byPlayer.World.Side.IsServer())
                {
                    // The success sound plays at the caster's own position with pitch 1, range 16
                    // and volume 0.5.
                    byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1f, 16f, 0.5f);
                }

                // The as cast needs the type registered for this nature code to be an
                // EntitySpellSummonedObjectRM, or the object used below is missing.
                EntityProperties summonedType = byPlayer.World.GetEntityType(new AssetLocation("dravolor:summonedobject-elementalweaponnature-unstable"));
                EntitySpellSummonedObjectRM summonedObject = byPlayer.World.ClassRegistry.CreateEntity(summonedType) as EntitySpellSummonedObjectRM;
                // Setting Pos before copying it to ServerPos makes both start at the traced point;
                // the yaw then comes from the caster.
                summonedObject.Pos.SetPos(SpawnLocation);
                summonedObject.ServerPos.SetFrom(summonedObject.Pos);
                summonedObject.World = byPlayer.World;
                summonedObject.Pos.Yaw = byPlayer.Pos.Yaw;
                byPlayer.World.SpawnEntity(summonedObject);

                byPlayer.StartAnimation("throw");
                // Mana is charged here and nowhere else in the spell, after the entity has been
                // spawned.
                ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Every cancel returns true, with no mana spent and nothing spawned.
            return true;
        }
    }
}
