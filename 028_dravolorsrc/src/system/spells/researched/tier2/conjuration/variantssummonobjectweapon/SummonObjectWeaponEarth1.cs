/*
 * Defines a tier-2 conjuration spell that summons an earth weapon object where the caster's view
 * ray ends within the spell's range. OnCastStep keeps drawing a brown particle sphere at that
 * point while the cast is held. OnCastStop configures two explosion particle sets, spawns them on
 * the server, plays sounds, creates and spawns the summoned entity, starts the throw animation and
 * finally charges mana. Stats are read from the config in the constructor, and only EntityPlayer
 * casters trigger any effect.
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
    /// Inherits ray tracing, the particle preview, mana consumption and the stat fields; this class
    /// supplies only stats and the four cast hooks.
    /// </summary>
    public class SummonObjectWeaponEarth1 : SpellBase
    {
        /// <summary>
        /// Registers under the enum value's string form and reads mana cost, cast time, damage and
        /// range from the config at construction.
        /// </summary>
        public SummonObjectWeaponEarth1() : base(ESpellNames.summonobjectweaponearth1.ToString())
        {
            this.Tier = 2;
            // Neutral essence pairs with the neutral casting particle effect set a few lines
            // below.
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.conjuration.ToString();
            this.ManaCost = DravoLor.configSpell.SUMMONOBJECTEARTHWEAPON1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.SUMMONOBJECTEARTHWEAPON1_BASE_CASTTIME;
            this.Damage = DravoLor.configSpell.SUMMONOBJECTEARTHWEAPON1_BASE_DAMAGE;
            this.Range = DravoLor.configSpell.SUMMONOBJECTEARTHWEAPON1_BASE_RANGE;
            this.ResearchableBySpellforge = false;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            // Built from School, which must already be set: "conjuration" lowercases to itself,
            // giving "dravolor:sounds/effects/castcomplete-conjuration.ogg".
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Empty by design of this spell; casting start triggers no effect.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        /// <summary>
        /// Called repeatedly during the cast to redraw the preview. It returns false in every case.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                var playerOriginEntity = (EntityPlayer)byEntity;

                // The trace runs twice, once for this null check and once for the value; a null
                // result skips drawing for this step.
                if (this.RayTraceDestination(playerOriginEntity, this.Range) != null)
                {
                    var destinationDecimalVector = this.RayTraceDestination(playerOriginEntity, this.Range);

                    // Earth-brown preview colour: red 110, green 70, blue 40.
                    var particleColorR = 110;
                    var particleColorG = 70;
                    var particleColorB = 40;

                    // Alpha 120/15 and scale 15/0 are passed to the helper as min/max pairs
                    // exactly as written.
                    var particleMinParticleColorAlpha = 120;
                    var particleMaxParticleColorAlpha = 15;

                    var particleMinParticleScale = 15;
                    var particleMaxParticleScale = 0;


                    var particleMinAmount = 135;

                    // Sphere of at least 135 particles around the traced point. The remaining
                    // literals go to the inherited helper unchanged.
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
        /// Runs once on completion in this order: particles, sounds, entity spawn, animation, mana.
        /// Mana is charged last, so an exception earlier leaves it untouched.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                var playerOriginEntity = (EntityPlayer)byEntity;

                // One trace serves as both the particle origin and the spawn position.
                var destinationDecimalVector = this.RayTraceDestination(playerOriginEntity, this.Range);

                // Only the server requests explosion particles.
                if (playerOriginEntity.World.Side.IsServer())
                {
                    var weatherSystemServer = playerOriginEntity.Api as ICoreServerAPI == null ? null : (playerOriginEntity.Api as ICoreServerAPI).ModLoader.GetModSystem<WeatherSystemServer>(true);
                    var smokeSpawnPos = destinationDecimalVector;
                    var particleIntensity = 15;

                    // particleIntensity 15 gives blast scale 15 / 3 = 5.
                    var particleBlastScale = particleIntensity / 3f;
                    SimpleParticleProperties fireSpreadParticles = ExplosionParticles.ExplosionFireParticles;
                    fireSpreadParticles.MinPos.Set(smokeSpawnPos.X, smokeSpawnPos.Y, smokeSpawnPos.Z);
                    // MinQuantity is 100 * 5 = 500, and AddQuantity is (int)(20 * 15^0.75) =
                    // (int)(20 * 7.62) = 152.
                    fireSpreadParticles.MinQuantity = 100 * particleBlastScale;
                    fireSpreadParticles.AddQuantity = (int)(20 * Math.Pow(particleIntensity, 0.75));

                    AdvancedParticleProperties fireSpreadParticles2 = ExplosionParticles.ExplosionFireTrailCubicles;
                    // Values are (average, variance): X and Z get 0 ± 1.25 and Y gets 5.02 ± 0.45,
                    // so the motion is mostly upward.
                    fireSpreadParticles2.Velocity = new NatFloat[]
                    {
                        NatFloat.createUniform(0, 1f + particleBlastScale * 0.05f),
                        NatFloat.createUniform((float)(0.02f + particleBlastScale), (float)(0.2f + particleBlastScale * 0.05f)),
                        NatFloat.createUniform(0, 1f + particleBlastScale * 0.05f)
                    };
                    fireSpreadParticles2.basePos.Set(smokeSpawnPos.X, smokeSpawnPos.Y, smokeSpawnPos.Z);
                    fireSpreadParticles2.GravityEffect = NatFloat.createUniform(0.5f, 0f);
                    // At scale 5, life is 7.5 ± 0.5 and quantity 25 ± 10. Gravity above is fixed
                    // at 0.5 because its variance is 0.
                    fireSpreadParticles2.LifeLength = NatFloat.createUniform(1.5f * particleBlastScale, 0.5f);
                    fireSpreadParticles2.Quantity = NatFloat.createUniform(5 * particleBlastScale, 10);
                    // 5^0.75 ≈ 3.34 gives a size of 1.17 ± 0.40.
                    float scale = (float)Math.Pow(particleBlastScale, 0.75);
                    fireSpreadParticles2.Size = NatFloat.createUniform(0.35f * scale, 0.12f * scale);
                    // Secondary size is 0.15 * 5^0.15 ≈ 0.19 with variance ≈ 0.05; the template
                    // must hold at least one secondary entry.
                    fireSpreadParticles2.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow(particleBlastScale, 0.15), 0.015f * scale);


                    // Both sets are fully configured before either is spawned.
                    playerOriginEntity.World.SpawnParticles(fireSpreadParticles);
                    playerOriginEntity.World.SpawnParticles(fireSpreadParticles2);
                }

                float yaw = 0;
                // The caster's player is passed to both sounds, which run on either side at range
                // 16: the explosion at volume 0.1 and the metal hit at 1.
                var eplr = playerOriginEntity.World.PlayerByUid(playerOriginEntity.PlayerUID);
                playerOriginEntity.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), playerOriginEntity, eplr, false, 16, .1f);
                playerOriginEntity.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), playerOriginEntity, eplr, false, 16, 1f);

                if (playerOriginEntity.World.Side.IsServer())
                {
                    // Server-only cast-complete sound at the caster's coordinates, with pitch 1,
                    // range 16 and volume 0.5.
                    playerOriginEntity.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, playerOriginEntity.Pos.X, playerOriginEntity.Pos.Y, playerOriginEntity.Pos.Z, null, 1f, 16f, .5f);
                }

                // An entity type, not an item stack, is looked up by asset code. Its registered
                // class must be EntitySpellSummonedObjectRM or derive from it, since the cast
                // result is dereferenced directly.
                var itemStack = playerOriginEntity.World.GetEntityType(new AssetLocation("dravolor:summonedobject-elementalweaponearth-unstable"));
                var entity = playerOriginEntity.World.ClassRegistry.CreateEntity(itemStack) as EntitySpellSummonedObjectRM;
                var vel = 0;

                // ServerPos is copied from Pos so both begin at the traced point. The world and
                // the caster's yaw are then assigned.
                entity.Pos.SetPos(destinationDecimalVector);
                entity.ServerPos.SetFrom(entity.Pos);
                entity.World = playerOriginEntity.World;
                entity.Pos.Yaw = playerOriginEntity.Pos.Yaw;

                // Spawning precedes the throw animation and the mana charge.
                playerOriginEntity.World.SpawnEntity(entity);
                playerOriginEntity.StartAnimation("throw");

                // Mana is charged under this spell's Id, with the scroll flag forwarded unchanged.
                this.ConsumeManaForSpell(playerOriginEntity, this.Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Cancel is always permitted. No state from the earlier hooks needs reverting.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
