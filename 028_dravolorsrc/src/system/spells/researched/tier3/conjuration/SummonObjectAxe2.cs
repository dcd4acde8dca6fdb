/*
 * Conjures an unstable summoned axe entity where the caster's line of sight ends. OnCastStep keeps
 * drawing a grey particle sphere at the ray-traced point while the cast is held. OnCastStop traces
 * the point again and plays explosion fire and smoke there, server side only. It then plays impact
 * sounds, spawns the entity at that point, starts the caster's throw animation and charges mana.
 * Tier, school, essence and the numeric stats are set once in the constructor from the shared
 * spell configuration.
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
    /// Neutral-essence conjuration spell. Every cast hook accepts any EntityAgent but acts only
    /// when it is an EntityPlayer.
    /// </summary>
    public class SummonObjectAxe2 : SpellBase
    {
        public SummonObjectAxe2() : base(ESpellNames.summonobjectaxe2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.SUMMONOBJECTAXE2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SUMMONOBJECTAXE2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.SUMMONOBJECTAXE2_BASE_DAMAGE;
            Range = DravoLor.configSpell.SUMMONOBJECTAXE2_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            // The success sound is looked up by the lower-cased school name, so every conjuration
            // spell shares the same castcomplete asset.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
            return;
        }

        /// <summary>
        /// Nothing happens when the cast starts; all visible work is done in OnCastStep and
        /// OnCastStop.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false) { return; }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer pectobyEntity = (EntityPlayer)byEntity;

                // The destination is traced once to test it for null and again to get the point,
                // so a miss draws no preview.
                if (RayTraceDestination(pectobyEntity, Range) != null)
                {
                    Vec3d vec3dData = RayTraceDestination(pectobyEntity, Range);

                    // Uniform 150 components give a neutral grey at alpha 120.
                    int redData = 150; int greenData = 150; int blueData = 150; int alphaData = 120;

                    TrySpawnParticlesEntitySelectionSphere(
                        pectobyEntity, 2, true, 50, vec3dData,
                        redData, greenData, blueData, alphaData,
                        0, 0, 0, 135,
                        0.25f);
                }
            }

            // Returns false after every step, whether or not a preview was drawn.
            return false;
        }

        /// <summary>
        /// Unlike the preview, this path does not check the traced point for null before using it
        /// for particles and the spawn position.
        /// </summary>
        public override void OnCastStop(
            float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,
            bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer receivedbyEntity = (EntityPlayer)byEntity;

                Vec3d aoeprojectiletargetpos = RayTraceDestination(receivedbyEntity, Range);

                if (receivedbyEntity.World.Side.IsServer())
                {
                    Vintagestory.API.Server.ICoreServerAPI serverapi = receivedbyEntity.Api as Vintagestory.API.Server.ICoreServerAPI;
                    var weatherSystemServer = serverapi.ModLoader.GetModSystem<WeatherSystemServer>(true);

                    // With scaleIn 15, mul is 15 / 3 = 5, and every particle setting below scales
                    // from these two values.
                    float scaleIn = 15f;
                    float mul = scaleIn / 3f;

                    var smokeProps = ExplosionParticles.ExplosionFireParticles;

                    smokeProps.MinPos.Set(aoeprojectiletargetpos.X, aoeprojectiletargetpos.Y, aoeprojectiletargetpos.Z);
                    smokeProps.MinQuantity = 100 * mul;
                    // MinQuantity is 100 * 5 = 500; AddQuantity is (int)(20 * 15^0.75) ≈
                    // (int)152.4 = 152.
                    smokeProps.AddQuantity = (int)(20 * Math.Pow(scaleIn, 0.75));

                    var fire = ExplosionParticles.ExplosionFireTrailCubicles;
                    // NatFloat.createUniform takes an average and a variance. With mul 5 this
                    // gives x and z 0 ± 1.25 and an upward y of 5.02 ± 0.45.
                    fire.Velocity = new NatFloat[] {
                        NatFloat.createUniform(0, 1 + mul * 0.05f),
                        NatFloat.createUniform(0.02f + mul, 0.2f + mul * 0.05f),
                        NatFloat.createUniform(0, 1 + mul * 0.05f),
                    };
                    fire.basePos.Set(aoeprojectiletargetpos.X, aoeprojectiletargetpos.Y, aoeprojectiletargetpos.Z);
                    fire.GravityEffect = NatFloat.createUniform(0.5f, 0);
                    // Lifetime is 7.5 ± 0.5 and quantity is 25 ± 10 when mul is 5.
                    fire.LifeLength = NatFloat.createUniform(1.5f * mul, 0.5f);
                    fire.Quantity = NatFloat.createUniform(5 * mul, 10);
                    // partsize = 5^0.75 ≈ 3.34, so main cubicles are about 1.17 ± 0.40 in size.
                    float partsize = (float)Math.Pow(mul, 0.75f);
                    fire.Size = NatFloat.createUniform(0.35f * partsize, 0.12f * partsize);
                    // The first secondary emitter shrinks to about 0.19 ± 0.05 (0.15 * 5^0.15 and
                    // 0.015 * partsize).
                    fire.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow(mul, 0.15f), 0.015f * partsize);

                    receivedbyEntity.World.SpawnParticles(smokeProps);
                    receivedbyEntity.World.SpawnParticles(fire);
                }

                IPlayer byPlayer = receivedbyEntity.World.PlayerByUid(receivedbyEntity.PlayerUID);

                // Both impact sounds play at the caster, not at the target, within a range of 16.
                // The explosion is at volume 0.1 and the metal hit at full volume.
                receivedbyEntity.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), receivedbyEntity, byPlayer, false, 16,
                    0.1f);
                receivedbyEntity.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), receivedbyEntity, byPlayer, false, 16, 1f);

                if (receivedbyEntity.World.Side.IsServer())
                {
                    // The school completion sound is played only by the server, at the caster's
                    // coordinates, with pitch 1, range 16 and volume 0.5.
                    receivedbyEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, receivedbyEntity.Pos.X, receivedbyEntity.Pos.Y, receivedbyEntity.Pos.Z, null, 1.0f, 16F, 0.5f);
                }

                // The entity type is looked up by its asset code, and the created entity is cast
                // with as, so it must be an EntitySpellSummonedObjectRM.
                EntityProperties summonedprojectileproperty = receivedbyEntity.World.GetEntityType(new AssetLocation("dravolor:summonedobject-axe2-unstable"));
                EntitySpellSummonedObjectRM summonedprojectile = receivedbyEntity.World.ClassRegistry.CreateEntity(summonedprojectileproperty) as EntitySpellSummonedObjectRM;

                summonedprojectile.Pos.SetPos(aoeprojectiletargetpos);
                // ServerPos is copied from Pos so both start at the traced point before the spawn.
                summonedprojectile.ServerPos.SetFrom(summonedprojectile.Pos);
                summonedprojectile.World = receivedbyEntity.World;

                // The summoned object takes the caster's yaw, so it faces the same horizontal
                // direction.
                summonedprojectile.Pos.Yaw = receivedbyEntity.Pos.Yaw;

                receivedbyEntity.World.SpawnEntity(summonedprojectile);

                // The animation and the mana charge come only after the entity has been spawned.
                receivedbyEntity.StartAnimation("throw");
                ConsumeManaForSpell(receivedbyEntity, Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Accepts every cancel reason and returns true without any cleanup, since nothing is held
        /// between steps.
        /// </summary>
        public override bool OnCastCancel(
            float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            return true;
        }
    }
}
