/*
 * Conjures a summoned knife object at the traced point of the caster's gaze. OnCastStep marks the
 * target with a grey particle sphere while the cast is held. OnCastStop traces again, spawns
 * server-side explosion particles, plays impact and completion sounds, and creates the knife
 * entity there with its yaw and ModifiedTimeToLive set. It then plays the throw animation and
 * deducts mana last. The neutral essence and casting particle effect are fixed in the constructor.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;


namespace dravolor.src.system.spells.researched.tier2.conjuration
{
    public class SummonObjectKnife1 : SpellBase
    {

        /// <summary>
        /// Sets up a tier 2 neutral-essence conjuration spell. Mana cost, cast time, damage and
        /// range are copied from DravoLor.configSpell at construction.
        /// </summary>
        public SummonObjectKnife1() : base(ESpellNames.summonobjectknife1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.conjuration.ToString();
            this.ManaCost = DravoLor.configSpell.SUMMONOBJECTKNIFE1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.SUMMONOBJECTKNIFE1_BASE_CASTTIME;
            this.Damage = DravoLor.configSpell.SUMMONOBJECTKNIFE1_BASE_DAMAGE;
            this.Range = DravoLor.configSpell.SUMMONOBJECTKNIFE1_BASE_RANGE;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            // Lowercasing the school name yields
            // dravolor:sounds/effects/castcomplete-conjuration.ogg for this spell.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"dravolor:sounds/effects/castcomplete-{this.School.ToLower()}.ogg");

        }

        /// <summary>
        /// No setup is needed at cast start. Targeting, spawning and mana all happen in later
        /// hooks.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Draws a target preview for player casters only. The method ignores secondsUsed and
        /// returns false on every call.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;

                // No hit within Range means no sphere this step. On a hit, the trace is repeated
                // to obtain the point.
                if (RayTraceDestination(byPlayer, Range) != null)
                {
                    Vec3d RayEnd = RayTraceDestination(byPlayer, Range);
                    // Grey at 150 per colour channel with alpha 120, drawn around the traced
                    // point.
                    int Red = 150;
                    int Green = 150;
                    int Blue = 150;
                    int Alpha = 120;
                    TrySpawnParticlesEntitySelectionSphere(byPlayer, 2, true, 50, RayEnd, Red, Green, Blue, Alpha, 0, 0, 0, 135, 0.25f);
                }
            }


            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;
                // The single trace here supplies both the particle origin and the spawn position.
                Vec3d RayEnd = RayTraceDestination(byPlayer, Range);

                // Only the server configures and spawns the explosion particles.
                if (byPlayer.World.Side.IsServer())
                {
                    WeatherSystemServer weatherSystemServer = ((ICoreServerAPI)byPlayer.Api).ModLoader.GetModSystem<WeatherSystemServer>(true);
                    SimpleParticleProperties explosionfireParticles;
                    explosionfireParticles = ExplosionParticles.ExplosionFireParticles;

                    // Strength 15 divided by 3 gives a particle multiplier of 5, used by every
                    // value that follows.
                    int explosionStrength2 = 15;
                    float strengthParticleMul = explosionStrength2 / 3f;

                    explosionfireParticles.MinPos.Set(RayEnd.X, RayEnd.Y, RayEnd.Z);
                    // MinQuantity = 100 * 5 = 500. AddQuantity = (int)(20 * 15^0.75) = (int)152.4
                    // = 152.
                    explosionfireParticles.MinQuantity = 100 * strengthParticleMul;
                    explosionfireParticles.AddQuantity = (int)(20.0 * Math.Pow(explosionStrength2, 0.75));
                    AdvancedParticleProperties explosionfiretrail = ExplosionParticles.ExplosionFireTrailCubicles;
                    // Each entry is an average with a variance. With multiplier 5, sideways speeds
                    // sit around 0 ± 1.25 and upward speed around 5.02 ± 0.45.
                    explosionfiretrail.Velocity = new NatFloat[]
                    {
                                NatFloat.createUniform(0f, 1f + strengthParticleMul * 0.05f),
                                NatFloat.createUniform(0.02f + strengthParticleMul, 0.2f + strengthParticleMul * 0.05f),
                                NatFloat.createUniform(0f, 1f + strengthParticleMul * 0.05f)
                    };
                    explosionfiretrail.basePos.Set(RayEnd.X, RayEnd.Y, RayEnd.Z);
                    explosionfiretrail.GravityEffect = NatFloat.createUniform(0.5f, 0f);
                    // Lifetime becomes 7.5 ± 0.5 and quantity 25 ± 10. The size factor 5^0.75 ≈
                    // 3.34 gives trail size ≈ 1.17 ± 0.40, and secondary size ≈ 0.19 ± 0.05 since
                    // 5^0.15 ≈ 1.27.
                    explosionfiretrail.LifeLength = NatFloat.createUniform(1.5f * strengthParticleMul, 0.5f);
                    explosionfiretrail.Quantity = NatFloat.createUniform(5 * strengthParticleMul, 10f);
                    float strenghtSizeMul = (float)Math.Pow(strengthParticleMul, 0.75);
                    explosionfiretrail.Size = NatFloat.createUniform(0.35f * strenghtSizeMul, 0.12f * strenghtSizeMul);
                    explosionfiretrail.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow(strengthParticleMul, 0.15), 0.015f * strenghtSizeMul);
                    byPlayer.World.SpawnParticles(explosionfireParticles);
                    byPlayer.World.SpawnParticles(explosionfiretrail);

                }

                IPlayer player = byPlayer.World.PlayerByUid(byPlayer.PlayerUID);
                // Played on whichever side runs this: range 16, no pitch randomisation, volumes
                // 0.1 and 1, with the caster as dual-call player.
                byPlayer.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), byPlayer, player, false, 16, 0.1f);
                byPlayer.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), byPlayer, player, false, 16, 1);

                // The server alone plays the completion sound at the caster's coordinates, with
                // pitch 1, range 16 and volume 0.5.
                if (byPlayer.World.Side.IsServer()) byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1, 16, 0.5f);

                EntityProperties entityType = byPlayer.World.GetEntityType(new AssetLocation("dravolor:summonedobject-knife1-unstable"));
                // The as cast leaves the reference null unless the entity class registered for
                // this code is EntitySpellSummonedObjectRM, and the following lines dereference
                // it.
                EntitySpellSummonedObjectRM spellSummonedObjectRM = byPlayer.World.ClassRegistry.CreateEntity(entityType) as EntitySpellSummonedObjectRM;
                // ServerPos is copied from Pos after Pos is set, so both start at the traced
                // point. The knife faces the caster's yaw.
                spellSummonedObjectRM.Pos.SetPos(RayEnd);
                spellSummonedObjectRM.ServerPos.SetFrom(spellSummonedObjectRM.Pos);
                spellSummonedObjectRM.World = byPlayer.World;
                spellSummonedObjectRM.Pos.Yaw = byPlayer.Pos.Yaw;
                // This spell sets ModifiedTimeToLive to 0 before spawning. The hoe and pickaxe
                // spells leave it untouched.
                spellSummonedObjectRM.ModifiedTimeToLive = 0;
                byPlayer.World.SpawnEntity(spellSummonedObjectRM);

                // Mana is charged only after the entity is spawned. The scroll flag passes through
                // to ConsumeManaForSpell.
                byPlayer.StartAnimation("throw");
                ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Allows every cancel and reads neither cancelReason nor secondsUsed. Nothing is undone,
        /// because spawning and mana cost belong to OnCastStop alone.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true; // Always allow canceling cast
        }
    }
}
