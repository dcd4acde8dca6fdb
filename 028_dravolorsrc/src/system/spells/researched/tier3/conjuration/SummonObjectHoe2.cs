/*
 * Conjures an unstable summoned hoe entity where the caster's line of sight meets the world within
 * Range. OnCastStep previews the spot each tick with a grey particle sphere if the trace finds a
 * point. OnCastStop recomputes that point, and the server spawns explosion smoke there before it
 * sets up and spawns fire-trail cubicles. Sounds follow, then the entity is created at the point,
 * the throw animation starts and mana is deducted. Constructor values come from the
 * SUMMONOBJECTHOE2 configuration entries.
 */
using dravolor.src.system.enums;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using dravolor.src.common.entity.projectile;

using System;

using Vintagestory.API.MathTools;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.conjuration
{
    /// <summary>
    /// Light-essence tier-3 conjuration spell; non-player casters are ignored in every hook.
    /// </summary>
    public class SummonObjectHoe2 : SpellBase
    {
        public SummonObjectHoe2() : base(ESpellNames.summonobjecthoe2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.SUMMONOBJECTHOE2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SUMMONOBJECTHOE2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.SUMMONOBJECTHOE2_BASE_DAMAGE;
            Range = DravoLor.configSpell.SUMMONOBJECTHOE2_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            // The sound asset name includes the lower-cased school, so it matches the other
            // conjuration spells.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
            return;
        }

        /// <summary>
        /// No work is done at cast start.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false) { return; }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer pectobyEntity = (EntityPlayer)byEntity;

                // Two trace calls are made: the first only checks for null, and the second
                // supplies the preview location.
                if (RayTraceDestination(pectobyEntity, Range) != null)
                {
                    Vec3d vec3dData = RayTraceDestination(pectobyEntity, Range);

                    // A grey colour of 150,150,150 with alpha 120 marks the preview.
                    int redData = 150; int greenData = 150; int blueData = 150; int alphaData = 120;

                    TrySpawnParticlesEntitySelectionSphere(
                        pectobyEntity, 2, true, 50, vec3dData,
                        redData, greenData, blueData, alphaData,
                        0, 0, 0, 135,
                        0.25f);
                }
            }

            // Each step ends by returning false, preview or not.
            return false;
        }

        public override void OnCastStop(
            float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,
            bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer receivedbyEntity = (EntityPlayer)byEntity;

                // The point is traced once here and reused for the particles and the summoned
                // entity.
                Vec3d aoeprojectiletargetpos = RayTraceDestination(receivedbyEntity, Range);

                if (receivedbyEntity.World.Side.IsServer())
                {
                    Vintagestory.API.Server.ICoreServerAPI serverapi = receivedbyEntity.Api as Vintagestory.API.Server.ICoreServerAPI;
                    var weatherSystemServer = serverapi.ModLoader.GetModSystem<WeatherSystemServer>(true);

                    float scaleIn = 15f;
                    // scaleIn 15 gives mul 5, which drives all the particle numbers below.
                    float mul = scaleIn / 3f;

                    var smokeProps = ExplosionParticles.ExplosionFireParticles;

                    smokeProps.MinPos.Set(aoeprojectiletargetpos.X, aoeprojectiletargetpos.Y, aoeprojectiletargetpos.Z);
                    smokeProps.MinQuantity = 100 * mul;
                    // Smoke totals 500 plus up to 152 extra (20 * 15^0.75 ≈ 152.4, truncated).
                    smokeProps.AddQuantity = (int)(20 * Math.Pow(scaleIn, 0.75));
                    // Here the smoke is spawned before the fire-trail settings are applied; the
                    // other two spells spawn both together afterwards.
                    receivedbyEntity.World.SpawnParticles(smokeProps);

                    var fire = ExplosionParticles.ExplosionFireTrailCubicles;
                    // Average and variance pairs: horizontal 0 ± 1.25 and upward 5.02 ± 0.45 for
                    // mul 5.
                    fire.Velocity = new NatFloat[] {
                        NatFloat.createUniform(0, 1 + mul * 0.05f),
                        NatFloat.createUniform(0.02f + mul, 0.2f + mul * 0.05f),
                        NatFloat.createUniform(0, 1 + mul * 0.05f),
                    };
                    fire.basePos.Set(aoeprojectiletargetpos.X, aoeprojectiletargetpos.Y, aoeprojectiletargetpos.Z);
                    fire.GravityEffect = NatFloat.createUniform(0.5f, 0);
                    // Trails live 7.5 ± 0.5 and number 25 ± 10.
                    fire.LifeLength = NatFloat.createUniform(1.5f * mul, 0.5f);
                    fire.Quantity = NatFloat.createUniform(5 * mul, 10);
                    // 5^0.75 ≈ 3.34, which makes the main size 1.17 ± 0.40.
                    float partsize = (float)Math.Pow(mul, 0.75f);
                    fire.Size = NatFloat.createUniform(0.35f * partsize, 0.12f * partsize);
                    // The first secondary emitter is sized about 0.19 ± 0.05.
                    fire.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow(mul, 0.15f), 0.015f * partsize);

                    receivedbyEntity.World.SpawnParticles(fire);
                }

                IPlayer byPlayer = receivedbyEntity.World.PlayerByUid(receivedbyEntity.PlayerUID);

                // Impact sounds at the caster: the explosion quiet at 0.1 and the metal hit at
                // 1.0, range 16.
                receivedbyEntity.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), receivedbyEntity, byPlayer, false, 16, 0.1f);
                receivedbyEntity.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), receivedbyEntity, byPlayer, false, 16, 1f);

                if (receivedbyEntity.World.Side.IsServer())
                {
                    // The completion sound is played only on the server, from the caster's
                    // coordinates, at volume 0.5.
                    receivedbyEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, receivedbyEntity.Pos.X, receivedbyEntity.Pos.Y, receivedbyEntity.Pos.Z, null, 1.0f, 16F, 0.5f);
                }
                
                EntityProperties summonedprojectileproperty = receivedbyEntity.World.GetEntityType(new AssetLocation("dravolor:summonedobject-hoe2-unstable"));
                // The entity code names the hoe variant, and the created entity is cast with as to
                // EntitySpellSummonedObjectRM.
                EntitySpellSummonedObjectRM summonedprojectile = receivedbyEntity.World.ClassRegistry.CreateEntity(summonedprojectileproperty) as EntitySpellSummonedObjectRM;

                summonedprojectile.Pos.SetPos(aoeprojectiletargetpos);
                // Syncs ServerPos to Pos so both begin at the traced point.
                summonedprojectile.ServerPos.SetFrom(summonedprojectile.Pos);
                summonedprojectile.World = receivedbyEntity.World;

                // The entity takes the caster's facing as its yaw.
                summonedprojectile.Pos.Yaw = receivedbyEntity.Pos.Yaw;

                receivedbyEntity.World.SpawnEntity(summonedprojectile);

                // Animation and mana cost follow the spawn; the scroll flag is passed to the mana
                // call.
                receivedbyEntity.StartAnimation("throw");
                ConsumeManaForSpell(receivedbyEntity, Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Every cancel reason returns true and does nothing else.
        /// </summary>
        public override bool OnCastCancel(
            float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            return true;
        }
    }
}
