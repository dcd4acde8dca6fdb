/*
 * Defines a tier-2 conjuration spell that summons an arcane weapon object at the point the
 * caster's view ray reaches within the spell's range. While the cast is held, OnCastStep draws a
 * purple particle sphere at that point as a preview. OnCastStop then requests explosion particles
 * there on the server, plays impact sounds, spawns the summoned entity, starts the caster's throw
 * animation and charges mana last. Stats are read from the spell config in the constructor, and
 * only EntityPlayer casters reach any effect code.
 */
using System;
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
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;

namespace dravolor.src.system.spells.researched.tier2.conjuration.variantssummonobjectweapon
{
    /// <summary>
    /// Ray tracing, the particle preview helper, mana consumption and the stat fields are all
    /// inherited. This class only fills in stats and overrides the four cast lifecycle hooks.
    /// </summary>
    public class SummonObjectWeaponArcane1 : SpellBase
    {
        /// <summary>
        /// Registers the spell under the enum value's string form and reads mana cost, cast time,
        /// damage and range from the config at construction.
        /// </summary>
        public SummonObjectWeaponArcane1() : base(ESpellNames.summonobjectweaponarcane1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.conjuration.ToString();
            this.ManaCost = DravoLor.configSpell.SUMMONOBJECTARCANEWEAPON1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.SUMMONOBJECTARCANEWEAPON1_BASE_CASTTIME;
            this.Damage = DravoLor.configSpell.SUMMONOBJECTARCANEWEAPON1_BASE_DAMAGE;
            this.Range = DravoLor.configSpell.SUMMONOBJECTARCANEWEAPON1_BASE_RANGE;
            this.ResearchableBySpellforge = false;
            this.RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            // School is assigned above, so this resolves to
            // "dravolor:sounds/effects/castcomplete-conjuration.ogg"; moving this line before that
            // assignment would build the path from whatever value School held then.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Nothing happens when the cast begins; all visible work is in the step and stop hooks.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        /// <summary>
        /// Runs repeatedly while the cast is held and only draws the preview; it returns false in
        /// every case, whether or not a target point was found.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                var playerOriginEntity = (EntityPlayer)byEntity;

                // The ray is traced once for the null check and again for the value. A null result
                // skips the preview for this step.
                if (this.RayTraceDestination(playerOriginEntity, this.Range) != null)
                {
                    var destinationDecimalVector = this.RayTraceDestination(playerOriginEntity, this.Range);

                    // Purple preview colour: red 100, green 0, blue 100.
                    var particleColorR = 100;
                    var particleColorG = 0;
                    var particleColorB = 100;

                    // Alpha and scale values are handed to the inherited helper as min/max pairs
                    // exactly as written.
                    var particleMinParticleColorAlpha = 120;
                    var particleMaxParticleColorAlpha = 50;

                    var particleMinParticleScale = 20;
                    var particleMaxParticleScale = 50;


                    var particleMinAmount = 135;

                    // Draws the sphere around the traced point with a minimum of 135 particles;
                    // the other literal arguments are passed through unchanged.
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
        /// Fires once when the cast completes. Effects come first, then the entity, then mana.
        /// Because mana is charged only after SpawnEntity returns, an exception before that point
        /// leaves mana untouched.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                var playerOriginEntity = (EntityPlayer)byEntity;

                // Traced once and reused as both the particle origin and the entity position.
                var destinationDecimalVector = this.RayTraceDestination(playerOriginEntity, this.Range);

                // Particles are only requested on the server; a client run goes straight to the
                // sounds.
                if (playerOriginEntity.World.Side.IsServer())
                {
                    var weatherSystemServer = playerOriginEntity.Api as ICoreServerAPI == null ? null : (playerOriginEntity.Api as ICoreServerAPI).ModLoader.GetModSystem<WeatherSystemServer>(true);
                    var smokeSpawnPos = destinationDecimalVector;
                    var particleIntensity = 15;

                    // With intensity 15 the blast scale is 15 / 3 = 5, and every size, speed and
                    // count below derives from it.
                    var particleBlastScale = particleIntensity / 3f;
                    SimpleParticleProperties fireSpreadParticles = ExplosionParticles.ExplosionFireParticles;
                    fireSpreadParticles.MinPos.Set(smokeSpawnPos.X, smokeSpawnPos.Y, smokeSpawnPos.Z);
                    // Fire burst count: MinQuantity is 100 * 5 = 500, and AddQuantity is (int)(20
                    // * 15^0.75) = (int)(20 * 7.62) = 152.
                    fireSpreadParticles.MinQuantity = 100 * particleBlastScale;
                    fireSpreadParticles.AddQuantity = (int)(20 * Math.Pow(particleIntensity, 0.75));
                    // In this class the fire burst is spawned before the trail cubicles are
                    // configured.
                    playerOriginEntity.World.SpawnParticles(fireSpreadParticles);

                    AdvancedParticleProperties fireSpreadParticles2 = ExplosionParticles.ExplosionFireTrailCubicles;
                    // Each NatFloat is (average, variance). X and Z get 0 ± 1.25 and Y gets 5.02 ±
                    // 0.45, so the cubicles rise far faster than they spread sideways.
                    fireSpreadParticles2.Velocity = new NatFloat[]
                    {
                        NatFloat.createUniform(0, 1f + particleBlastScale * 0.05f),
                        NatFloat.createUniform((float)(0.02f + particleBlastScale), (float)(0.2f + particleBlastScale * 0.05f)),
                        NatFloat.createUniform(0, 1f + particleBlastScale * 0.05f)
                    };
                    fireSpreadParticles2.basePos.Set(smokeSpawnPos.X, smokeSpawnPos.Y, smokeSpawnPos.Z);
                    fireSpreadParticles2.GravityEffect = NatFloat.createUniform(0.5f, 0f);
                    // At blast scale 5, life is 7.5 ± 0.5 and quantity is 25 ± 10. Gravity above
                    // is a fixed 0.5 because its variance is 0.
                    fireSpreadParticles2.LifeLength = NatFloat.createUniform(1.5f * particleBlastScale, 0.5f);
                    fireSpreadParticles2.Quantity = NatFloat.createUniform(5 * particleBlastScale, 10);
                    // scale = 5^0.75 ≈ 3.34, which gives a cubicle size of 1.17 ± 0.40.
                    float scale = (float)Math.Pow(particleBlastScale, 0.75);
                    fireSpreadParticles2.Size = NatFloat.createUniform(0.35f * scale, 0.12f * scale);
                    // Secondary size uses 5^0.15 ≈ 1.27, giving 0.19 ± 0.05. Index 0 requires the
                    // trail template to carry at least one secondary particle entry.
                    fireSpreadParticles2.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow(particleBlastScale, 0.15), 0.015f * scale);


                    playerOriginEntity.World.SpawnParticles(fireSpreadParticles2);
                }

                float yaw = 0;
                // The caster's player object is looked up by UID and passed to both sounds. Both
                // sounds play on whichever side runs this, with range 16: the explosion at volume
                // 0.1 and the metal hit at 1.
                var eplr = playerOriginEntity.World.PlayerByUid(playerOriginEntity.PlayerUID);
                playerOriginEntity.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), playerOriginEntity, eplr, false, 16, .1f);
                playerOriginEntity.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), playerOriginEntity, eplr, false, 16, 1f);

                if (playerOriginEntity.World.Side.IsServer())
                {
                    // The cast-complete sound plays only on the server, at the caster's
                    // coordinates with pitch 1, range 16 and volume 0.5.
                    playerOriginEntity.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, playerOriginEntity.Pos.X, playerOriginEntity.Pos.Y, playerOriginEntity.Pos.Z, null, 1f, 16f, .5f);
                }

                // Despite its name this holds an entity type looked up by asset code. The class
                // registered for that code must be EntitySpellSummonedObjectRM or derive from it,
                // because the result is used below without a null check.
                var itemStack = playerOriginEntity.World.GetEntityType(new AssetLocation("dravolor:summonedobject-elementalweaponarcane-unstable"));
                var entity = playerOriginEntity.World.ClassRegistry.CreateEntity(itemStack) as EntitySpellSummonedObjectRM;
                var vel = 0;

                // Pos is set first and ServerPos is copied from it, so both start at the traced
                // point. The world reference and the caster's yaw are then applied to the new
                // entity.
                entity.Pos.SetPos(destinationDecimalVector);
                entity.ServerPos.SetFrom(entity.Pos);
                entity.World = playerOriginEntity.World;
                entity.Pos.Yaw = playerOriginEntity.Pos.Yaw;

                // Spawned before the throw animation and the mana charge.
                playerOriginEntity.World.SpawnEntity(entity);
                playerOriginEntity.StartAnimation("throw");

                // Charges mana for this spell's Id and forwards the scroll flag unchanged.
                this.ConsumeManaForSpell(playerOriginEntity, this.Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Always allows cancelling whatever the reason. The earlier hooks keep no state, so there
        /// is nothing to undo.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
