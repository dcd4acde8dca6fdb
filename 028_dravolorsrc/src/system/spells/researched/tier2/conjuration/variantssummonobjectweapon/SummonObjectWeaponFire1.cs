/*
 * Defines a tier-2 conjuration spell that summons a fire weapon object at the end of the caster's
 * view ray within the spell's range. During the cast OnCastStep previews the spot with a red
 * particle sphere. When the cast completes, OnCastStop spawns two configured explosion particle
 * sets there on the server and plays sounds. It then spawns the summoned entity, starts the
 * caster's throw animation and charges mana last. Stats come from the config in the constructor,
 * and only EntityPlayer casters get any effect.
 */
using System;
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.Client.NoObf;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.conjuration.variantssummonobjectweapon
{
    /// <summary>
    /// Ray tracing, particle preview, mana consumption and the stat fields are inherited. This
    /// class sets stats and overrides the cast hooks.
    /// </summary>
    public class SummonObjectWeaponFire1 : SpellBase
    {
        /// <summary>
        /// Registers under the enum value's string form and reads cost, cast time, damage and range
        /// from the config at construction.
        /// </summary>
        public SummonObjectWeaponFire1() : base(ESpellNames.summonobjectweaponfire1.ToString())
        {
            this.Tier = 2;
            // Light essence matches the light casting particle effect assigned below.
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.conjuration.ToString();
            this.ManaCost = DravoLor.configSpell.SUMMONOBJECTFIREWEAPON1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.SUMMONOBJECTFIREWEAPON1_BASE_CASTTIME;
            this.Damage = DravoLor.configSpell.SUMMONOBJECTFIREWEAPON1_BASE_DAMAGE;
            this.Range = DravoLor.configSpell.SUMMONOBJECTFIREWEAPON1_BASE_RANGE;
            this.ResearchableBySpellforge = false;
            this.RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            // Depends on School being set first. "conjuration" yields
            // "dravolor:sounds/effects/castcomplete-conjuration.ogg".
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// No work at cast start; the preview begins in OnCastStep.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        /// <summary>
        /// Redraws the preview on each step and returns false in every case.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                var playerOriginEntity = (EntityPlayer)byEntity;

                // Traced twice, once for the check and once for the value. When the trace is null,
                // no preview is drawn that step.
                if (this.RayTraceDestination(playerOriginEntity, this.Range) != null)
                {
                    var destinationDecimalVector = this.RayTraceDestination(playerOriginEntity, this.Range);

                    // Red preview colour: red 150, green 0, blue 0.
                    var particleColorR = 150;
                    var particleColorG = 0;
                    var particleColorB = 0;

                    // Alpha 120/155 and scale 105/15 go to the helper as min/max pairs as written.
                    var particleMinParticleColorAlpha = 120;
                    var particleMaxParticleColorAlpha = 155;

                    var particleMinParticleScale = 105;
                    var particleMaxParticleScale = 15;


                    var particleMinAmount = 135;

                    // At least 135 particles are drawn around the traced point. The other literals
                    // are passed through unchanged.
                    this.TrySpawnParticlesEntitySelectionSphere(
                        playerOriginEntity,
                        2,
                        true,
                        100f,
                        destinationDecimalVector,
                        particleColorR,
                        particleColorG,
                        particleColorB,
                        particleMinParticleColorAlpha,
                        particleMaxParticleColorAlpha,
                        particleMinParticleScale,
                        particleMaxParticleScale,
                        particleMinAmount,
                        0.15f
                    );

                }
            }

            return false;
        }

        /// <summary>
        /// Completion handler ordered as particles, sounds, entity, animation, then mana. A failure
        /// before the last call leaves mana unspent.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                var playerOriginEntity = (EntityPlayer)byEntity;

                // The single trace result is shared by the particles and the entity position.
                var destinationDecimalVector = this.RayTraceDestination(playerOriginEntity, this.Range);

                // Explosion particles are requested only on the server.
                if (playerOriginEntity.World.Side.IsServer())
                {
                    var weatherSystemServer = playerOriginEntity.Api as ICoreServerAPI == null ? null : (playerOriginEntity.Api as ICoreServerAPI).ModLoader.GetModSystem<WeatherSystemServer>(true);
                    var smokeSpawnPos = destinationDecimalVector;
                    var particleIntensity = 15;

                    // Intensity 15 gives blast scale 5, the base for all values below.
                    var particleBlastScale = particleIntensity / 3f;
                    SimpleParticleProperties fireSpreadParticles = ExplosionParticles.ExplosionFireParticles;
                    fireSpreadParticles.MinPos.Set(smokeSpawnPos.X, smokeSpawnPos.Y, smokeSpawnPos.Z);
                    // 100 * 5 = 500 minimum particles, plus AddQuantity (int)(20 * 7.62) = 152,
                    // since 15^0.75 ≈ 7.62.
                    fireSpreadParticles.MinQuantity = 100 * particleBlastScale;
                    fireSpreadParticles.AddQuantity = (int)(20 * Math.Pow(particleIntensity, 0.75));

                    AdvancedParticleProperties fireSpreadParticles2 = ExplosionParticles.ExplosionFireTrailCubicles;
                    // Values are (average, variance): X and Z get 0 ± 1.25 and Y gets 5.02 ± 0.45.
                    fireSpreadParticles2.Velocity = new NatFloat[]
                    {
                        NatFloat.createUniform(0, 1f + particleBlastScale * 0.05f),
                        NatFloat.createUniform((float)(0.02f + particleBlastScale), (float)(0.2f + particleBlastScale * 0.05f)),
                        NatFloat.createUniform(0, 1f + particleBlastScale * 0.05f)
                    };
                    fireSpreadParticles2.basePos.Set(smokeSpawnPos.X, smokeSpawnPos.Y, smokeSpawnPos.Z);
                    fireSpreadParticles2.GravityEffect = NatFloat.createUniform(0.5f, 0f);
                    // Life is 7.5 ± 0.5 and quantity 25 ± 10. Gravity above is a constant 0.5.
                    fireSpreadParticles2.LifeLength = NatFloat.createUniform(1.5f * particleBlastScale, 0.5f);
                    fireSpreadParticles2.Quantity = NatFloat.createUniform(5 * particleBlastScale, 10);
                    // 5^0.75 ≈ 3.34, so size is 1.17 ± 0.40.
                    float scale = (float)Math.Pow(particleBlastScale, 0.75);
                    fireSpreadParticles2.Size = NatFloat.createUniform(0.35f * scale, 0.12f * scale);
                    // Secondary size is about 0.19 ± 0.05. This requires at least one secondary
                    // particle entry in the template.
                    fireSpreadParticles2.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow(particleBlastScale, 0.15), 0.015f * scale);


                    // Both sets are spawned only after both are configured.
                    playerOriginEntity.World.SpawnParticles(fireSpreadParticles);
                    playerOriginEntity.World.SpawnParticles(fireSpreadParticles2);
                }

                float yaw = 0;
                // The caster's player is passed along. Both sounds play on either side with range
                // 16: the explosion at volume 0.1 and the metal hit at 1.
                var eplr = playerOriginEntity.World.PlayerByUid(playerOriginEntity.PlayerUID);
                playerOriginEntity.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), playerOriginEntity, eplr, false, 16, .1f);
                playerOriginEntity.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), playerOriginEntity, eplr, false, 16, 1f);

                if (playerOriginEntity.World.Side.IsServer())
                {
                    // The cast-complete sound is server-only, at the caster's coordinates, with
                    // pitch 1, range 16 and volume 0.5.
                    playerOriginEntity.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, playerOriginEntity.Pos.X, playerOriginEntity.Pos.Y, playerOriginEntity.Pos.Z, null, 1f, 16f, .5f);
                }

                // Looks up an entity type by asset code. The class built for it must be
                // EntitySpellSummonedObjectRM or derive from it, because the as-cast result is
                // used unchecked.
                var itemStack = playerOriginEntity.World.GetEntityType(new AssetLocation("dravolor:summonedobject-elementalweaponfire-unstable"));
                var entity = playerOriginEntity.World.ClassRegistry.CreateEntity(itemStack) as EntitySpellSummonedObjectRM;
                var vel = 0;

                // ServerPos mirrors Pos at the traced point. The world and the caster's yaw
                // follow.
                entity.Pos.SetPos(destinationDecimalVector);
                entity.ServerPos.SetFrom(entity.Pos);
                entity.World = playerOriginEntity.World;
                entity.Pos.Yaw = playerOriginEntity.Pos.Yaw;

                // The entity is spawned first; the animation and mana charge follow.
                playerOriginEntity.World.SpawnEntity(entity);
                playerOriginEntity.StartAnimation("throw");

                // Mana is charged against this spell's Id, with the scroll flag passed through.
                this.ConsumeManaForSpell(playerOriginEntity, this.Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Always returns true, so cancelling is never blocked. The earlier hooks leave no state
        /// behind.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
