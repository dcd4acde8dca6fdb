/*
 * Conjures an unstable summoned food entity at the point the caster is looking at, within Range.
 * While the cast is held, OnCastStep shows a grey particle sphere at the ray-traced point. On
 * release, OnCastStop traces again and lets the server emit explosion smoke and fire trails there.
 * It then plays sounds, spawns the entity at that point facing the caster's yaw, plays the throw
 * animation and deducts mana. Stats come from the SUMMONOBJECTFOOD2 entries of the spell
 * configuration.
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
    /// Light-essence conjuration spell using the light casting-buff particles. Only EntityPlayer
    /// casters trigger any effect.
    /// </summary>
    public class SummonObjectFood2 : SpellBase
    {
        public SummonObjectFood2() : base(ESpellNames.summonobjectfood2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.SUMMONOBJECTFOOD2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SUMMONOBJECTFOOD2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.SUMMONOBJECTFOOD2_BASE_DAMAGE;
            Range = DravoLor.configSpell.SUMMONOBJECTFOOD2_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            // The sound path is built from School lower-cased, giving the conjuration completion
            // asset.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
            return;
        }

        /// <summary>
        /// The start hook is empty; the preview and the result come from the step and stop hooks.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false) { return; }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer pectobyEntity = (EntityPlayer)byEntity;

                // The null test and the point use two separate trace calls; if the trace hits
                // nothing, no preview is drawn for that step.
                if (RayTraceDestination(pectobyEntity, Range) != null)
                {
                    Vec3d vec3dData = RayTraceDestination(pectobyEntity, Range);

                    // Grey preview particles: 150 on each colour channel, alpha 120.
                    int redData = 150; int greenData = 150; int blueData = 150; int alphaData = 120;

                    TrySpawnParticlesEntitySelectionSphere(
                        pectobyEntity, 2, true, 50, vec3dData,
                        redData, greenData, blueData, alphaData,
                        0, 0, 0, 135,
                        0.25f);
                }
            }

            // False is returned on every step, even when a preview was drawn.
            return false;
        }

        public override void OnCastStop(
            float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,
            bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer receivedbyEntity = (EntityPlayer)byEntity;

                // This point feeds the particle origins and the entity spawn position.
                Vec3d aoeprojectiletargetpos = RayTraceDestination(receivedbyEntity, Range);

                // Particle setup needs the server API, so it runs only where World.Side is the
                // server.
                if (receivedbyEntity.World.Side.IsServer())
                {
                    Vintagestory.API.Server.ICoreServerAPI serverapi = receivedbyEntity.Api as Vintagestory.API.Server.ICoreServerAPI;
                    var weatherSystemServer = serverapi.ModLoader.GetModSystem<WeatherSystemServer>(true);

                    float scaleIn = 15f;
                    // mul = 15 / 3 = 5 is the base factor for all quantities and sizes below.
                    float mul = scaleIn / 3f;

                    var smokeProps = ExplosionParticles.ExplosionFireParticles;

                    smokeProps.MinPos.Set(aoeprojectiletargetpos.X, aoeprojectiletargetpos.Y, aoeprojectiletargetpos.Z);
                    smokeProps.MinQuantity = 100 * mul;
                    // Smoke count is 500 minimum plus up to (int)(20 * 15^0.75) = 152 more.
                    smokeProps.AddQuantity = (int)(20 * Math.Pow(scaleIn, 0.75));

                    var fire = ExplosionParticles.ExplosionFireTrailCubicles;
                    // Each axis is an average and variance pair; here x and z are 0 ± 1.25 and y
                    // is 5.02 ± 0.45.
                    fire.Velocity = new NatFloat[] {
                        NatFloat.createUniform(0, 1 + mul * 0.05f),
                        NatFloat.createUniform(0.02f + mul, 0.2f + mul * 0.05f),
                        NatFloat.createUniform(0, 1 + mul * 0.05f),
                    };
                    fire.basePos.Set(aoeprojectiletargetpos.X, aoeprojectiletargetpos.Y, aoeprojectiletargetpos.Z);
                    fire.GravityEffect = NatFloat.createUniform(0.5f, 0);
                    // LifeLength is 7.5 ± 0.5 and Quantity is 25 ± 10 for mul 5.
                    fire.LifeLength = NatFloat.createUniform(1.5f * mul, 0.5f);
                    fire.Quantity = NatFloat.createUniform(5 * mul, 10);
                    // partsize ≈ 5^0.75 ≈ 3.34, which scales the cubicles to 1.17 ± 0.40.
                    float partsize = (float)Math.Pow(mul, 0.75f);
                    fire.Size = NatFloat.createUniform(0.35f * partsize, 0.12f * partsize);
                    // Only the first secondary emitter is resized, to roughly 0.19 ± 0.05.
                    fire.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow(mul, 0.15f), 0.015f * partsize);

                    receivedbyEntity.World.SpawnParticles(smokeProps);
                    receivedbyEntity.World.SpawnParticles(fire);
                }

                IPlayer byPlayer = receivedbyEntity.World.PlayerByUid(receivedbyEntity.PlayerUID);

                // Explosion at volume 0.1 and metal hit at volume 1.0, both at the caster with
                // range 16.
                receivedbyEntity.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), receivedbyEntity, byPlayer, false, 16, 0.1f);
                receivedbyEntity.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), receivedbyEntity, byPlayer, false, 16, 1f);

                if (receivedbyEntity.World.Side.IsServer())
                {
                    // Server-only completion sound at the caster's position, pitch 1.0, range 16,
                    // volume 0.5.
                    receivedbyEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, receivedbyEntity.Pos.X, receivedbyEntity.Pos.Y, receivedbyEntity.Pos.Z, null, 1.0f, 16F, 0.5f);
                }

                EntityProperties summonedprojectileproperty = receivedbyEntity.World.GetEntityType(new AssetLocation("dravolor:summonedobject-food2-unstable"));
                // The result of the cast with as is used right away, so the configured type must
                // create an EntitySpellSummonedObjectRM.
                EntitySpellSummonedObjectRM summonedprojectile = receivedbyEntity.World.ClassRegistry.CreateEntity(summonedprojectileproperty) as EntitySpellSummonedObjectRM;

                summonedprojectile.Pos.SetPos(aoeprojectiletargetpos);
                // Pos and ServerPos must agree before the spawn, so the server copy is taken from
                // Pos.
                summonedprojectile.ServerPos.SetFrom(summonedprojectile.Pos);
                summonedprojectile.World = receivedbyEntity.World;

                // Yaw is copied from the caster so the object faces the way the player faces.
                summonedprojectile.Pos.Yaw = receivedbyEntity.Pos.Yaw;

                receivedbyEntity.World.SpawnEntity(summonedprojectile);

                receivedbyEntity.StartAnimation("throw");
                // Mana is taken last, with isspellscrollIn passed on to ConsumeManaForSpell.
                ConsumeManaForSpell(receivedbyEntity, Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Always returns true for any cancel reason; there is no state to undo.
        /// </summary>
        public override bool OnCastCancel(
            float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            return true;
        }
    }
}
