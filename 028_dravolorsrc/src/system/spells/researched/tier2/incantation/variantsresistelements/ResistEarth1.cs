/*
 * Grants a timed earth-resistance buff. The same routine also restores the buff after the player
 * logs back in. The held cast does nothing, so everything happens in OnCastStop. It chooses the
 * buff holder, takes the duration from the caster and passes the spell's status effects to the
 * shared buff routine. Only a fresh cast plays the school's completion sound and spends mana.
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
    public class ResistEarth1: SpellBase
    {
        /// <summary>
        /// A neutral-essence, earth-element timed buff whose duration and stats come from the spell
        /// config. ResearchableBySpellforge is false for this variant.
        /// </summary>
        public ResistEarth1() : base(ESpellNames.resistearth1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.Element = EnumMagicElement.earth.ToString();
            this.ManaCost = DravoLor.configSpell.RESISTEARTH1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.RESISTEARTH1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.RESISTEARTH1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.RESISTEARTH1_BASE_STATS;
            this.BuffType = EnumBuffType.buff;
            this.BuffDurationType = EnumBuffDurationType.timed;
            this.EffectsOtherClosePlayers = true;
            this.ResearchableBySpellforge = false;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralbuffearth.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            //-------------------- is blank for this spell
        }
        /// <summary>
        /// Returns false at once, and no visuals or target checks run during the hold.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        /// <summary>
        /// durationleftafterlogoutIn marks a restore after login. That path reapplies the buff but
        /// skips the sound, the upkeep particles and the mana cost.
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
                    // A selected EntityCompanionRM takes the buff only on a restore. Otherwise the
                    // caster keeps it.
                    victim = target;
                }

                // Uses the caster's values even when the buff goes onto a companion.
                float durationleon = this.GetEffectiveDuration(player, durationleftafterlogoutIn);

                //clear this out first

                this.dic.Clear();

                // dic is shared state, so it is cleared just before use to stop entries from a
                // previous cast carrying over. Upkeep particles are requested only for a fresh
                // cast.
                this.ApplyChangesTypeBuff(durationleon, this.StatusEffects, dic, victim, isspellscrollIn, applyAsInfiniteIn, !isrestoring);

                if (isrestoring == false)
                {
                    if (byEntity.World.Side.IsServer() == true)
                    {
                        // Played from the server at the caster's position with pitch 1, a 16-block
                        // range and volume 1.
                        byEntity.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1, 16, 1);
                    }
                }

                if (isrestoring == false)
                {
                    // Spent after the buff is applied and skipped on a restore, so restoring the
                    // buff after login costs no mana.
                    ConsumeManaForSpell(player, this.Id, isspellscrollIn);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancelling is always allowed, because nothing is applied before release.
            return true;
        }
    }
}
