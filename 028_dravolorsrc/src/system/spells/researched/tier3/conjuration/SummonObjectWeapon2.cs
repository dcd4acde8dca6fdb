/*
 * Defines a tier-3 conjuration spell that summons the entity type
 * dravolor:summonedobject-weapon2-unstable at the caster's aim point, and marks the spell as
 * having elemental variants. OnCastStep keeps a grey selection sphere on the ray-traced point
 * within Range while the cast is held; OnCastStop traces again, spawns server-side explosion
 * particles at that point, plays sounds, creates the entity there facing the caster's yaw, plays a
 * throw animation and takes the mana. Casts by anything other than an EntityPlayer have no effect,
 * and cancelling is always allowed.
 */
using Cairo;
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.conjuration
{
    public class SummonObjectWeapon2 : SpellBase
    {
        /// <summary>
        /// Takes its id from the enum name and its cost, cast time, damage and range from the spell
        /// config; HasElementalVariants is set true and the casting particles are the neutral buff
        /// set.
        /// </summary>
        public SummonObjectWeapon2() : base(ESpellNames.summonobjectweapon2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.SUMMONOBJECTWEAPON2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SUMMONOBJECTWEAPON2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.SUMMONOBJECTWEAPON2_BASE_DAMAGE;
            Range = DravoLor.configSpell.SUMMONOBJECTWEAPON2_BASE_RANGE;
            HasElementalVariants = true;
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"dravolor:sounds/effects/castcomplete-{School.ToLower()}.ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling,
            bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Called repeatedly while the cast is held; it only redraws the preview and, returning
        /// false in every case, never finishes the cast on its own.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn,
            bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Custom casting logic.
            if (byEntity is EntityPlayer)
            {
                var player = byEntity as EntityPlayer;
                if (RayTraceDestination(player, Range) != null)
                {
                    // 2nd selection overlay equation.
                    var destination = RayTraceDestination(player, Range);

                    // 2nd cast selection particle color.
                    var colorR = 150;
                    var colorG = 150;
                    var colorB = 150;
                    var colorA = 120;
                    // Trail colour is black with alpha 135, set apart from the grey sphere.
                    var trailColorR = 0;
                    var trailColorG = 0;
                    var trailColorB = 0;
                    var trailColorA = 135;
                    var overlayAlpha = 0.25f; // From 0.0f to 1.0f

                    // 2nd particles to show where the spell will hit.
                    TrySpawnParticlesEntitySelectionSphere(player, 2, true, 50, destination, colorR, colorG, colorB,
                        colorA, trailColorR, trailColorG, trailColorB, trailColorA, overlayAlpha);
                }
            }

            return false; // True if the spell has completed casting
        }

        /// <summary>
        /// Fires once on release: the destination traced here feeds the particles, the entity
        /// position and nothing else.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn,
            bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Custom casting logic.
            if (byEntity is EntityPlayer)
            {
                var player = (EntityPlayer)byEntity;
                // This result is never null: aiming at nothing gives the point Range ahead.
                var destination = RayTraceDestination(player, Range);

                // SERVER: World // Explosions & projectile effects.
                if (byEntity.World.Side.IsServer())
                {
                    var weatherSystem = (byEntity.Api as ICoreServerAPI).ModLoader.GetModSystem<WeatherSystemServer>();

                    // Add cubicles explosion particles.
                    var minParticles = ExplosionParticles.ExplosionFireParticles;
                    var min = destination;
                    var strength = 15;
                    // With strength 15, str = 15 / 3.0 = 5.0, the factor every particle value
                    // below depends on.
                    var str = strength / 3.0f;
                    minParticles.MinPos.Set(min.X, min.Y, min.Z);
                    // That is 100 * 5 = 500 particles at minimum plus up to (int)(20 * 15^0.75) =
                    // (int)(20 * 7.62) = 152 extra.
                    minParticles.MinQuantity = 100 * str;
                    minParticles.AddQuantity = (int)(20 * Math.Pow(strength, 0.75));
                    byEntity.World.SpawnParticles(minParticles);

                    var cubs = ExplosionParticles.ExplosionFireTrailCubicles;
                    // createUniform(average, variance) per axis: horizontal speed 0 ± 1.25 and
                    // vertical 5.02 ± 0.45 with str = 5, giving an upward burst.
                    cubs.Velocity = new NatFloat[]
                    {
                      NatFloat.createUniform(0f, 1f + (str * .05f)),
                      NatFloat.createUniform(.02f + str, 0.2f + (str * .05f)),
                      NatFloat.createUniform(0, 1f + (str * .05f))
                    };

                    cubs.basePos.Set(destination.X, destination.Y, destination.Z);
                    cubs.GravityEffect = NatFloat.createUniform(.5f, 0);
                    // Lifetime works out to 7.5 ± 0.5 and quantity to 25 ± 10 for str = 5.
                    cubs.LifeLength = NatFloat.createUniform(1.5f * str, 0.5f);
                    cubs.Quantity = NatFloat.createUniform(5 * str, 10);
                    // 5^0.75 ≈ 3.34 makes the main cubes about 1.17 ± 0.40 in size; secondary
                    // particles use 5^0.15 ≈ 1.27, giving about 0.19 ± 0.05.
                    var sizePow = (float)Math.Pow(str, 0.75);
                    cubs.Size = NatFloat.createUniform(0.35f * sizePow, 0.12f * sizePow);
                    cubs.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow(str, 0.15), 0.015f * sizePow);
                    byEntity.World.SpawnParticles(cubs);
                }

                var pitch = 0f;
                var playerSelf = byEntity.World.PlayerByUid(player.PlayerUID);
                // Played on whichever side runs this method, with the caster named so the sound is
                // not doubled for them.
                byEntity.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), byEntity, playerSelf, false, 16, 0.1f);
                byEntity.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), byEntity, playerSelf, false, 16, 1f);

                // Only the server plays the success sound, at the caster's feet, range 16, volume
                // 0.5.
                if (byEntity.World.Side.IsServer())
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1, 16, 0.5f);

                // The summoned entity's type comes from its asset code; CreateEntity builds it and
                // the as cast narrows it to the summoned-object class.
                var summonableObject = byEntity.World.GetEntityType(new AssetLocation("dravolor:summonedobject-weapon2-unstable"));
                var entity = byEntity.World.ClassRegistry.CreateEntity(summonableObject) as EntitySpellSummonedObjectRM;

                var summonYaw = 0f;
                // The entity takes the traced destination as its position, and its server position
                // is copied from that before the caster's yaw is applied.
                entity.Pos.SetPos(destination);
                entity.ServerPos.SetFrom(entity.Pos);
                entity.World = byEntity.World;
                entity.Pos.Yaw = byEntity.Pos.Yaw;

                byEntity.World.SpawnEntity(entity);
                player.StartAnimation("throw");

                // Mana is deducted only after the summon has been spawned.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Any cancel reason is accepted, as nothing was prepared at cast start.
            return true; // True to let the cast be cancelled
        }
    }
}
