/*
 * Tier-2 neutral incantation that places a mana-regeneration object entity at the point the
 * caster's view ray reaches. While the cast is held, OnCastStep keeps drawing a particle sphere at
 * that ray destination as a preview. When the cast ends, OnCastStop plays sounds and creates the
 * entity from a registered type whose code contains the spell Id. It then places the entity at the
 * ray destination as found at that moment, spawns it and charges mana. Cost, cast time, duration
 * and range are read from DravoLor.configSpell when the spell is constructed, so that config must
 * already be loaded.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.incantation
{
    public class GiftOfTheMage1 : SpellBase
    {
        /// <summary>
        /// The spell-name enum value, as a string, goes to the base constructor. The remaining
        /// assignments fix the tier, essence and school strings that the base class works with.
        /// </summary>
        public GiftOfTheMage1() : base(ESpellNames.giftofthemage1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.incantation.ToString();

            // Config //
            ManaCost = DravoLor.configSpell.GIFTOFTHEMAGE1_BASE_MANACOST;
            // Cast time, duration and range share the config prefix with the mana cost above;
            // changing a tunable means editing the config, not this class.
            CastTime = DravoLor.configSpell.GIFTOFTHEMAGE1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.GIFTOFTHEMAGE1_BASE_DURATION;
            Range = DravoLor.configSpell.GIFTOFTHEMAGE1_BASE_RANGE;
            // Config //

            CanUseAttributeModifiers = false;

            // Names the particle effect that runs while this spell is being cast.
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            // The sound path is built from the lowercased School, so School "incantation" gives
            // "dravolor:sounds/effects/castcomplete-incantation.ogg"; a matching asset must exist
            // for every school string.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        // StartStep //
        // ========================================================================================================================================= //
        public override void OnCastStart(
            ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, 
            ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }
        // ========================================================================================================================================= //

        // RunStep //
        // ========================================================================================================================================= //
        public override bool OnCastStep(
            float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, 
            bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Only players get a preview; any other EntityAgent skips straight to the return.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityPlayerHitByRayTrace = (EntityPlayer)byEntity;

                // When RayTraceDestination returns null for this Range, no particles are drawn on
                // this step.
                if (RayTraceDestination(entityPlayerHitByRayTrace, Range) != null)
                {
                    // The destination is computed again here and becomes the centre of the
                    // particle sphere.
                    Vec3d rayTraceDestination = RayTraceDestination(entityPlayerHitByRayTrace, Range);

                    // Config //
                    int rValueStart = 120;
                    int gValueStart = 50;
                    int bValueStart = 180;
                    int aValueStart = 120;
                    int horzSize = 25;
                    int vertSize = 5;
                    int rValueEnd = 150;
                    int gValueEnd = 135;

                    // Additional Values to make New Effect //
                    rValueStart = 50; gValueStart = 100; bValueStart = 180; aValueStart = 120; horzSize = 25;
                    // Together with the line above, this overwrites the first set before any use.
                    // Only rValueStart (120 to 50), gValueStart (50 to 100) and vertSize (5 to 30)
                    // actually change, so the call receives start colour 50/100/180/120, sizes 25
                    // by 30, and end red/green 150/135.
                    vertSize = 30; rValueEnd = 150; gValueEnd = 135;

                    // These four values and radius 100 are passed unchanged to
                    // TrySpawnParticlesEntitySelectionSphere together with the colours and sizes.
                    int threadCount = 2;
                    bool randomReflectionOtherSide = true;
                    float fadeStepAmount = 0.15f;
                    bool reflectEffect = true;
                    float radius = 100f;
                    // Config //

                    TrySpawnParticlesEntitySelectionSphere(
                       entityPlayerHitByRayTrace, threadCount, randomReflectionOtherSide, radius, rayTraceDestination,
                       rValueStart, gValueStart, bValueStart, aValueStart,
                       horzSize, vertSize,
                       rValueEnd, gValueEnd, fadeStepAmount
                        );
                }
            }

            // Returns false on every path, whether or not a preview was drawn.
            return false;
        }
        // ========================================================================================================================================= //

        // StopStep - Actual Spell Cast //
        // ========================================================================================================================================= //
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, 
            bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            // Spell Cast Code //
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityPlayerCaster = (EntityPlayer)byEntity;
                // The destination is traced again at release, so the object lands where the caster
                // is looking when the cast ends, not where the first preview appeared.
                Vec3d rayTraceDestination = RayTraceDestination(entityPlayerCaster, Range);
                // The caster's IPlayer is looked up by UID and handed to the two entity-anchored
                // sound calls below.
                IPlayer byServerPlayer = entityPlayerCaster.World.PlayerByUid(entityPlayerCaster.PlayerUID);

                // Do Sound Effects // 
                entityPlayerCaster.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), entityPlayerCaster, byServerPlayer, false, 16, 0.1f);
                // Both sounds use range 16 with randomizePitch false; the explosion plays at
                // volume 0.1 and the metal hit at full volume.
                entityPlayerCaster.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), entityPlayerCaster, byServerPlayer, false, 16, 1f);

                if (entityPlayerCaster.World.Side.IsServer())
                {
                    // The success sound is played only on the server side, at the caster's
                    // coordinates with no player argument, at volume 0.5.
                    entityPlayerCaster.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityPlayerCaster.Pos.X, entityPlayerCaster.Pos.Y, entityPlayerCaster.Pos.Z, null, 1f, 16, 0.5f);
                }

                // Spell Specific - Spawn Mana Regen Object //
                EntityProperties entityWorldProperties = entityPlayerCaster.World.GetEntityType(
                    new AssetLocation("dravolor:" + "spellmanaregenobject" + "-" + Id + "-" + "unstable"));
                // The entity type code is built as "dravolor:spellmanaregenobject-" + Id +
                // "-unstable", so every Id this class can carry needs a registered entity type of
                // that form. The created entity is cast with "as" to EntitySpellManaRegenObjectRM.
                EntitySpellManaRegenObjectRM entityProjectileSpawn = entityPlayerCaster.World.ClassRegistry
                    .CreateEntity(entityWorldProperties) as EntitySpellManaRegenObjectRM;

                // Spawn Position (Start Position) //
                entityProjectileSpawn.Pos.SetPos(rayTraceDestination);
                // ServerPos is copied from Pos so both positions agree before the entity is
                // spawned.
                entityProjectileSpawn.ServerPos.SetFrom(entityProjectileSpawn.Pos);
                // The entity is given the caster's world before spawning.
                entityProjectileSpawn.World = entityPlayerCaster.World;
                // Facing is copied from the caster's yaw.
                entityProjectileSpawn.Pos.Yaw = entityPlayerCaster.Pos.Yaw;
                // The object receives this spell's ManaCost value.
                entityProjectileSpawn.ManaCost = ManaCost;
                // The object's Duration is set to 180 here rather than taken from the configured
                // Duration read in the constructor.
                entityProjectileSpawn.Duration = 180;

                // Trigger Spawn //
                entityPlayerCaster.World.SpawnEntity(entityProjectileSpawn);

                // Event Feedback //
                // Trigger event, to start the animation
                entityPlayerCaster.StartAnimation("throw");

                // A scroll cast calls the ConsumeManaForSpell overload that takes the scroll flag;
                // a normal cast calls the overload that takes ManaCost.
                if (isspellscrollIn)
                {
                    ConsumeManaForSpell(entityPlayerCaster, Id, isspellscrollIn);
                }
                else
                {
                    ConsumeManaForSpell(entityPlayerCaster, Id, ManaCost);
                }
            }
            // Spell Cast Code //
        }
        // ========================================================================================================================================= //

        // CancelStep //
        // ========================================================================================================================================= //
        public override bool OnCastCancel(float secondsUsed, 
            ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, 
            bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns true for every cancel reason.
            return true;
        }
        // ========================================================================================================================================= //
    }
}
