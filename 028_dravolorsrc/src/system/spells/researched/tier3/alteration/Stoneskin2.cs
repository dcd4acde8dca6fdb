/*
 * Applies a timed, neutral-essence alteration buff when a cast finishes, and shows a particle
 * effect at the aimed point while casting. OnCastStep traces along the spell's Range and spawns
 * two particle bursts where the trace lands. OnCastStop resolves the target, duration and shared
 * dic, then calls ApplyChangesTypeBuff. Sound and the mana charge follow only for a fresh cast. A
 * restore can place the buff on a selected companion instead of the caster.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.common.entity;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class Stoneskin2 : SpellBase
    {
        public Stoneskin2() : base(ESpellNames.stoneskin2.ToString())
        {
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.STONESKIN2_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.STONESKIN2_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.STONESKIN2_BASE_DURATION;
            this.Stats = DravoLor.configSpell.STONESKIN2_BASE_STATS;
            this.BuffType = EnumBuffType.buff;
            this.BuffDurationType = EnumBuffDurationType.timed;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();
            // The alteration school produces
            // "dravolor:sounds/effects/castcomplete-alteration.ogg"; the file name follows
            // School.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                var byPlayer = (EntityPlayer)byEntity;

                var range = this.Range;

                // The trace is limited by this spell's Range; when it hits nothing, the null
                // result skips all particle spawning for this step.
                Vec3d blockPos = RayTraceDestination(byPlayer, range);

                if (blockPos != null)
                {
                    // These are the alpha, red, green and blue components, shared by both bursts
                    // below so the two have the same color.
                    var blockAlpha = 85;
                    var blockRed = 50;
                    var blockGreen = 22;
                    var blockBlue = 220;

                    TrySpawnParticlesEntitySelectionSphere(byPlayer, 1, true, 25f, blockPos, blockAlpha, blockRed, blockGreen, blockBlue, 20, 20, 10, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.20f);

                    // The second burst uses the same point, color and motion values as the first;
                    // only the first three arguments after the player differ.
                    TrySpawnParticlesEntitySelectionSphere(byPlayer, 3, false, 0f, blockPos, blockAlpha, blockRed, blockGreen, blockBlue, 20, 20, 10, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.20f);
                }
            }

            return false; //false = Finish spell
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Casters that are not players get no buff, no sound and no mana charge.
            if (byEntity is EntityPlayer)
            {
                var byPlayer = (EntityPlayer)byEntity;

                // When this flag is true, a companion can become the target, the sound is skipped
                // and no mana is charged; ApplyChangesTypeBuff receives its negation as its last
                // argument.
                bool isRestoring = IsRestoringExistingBuff(durationleftafterlogoutIn);

                EntityAgent targetEntityOrPlayer = byPlayer;

                //Check for Companion Glyphs
                if (isRestoring && entitySel?.Entity is EntityCompanionRM companionEntity)
                {
                    targetEntityOrPlayer = companionEntity;
                }

                float durationModified = GetEffectiveDuration(byPlayer, durationleftafterlogoutIn);

                float stats = GetModifiedStats(byPlayer, Id);

                // dic is reused between casts, so it is cleared before use; it is passed on with
                // no entries, leaving StatusEffects and the duration to describe the buff.
                dic.Clear();

                ApplyChangesTypeBuff(durationModified, StatusEffects, dic, targetEntityOrPlayer, isspellscrollIn, applyAsInfiniteIn, !isRestoring);

                // The sound plays only on the server and only for a fresh cast, so restoring is
                // silent.
                if (!isRestoring && byPlayer.World.Side.IsServer())
                {
                    byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1.00f, 16.00f, 1.00f);
                }

                if (!isRestoring)
                {
                    // The charge comes after the buff is applied and is skipped on a restore, so a
                    // saved buff is never paid for twice.
                    ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true; //true = cancel spell
        }
    }
}
