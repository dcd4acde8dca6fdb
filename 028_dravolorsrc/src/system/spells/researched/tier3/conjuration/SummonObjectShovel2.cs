/*
 * Defines a tier-3 conjuration spell that spawns the entity type
 * dravolor:summonedobject-shovel2-unstable at the point the caster aims at. While the cast is
 * held, OnCastStep ray-traces up to Range and draws a grey selection sphere at the hit point.
 * OnCastStop ray-traces again, has the server burst fire and cube particles there, plays impact
 * and success sounds, places the new entity at that point with the caster's yaw, starts a throw
 * animation and charges mana. Only EntityPlayer casters get any effect; for other agents every
 * hook does nothing.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.conjuration
{
    public class SummonObjectShovel2 : SpellBase
    {
        /// <summary>
        /// Registers under the enum name and pulls mana cost, cast time, damage and range from the
        /// spell config, so tuning happens there; the success sound path is built from School, so
        /// conjuration gives castcomplete-conjuration.ogg.
        /// </summary>
        public SummonObjectShovel2() : base(ESpellNames.summonobjectshovel2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.SUMMONOBJECTSHOVEL2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SUMMONOBJECTSHOVEL2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.SUMMONOBJECTSHOVEL2_BASE_DAMAGE;
            Range = DravoLor.configSpell.SUMMONOBJECTSHOVEL2_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"dravolor:sounds/effects/castcomplete-{School.ToLower()}.ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling,
            bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Draws only the aiming preview: the ray trace runs once for the null test and again for
        /// the value, and the method returns false on every path, so it never ends the cast itself.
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
                    // The trail is black and partly transparent, unlike the light grey sphere
                    // colour above.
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
        /// Runs the whole effect when the cast is released; Range here is the same value the
        /// preview used, so the object lands where the sphere was drawn.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn,
            bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Custom casting logic.
            if (byEntity is EntityPlayer)
            {
                var player = (EntityPlayer)byEntity;
                // This result is never null: with nothing in range it is the point Range ahead.
                var destination = RayTraceDestination(player, Range);

                // SERVER: World // Explosions & projectile effects.
                if (byEntity.World.Side.IsServer())
                {
                    var weatherSystem = (byEntity.Api as ICoreServerAPI).ModLoader.GetModSystem<WeatherSystemServer>();

                    // Add cubicles explosion particles.
                    var minParticles = ExplosionParticles.ExplosionFireParticles;
                    var min = destination;
                    var strength = 15;
                    // str is strength / 3, here 15 / 3.0 = 5.0, and it scales every particle
                    // setting that follows.
                    var str = strength / 3.0f;
                    minParticles.MinPos.Set(min.X, min.Y, min.Z);
                    // With str = 5 this gives a minimum of 100 * 5 = 500 fire particles, and
                    // AddQuantity is (int)(20 * 15^0.75) = (int)(20 * 7.62) = 152 more at most.
                    minParticles.MinQuantity = 100 * str;
                    minParticles.AddQuantity = (int)(20 * Math.Pow(strength, 0.75));
                    byEntity.World.SpawnParticles(minParticles);

                    var cubs = ExplosionParticles.ExplosionFireTrailCubicles;
                    // Each NatFloat.createUniform takes an average and a variance: X and Z average
                    // 0 with spread 1.25, while Y averages 5.02 with spread 0.45, so the cubes fly
                    // mostly upward.
                    cubs.Velocity = new NatFloat[]
                    {
                      NatFloat.createUniform(0f, 1f + (str * .05f)),
                      NatFloat.createUniform(.02f + str, 0.2f + (str * .05f)),
                      NatFloat.createUniform(0, 1f + (str * .05f))
                    };

                    cubs.basePos.Set(destination.X, destination.Y, destination.Z);
                    cubs.GravityEffect = NatFloat.createUniform(.5f, 0);
                    // LifeLength averages 1.5 * 5 = 7.5 with spread 0.5, and Quantity averages 5 *
                    // 5 = 25 with spread 10.
                    cubs.LifeLength = NatFloat.createUniform(1.5f * str, 0.5f);
                    cubs.Quantity = NatFloat.createUniform(5 * str, 10);
                    // sizePow = 5^0.75 ≈ 3.34, so cube size averages about 1.17 with spread 0.40,
                    // and the secondary particles average 0.15 * 5^0.15 ≈ 0.19 with spread about
                    // 0.05.
                    var sizePow = (float)Math.Pow(str, 0.75);
                    cubs.Size = NatFloat.createUniform(0.35f * sizePow, 0.12f * sizePow);
                    cubs.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow(str, 0.15), 0.015f * sizePow);
                    byEntity.World.SpawnParticles(cubs);
                }

                var pitch = 0f;
                var playerSelf = byEntity.World.PlayerByUid(player.PlayerUID);
                // These two sounds are not limited to one side; passing the caster as the calling
                // player lets the API avoid playing them twice for that player.
                byEntity.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), byEntity, playerSelf, false, 16, 0.1f);
                byEntity.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), byEntity, playerSelf, false, 16, 1f);

                // The success sound plays only from the server, at the caster's position with no
                // excluded player, range 16 and volume 0.5.
                if (byEntity.World.Side.IsServer())
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1, 16, 0.5f);

                // The entity type is looked up by its asset code and built through the class
                // registry, then cast with as to the summoned-object class.
                var summonableObject = byEntity.World.GetEntityType(new AssetLocation("dravolor:summonedobject-shovel2-unstable"));
                var entity = byEntity.World.ClassRegistry.CreateEntity(summonableObject) as EntitySpellSummonedObjectRM;

                var summonYaw = 0f;
                entity.Pos.SetPos(destination);
                // The server position is copied from the position, and the caster's yaw is copied
                // so the object faces the way the caster looks.
                entity.ServerPos.SetFrom(entity.Pos);
                entity.World = byEntity.World;
                entity.Pos.Yaw = byEntity.Pos.Yaw;

                byEntity.World.SpawnEntity(entity);
                player.StartAnimation("throw");

                // Mana is charged last, after the entity is spawned and the animation started.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Allows cancelling for every reason; OnCastStart set nothing up, so there is nothing to
        /// undo.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true; // True to let the cast be cancelled
        }
    }
}
