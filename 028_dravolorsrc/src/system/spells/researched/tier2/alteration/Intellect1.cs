/*
 * Defines a tier-two neutral alteration spell that places a timed buff holding two modifiers, both
 * set to the spell's Stats value. OnCastStop serves both a normal cast and the restore of a buff
 * that still had time left. IsRestoringExistingBuff tells the two apart from the leftover
 * duration. A restore may target a companion taken from entitySel, and it skips the sound and the
 * mana cost. A fresh cast always targets the caster, plays the completion sound on the server and
 * charges mana.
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
    public class Intellect1 : SpellBase
    {
        public Intellect1() : base(ESpellNames.intellect1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.INTELLECT1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.INTELLECT1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.INTELLECT1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.INTELLECT1_BASE_STATS;
            this.BuffType = EnumBuffType.buff;
            this.BuffDurationType = EnumBuffDurationType.timed;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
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
        /// No per-tick work; always returns false.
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
                // EntityCompanionRM sends the buff to that companion instead.
                EntityAgent targetentity = player;

                if (isrestoringexistingbuff == true && entitySel?.Entity is EntityCompanionRM entity)
                {
                    targetentity = entity;
                }

                // Duration is worked out from the caster and the leftover duration, so it covers
                // fresh casts and restores alike.
                float finelTimeInSeconds = this.GetEffectiveDuration(player, durationleftafterlogoutIn);               

                // dic is a field shared by every cast of this spell object, so it is cleared
                // first. After the clear, both ContainsKey checks always pass and each key ends up
                // holding Stats.
                this.dic.Clear();
                if (!this.dic.ContainsKey("genericmodifierdamage"))
                {
                    this.dic.Add("genericmodifierdamage", this.Stats);
                }
                if (!this.dic.ContainsKey("genericmodifierduration"))
                {
                    this.dic.Add("genericmodifierduration", this.Stats);
                }

                // iscombatEntry is true only for a fresh cast. The scroll flag and
                // applyAsInfiniteIn are passed straight through.
                ApplyChangesTypeBuff(
                    finelTimeInSeconds,
                    StatusEffects, 
                    dic, 
                    targetentity, 
                    isspellscrollIn,
                    applyAsInfiniteIn,
                    !isrestoringexistingbuff);

                // Restores stay silent and free: the sound and the mana cost apply only when the
                // player actually cast the spell.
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
