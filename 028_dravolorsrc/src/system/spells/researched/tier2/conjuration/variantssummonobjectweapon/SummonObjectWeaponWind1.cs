/*
 * Summons an unstable wind elemental weapon object at the caster's aim point within Range.
 * OnCastStep traces the aim each tick and draws a particle sphere there as a preview. OnCastStop
 * re-traces the point and spawns explosion particles on the server. It then plays sounds, creates
 * the summoned entity at the point facing the caster's yaw, plays the throw animation and takes
 * mana. Apart from the essence type, the preview colours and the entity code, the flow matches the
 * water variant.
 */
using System;
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.conjuration.variantssummonobjectweapon
{
    public class SummonObjectWeaponWind1 : SpellBase
    {
        /// <summary>
        /// Takes cost, cast time, damage and range from the wind-weapon config entries, and
        /// excludes the spell from spellforge research.
        /// </summary>
        public SummonObjectWeaponWind1() : base(ESpellNames.summonobjectweaponwind1.ToString())
        {
            Tier = 2;
            // Dark essence, matched by the dark casting particles set below.
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.SUMMONOBJECTWINDWEAPON1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SUMMONOBJECTWINDWEAPON1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.SUMMONOBJECTWINDWEAPON1_BASE_DAMAGE;
            Range = DravoLor.configSpell.SUMMONOBJECTWINDWEAPON1_BASE_RANGE;

            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        { }

        /// <summary>
        /// The preview runs each tick and returns false, so the cast is never finished from here.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer playerCasting = (EntityPlayer)byEntity;
                // A miss within Range skips the preview for this tick.
                if (RayTraceDestination(playerCasting, Range) != null)
                {
                    Vintagestory.API.MathTools.Vec3d rayTraceDestination = RayTraceDestination(playerCasting, Range);
                    // The literal arguments control the sphere's appearance. Only the colour
                    // values differ from the water variant.
                    TrySpawnParticlesEntitySelectionSphere(playerCasting, 2, true, 100, rayTraceDestination, 150, 150, 150, 120, 15, 15, 15, 135, 0.15f);
                }
            }
            return false;
        }

        /// <summary>
        /// Non-player casters do nothing. The aim is traced again at release, so the spawn follows
        /// the player's final view.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer playerCasting = (EntityPlayer)byEntity;
                Vintagestory.API.MathTools.Vec3d rayTraceDestination = RayTraceDestination(playerCasting, Range);

                // Particle setup and spawning happen only on the server.
                if (playerCasting.World.Side.IsServer())
                {
                    WeatherSystemServer weatherSystemServer = (playerCasting.Api as Vintagestory.API.Server.ICoreServerAPI).ModLoader.GetModSystem<WeatherSystemServer>(true);
                    SimpleParticleProperties particlePropBoom = ExplosionParticles.ExplosionFireParticles;
                    int strength = 15;
                    // strength 15 gives parfactor 5, so MinQuantity is 500. The upward velocity is
                    // 5.02 ± 0.45, and the sideways velocity is 0 ± 1.25.
                    float parfactor = (float)strength / 3;
                    particlePropBoom.MinPos.Set(rayTraceDestination.X, rayTraceDestination.Y, rayTraceDestination.Z);
                    particlePropBoom.MinQuantity = 100 * parfactor;
                    particlePropBoom.AddQuantity = (int)(20.0 * Math.Pow(strength, 0.75));

                    AdvancedParticleProperties RedFlames = ExplosionParticles.ExplosionFireTrailCubicles;
                    RedFlames.Velocity = new NatFloat[]
                    {
                        NatFloat.createUniform(0, 1 + parfactor * 0.05f),
                        NatFloat.createUniform(0.02f + parfactor, 0.2f + parfactor * 0.05f),
                        NatFloat.createUniform(0, 1 + parfactor * 0.05f)
                    };
                    RedFlames.basePos.Set(rayTraceDestination.X, rayTraceDestination.Y, rayTraceDestination.Z);
                    RedFlames.GravityEffect = NatFloat.createUniform(0.5f, 0);
                    RedFlames.LifeLength = NatFloat.createUniform(1.5f * parfactor, 0.5f);
                    RedFlames.Quantity = NatFloat.createUniform(5 * parfactor, 10);
                    // sizefactor is 5^0.75 ≈ 3.34, which gives a main particle size of about 1.17
                    // ± 0.40.
                    float sizefactor = (float)Math.Pow((double)parfactor, 0.75);
                    RedFlames.Size = NatFloat.createUniform(0.35f * sizefactor, 0.12f * sizefactor);
                    RedFlames.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow((double)parfactor, 0.15), 0.015f * sizefactor);

                    playerCasting.World.SpawnParticles(particlePropBoom, null);
                    playerCasting.World.SpawnParticles(RedFlames, null);
                }

                // The caster's IPlayer is passed as the dual-call player for the two impact
                // sounds, which run on both sides.
                IPlayer playerDirected = playerCasting.World.PlayerByUid(playerCasting.PlayerUID);
                playerCasting.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), playerCasting, playerDirected, false, 16, 0.1f);
                playerCasting.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), playerCasting, playerDirected, false, 16, 1f);

                if (playerCasting.World.Side.IsServer())
                {
                    playerCasting.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, playerCasting.Pos.X, playerCasting.Pos.Y, playerCasting.Pos.Z, null, 1, 16, 0.5f);
                }

                // The wind entity type is created through the class registry and cast to
                // EntitySpellSummonedObjectRM before it is positioned.
                EntityProperties entitytyped = playerCasting.World.GetEntityType(new AssetLocation("dravolor:summonedobject-elementalweaponwind-unstable"));
                EntitySpellSummonedObjectRM entityspellsummonedobject = playerCasting.World.ClassRegistry.CreateEntity(entitytyped) as EntitySpellSummonedObjectRM;

                // The spawn point is fixed through SetPos. The SetFrom call that follows copies
                // the position to the server position.
                entityspellsummonedobject.Pos.SetPos(rayTraceDestination);

                entityspellsummonedobject.ServerPos.SetFrom(entityspellsummonedobject.Pos);
                entityspellsummonedobject.World = playerCasting.World;
                // Copying the caster's yaw makes the summoned object face the caster's view
                // direction.
                entityspellsummonedobject.Pos.Yaw = playerCasting.Pos.Yaw;
                playerCasting.World.SpawnEntity(entityspellsummonedobject);
                playerCasting.StartAnimation("throw");

                // Mana is charged after the entity spawns, on every completed cast.
                ConsumeManaForSpell(playerCasting, this.Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Returns true without cleanup, since nothing exists until OnCastStop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
