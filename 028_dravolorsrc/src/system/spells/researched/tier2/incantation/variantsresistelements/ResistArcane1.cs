/*
 * Grants a timed arcane-resistance buff. The same routine also restores the buff after the player
 * logs back in. OnCastStep has no visuals, so all the work happens when the cast is released.
 * OnCastStop picks who holds the buff, takes the duration from the caster and applies the spell's
 * status effects. Only a fresh cast plays the completion sound and spends mana.
 */
using System;
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.incantation.variantsresistelements
{
    public class ResistArcane1: SpellBase
    {
        /// <summary>
        /// A dark-essence, arcane-element timed buff whose duration and stats come from the spell
        /// config. ResearchableBySpellforge is false for this variant.
        /// </summary>
        public ResistArcane1() : base(ESpellNames.resistarcane1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.Element = EnumMagicElement.arcane.ToString();
            this.ManaCost = DravoLor.configSpell.RESISTARCANE1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.RESISTARCANE1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.RESISTARCANE1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.RESISTARCANE1_BASE_STATS;
            this.BuffType = EnumBuffType.buff;
            this.BuffDurationType = EnumBuffDurationType.timed;
            this.EffectsOtherClosePlayers = true;
            this.ResearchableBySpellforge = false;
            this.RunParticlesCasting = EParticleSpellEffects.castingdarkbuffarcane.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            //-------------------- is blank for this spell
        }
        /// <summary>
        /// Returns false right away, and no particles or checks run while the cast is held.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        /// <summary>
        /// durationleftafterlogoutIn tells a fresh cast apart from a restore after login. The
        /// restore path skips the sound, the upkeep particles and the mana cost.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            //sets it using the bool to see how to treat it
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                //tells us its from logging in
                bool isrestoring = this.IsRestoringExistingBuff(durationleftafterlogoutIn);

                //sets the entity to the player who cast it
                EntityAgent victim = player;

                //sets the victim to the buff holder, who may be not who cast it
                if (isrestoring == true && entitySel?.Entity is EntityCompanionRM target)
                {
                    // Only a restore can move the buff onto a selected EntityCompanionRM. A fresh
                    // cast always buffs the caster.
                    victim = target;
                }


                // Worked out from the caster and the leftover duration even when a companion is
                // the one receiving the buff.
                float durationleon = this.GetEffectiveDuration(player, durationleftafterlogoutIn);

                //clear this out first

                this.dic.Clear();

                // The shared dic is emptied first so entries from an earlier cast are not applied
                // again. Upkeep particles are shown only when this is not a restore.
                this.ApplyChangesTypeBuff(durationleon, this.StatusEffects, dic, victim, isspellscrollIn, applyAsInfiniteIn, !isrestoring);

                if (isrestoring == false)
                {
                    if (byEntity.World.Side.IsServer() == true)
                    {
                        // Server-side only, at the caster's position, with pitch 1, range 16 and
                        // volume 1.
                        byEntity.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1, 16, 1);
                    }
                }

                if (isrestoring == false)
                {
                    // Charged after the buff is applied, and never on a restore, so logging back
                    // in costs no mana.
                    ConsumeManaForSpell(player, this.Id, isspellscrollIn);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancelling is always allowed, because the buff is only applied at release.
            return true;
        }
    }
}
