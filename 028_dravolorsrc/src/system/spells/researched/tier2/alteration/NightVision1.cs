/*
 * Defines a tier-two light-essence alteration spell that grants a timed buff with an empty
 * modifier set. The buff goes to the caster on a fresh cast, or to a companion when a buff is
 * being restored. While casting, OnCastStep traces the caster's aim to a world position and draws
 * two particle spheres there with different settings. In OnCastStop, IsRestoringExistingBuff on
 * the leftover duration decides whether a companion from entitySel may be targeted and whether the
 * sound and mana cost apply.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.alteration
{
    public class NightVision1 : SpellBase
    {
        public NightVision1() : base(ESpellNames.nightvision1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.NIGHTVISION1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.NIGHTVISION1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.NIGHTVISION1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.NIGHTVISION1_BASE_STATS;
            this.BuffType = EnumBuffType.buff;
            this.BuffDurationType = EnumBuffDurationType.timed;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castinglightattackfire.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(
            ItemSlot itemslot, 
            EntityAgent byEntity, 
            BlockSelection blockSel, 
            EntitySelection entitySel, 
            bool firstEvent, 
            ref EnumHandHandling handling, 
            bool isspellscrollIn, 
            bool inprismofmagnificationIn, 
            bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Traces to a position rather than an entity, so particles appear wherever the caster
        /// looks within Range, even when no creature is there.
        /// </summary>
        public override bool OnCastStep(
            float secondsUsed, 
            ItemSlot slot, 
            EntityAgent byEntity, 
            BlockSelection blockSel, 
            EntitySelection entitySel, 
            bool isspellscrollIn, 
            bool inprismofmagnificationIn, 
            bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer player)
            {
                // The trace runs twice: once to test for a hit and once to read the position.
                if (this.RayTraceDestination(player, this.Range) != null)
                {
                    Vintagestory.API.MathTools.Vec3d pos = this.RayTraceDestination(player, this.Range);

                    // Shared loop count and colour for both spheres. The two calls below differ
                    // only in their second, third and fourth arguments and pass the same six
                    // trailing floats.
                    int maxloopsmall = 85;
                    int rValueDesired = 50;
                    int gValueDesired = 22;
                    int bValueDesired = 220;

                    this.TrySpawnParticlesEntitySelectionSphere(
                        player,
                        1,
                        true,
                        25,
                        pos,

                        maxloopsmall,
                        rValueDesired,
                        gValueDesired,
                        bValueDesired,
                        20,
                        20,
                        10,
                        35,

                        0.25f,
                        0.14f,
                        0.12f,
                        0.25f,
                        0.05f,
                        -0.2f);

                    // A second sphere at the same point, drawn with the other settings 3, false
                    // and 0.
                    this.TrySpawnParticlesEntitySelectionSphere(
                        player,
                        3,
                        false,
                        0,
                        pos,

                        maxloopsmall,
                        rValueDesired,
                        gValueDesired,
                        bValueDesired,
                        20,
                        20,
                        10,
                        35,

                        0.25f,
                        0.14f,
                        0.12f,
                        0.25f,
                        0.05f,
                        -0.2f);
                }
            }

            // Returns false on every tick.
            return false;
        }

        public override void OnCastStop(
            float secondsUsed, 
            ItemSlot slot, 
            EntityAgent byEntity, 
            BlockSelection blockSel, 
            EntitySelection entitySel, 
            bool isspellscrollIn, 
            bool inprismofmagnificationIn, 
            bool inprismofduplicationIn, 
            float durationleftafterlogoutIn,
            bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer player)
            {
                // the buff is being restored, not being cast by user
                bool isrestoringexistingbuff = this.IsRestoringExistingBuff(durationleftafterlogoutIn);

                // The caster is the default target. Only a restore with a selected
                // EntityCompanionRM sends the buff to that companion.
                EntityAgent targetentity = player;

                if (isrestoringexistingbuff == true && entitySel?.Entity is EntityCompanionRM entity)
                {
                    targetentity = entity;
                }

                float finelTimeInSeconds = this.GetEffectiveDuration(player, durationleftafterlogoutIn);
                float statsamount = this.GetModifiedStats(player, this.Id);

                // The shared dic is emptied and nothing is added, so the buff is applied with no
                // modifier entries.
                this.dic.Clear();

                // iscombatEntry is false on a restore. The scroll and infinite flags are passed
                // through unchanged.
                ApplyChangesTypeBuff(
                    finelTimeInSeconds,
                    StatusEffects, 
                    dic,
                    targetentity, 
                    isspellscrollIn,
                    applyAsInfiniteIn,
                    !isrestoringexistingbuff);

                // Sound and mana apply only to a fresh cast; a restore is silent and free.
                if (isrestoringexistingbuff == false)
                {
                    if (player.World.Side.IsServer())
                    {
                        player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
                    }
                }

                if (isrestoringexistingbuff == false)
                {
                    this.ConsumeManaForSpell(player, this.Id, isspellscrollIn);
                }
            }
        }

        /// <summary>
        /// Always returns true, whatever the cancel reason.
        /// </summary>
        public override bool OnCastCancel(
            float secondsUsed, 
            ItemSlot slot, 
            EntityAgent byEntity, 
            BlockSelection blockSel, 
            EntitySelection entitySel, 
            EnumItemUseCancelReason cancelReason,
            bool isspellscrollIn, 
            bool inprismofmagnificationIn, 
            bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
