/*
 * Summons an unstable water elemental weapon object at the point where the caster is aiming,
 * within the spell's Range. While the cast is held, OnCastStep traces the aim each tick and draws
 * a particle sphere at the hit point as a preview. OnCastStop traces again and, on the server,
 * bursts explosion particles there. It plays the impact sounds and creates the summoned entity at
 * that point with the caster's yaw. Finally it plays the throw animation and charges mana.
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
    public class SummonObjectWeaponWater1 : SpellBase
    {
        /// <summary>
        /// Reads damage, range, cost and cast time from the water-weapon entries in the spell
        /// config. The spell is marked as not researchable at the spellforge.
        /// </summary>
        public SummonObjectWeaponWater1() : base(ESpellNames.summonobjectweaponwater1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.SUMMONOBJECTWATERWEAPON1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SUMMONOBJECTWATERWEAPON1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.SUMMONOBJECTWATERWEAPON1_BASE_DAMAGE;
            Range = DravoLor.configSpell.SUMMONOBJECTWATERWEAPON1_BASE_RANGE;

            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        { }

        /// <summary>
        /// Shows an aim preview only. It never ends or completes the cast by itself.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if(byEntity is EntityPlayer)
            {
                EntityPlayer playerCasting = (EntityPlayer)byEntity;
                // When the ray hits nothing within Range, no preview is drawn. The point is traced
                // a second time below for the spawn.
                if(RayTraceDestination(playerCasting, Range) != null)
                {
                    Vintagestory.API.MathTools.Vec3d rayTraceDestination = RayTraceDestination(playerCasting, Range);
                    // Draws the particle sphere around the traced point. The literal arguments set
                    // its look, and they differ from the wind variant only in colour values.
                    TrySpawnParticlesEntitySelectionSphere(playerCasting, 2, true, 100, rayTraceDestination, 0, 0, 150, 120, 0, 100, 150, 135, 0.15f);
                }
            }
            return false;
        }

        /// <summary>
        /// Works only for player casters. The target is traced once more here, so the weapon
        /// appears where the player is looking when the cast is released, not where the preview
        /// last was.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer playerCasting = (EntityPlayer)byEntity;
                Vintagestory.API.MathTools.Vec3d rayTraceDestination = RayTraceDestination(playerCasting, Range);

                // The particle presets are set up and spawned only on the server, which sends the
                // particles on to clients.
                if (playerCasting.World.Side.IsServer())
                {
                    WeatherSystemServer weatherSystemServer = (playerCasting.Api as Vintagestory.API.Server.ICoreServerAPI).ModLoader.GetModSystem<WeatherSystemServer>(true);
                    SimpleParticleProperties particlePropBoom = ExplosionParticles.ExplosionFireParticles;
                    // With a fixed strength of 15, parfactor is 5. That gives MinQuantity 500 and
                    // AddQuantity (int)(20 × 15^0.75) = (int)152.4 = 152.
                    int strength = 15;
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
                    // NatFloat.createUniform takes an average and a variance. With parfactor 5,
                    // particles live 7.5 ± 0.5 s, and each burst spawns 25 ± 10 of them.
                    RedFlames.LifeLength = NatFloat.createUniform(1.5f * parfactor, 0.5f);
                    RedFlames.Quantity = NatFloat.createUniform(5 * parfactor, 10);
                    // sizefactor is 5^0.75 ≈ 3.34. The main size is about 1.17 ± 0.40, and the
                    // secondary size is about 0.19 ± 0.05.
                    float sizefactor = (float)Math.Pow((double)parfactor, 0.75);
                    RedFlames.Size = NatFloat.createUniform(0.35f * sizefactor, 0.12f * sizefactor);
                    RedFlames.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow((double)parfactor, 0.15), 0.015f * sizefactor);

                    playerCasting.World.SpawnParticles(particlePropBoom, null);
                    playerCasting.World.SpawnParticles(RedFlames, null);
                }

                // The caster's IPlayer is passed as the dual-call player, because these two sounds
                // are played from both client and server.
                IPlayer playerDirected = playerCasting.World.PlayerByUid(playerCasting.PlayerUID);
                playerCasting.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), playerCasting, playerDirected, false, 16, 0.1f);
                playerCasting.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), playerCasting, playerDirected, false, 16, 1f);

                if (playerCasting.World.Side.IsServer())
                {
                    playerCasting.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, playerCasting.Pos.X, playerCasting.Pos.Y, playerCasting.Pos.Z, null, 1, 16, 0.5f);
                }

                // The entity type is looked up by asset code. The resulting entity is cast to
                // EntitySpellSummonedObjectRM so its position and world can be set before
                // spawning.
                EntityProperties entitytyped = playerCasting.World.GetEntityType(new AssetLocation("dravolor:summonedobject-elementalweaponwater-unstable"));
                EntitySpellSummonedObjectRM entityspellsummonedobject = playerCasting.World.ClassRegistry.CreateEntity(entitytyped) as EntitySpellSummonedObjectRM;

                // SetPos on the new entity's own position fixes the spawn point. The SetFrom call
                // after it copies that position to the server position.
                entityspellsummonedobject.Pos.SetPos(rayTraceDestination);

                entityspellsummonedobject.ServerPos.SetFrom(entityspellsummonedobject.Pos);
                entityspellsummonedobject.World = playerCasting.World;
                // The summoned object takes the caster's yaw, so it faces the way the caster is
                // looking.
                entityspellsummonedobject.Pos.Yaw = playerCasting.Pos.Yaw;
                playerCasting.World.SpawnEntity(entityspellsummonedobject);
                playerCasting.StartAnimation("throw");

                // Mana is charged on every completed cast, after the entity has been spawned.
                ConsumeManaForSpell(playerCasting, this.Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Cancelling always returns true. Nothing has been spawned or charged before OnCastStop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
