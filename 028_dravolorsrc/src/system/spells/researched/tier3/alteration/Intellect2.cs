/*
 * Grants a timed buff that raises spell damage and spell duration together. Only OnCastStop acts:
 * it picks the caster, or a selected companion when restoring a buff, fills the shared dic with
 * two modifiers and hands them to ApplyChangesTypeBuff. Sound and mana cost follow only for a
 * fresh cast, never for a restore. Start, step and cancel do nothing beyond returning fixed
 * values.
 */
using Newtonsoft.Json;
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using System.CodeDom;
using System.Diagnostics.Metrics;
using System.Net.Sockets;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.Server;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class Intellect2 : SpellBase
    {
        public Intellect2() : base(ESpellNames.intellect2.ToString())
        {
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.INTELLECT2_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.INTELLECT2_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.INTELLECT2_BASE_DURATION;
            this.Stats = DravoLor.configSpell.INTELLECT2_BASE_STATS;
            this.BuffType = EnumBuffType.buff;
            this.BuffDurationType = EnumBuffDurationType.timed;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            // Uses the same school-derived path as the other alteration spells, so it ends in
            // castcomplete-alteration.ogg.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");

        }

        //signature for spellbase methods keep the same
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Non-player casters are ignored, with no buff and no mana spent.
            if (byEntity is not EntityPlayer player)
            {
                return;
            }

            bool isRestoreExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
            EntityAgent target = player;

            // A selected companion is targeted only when restoring; a fresh cast always buffs the
            // caster.
            if (isRestoreExistingBuff && (entitySel?.Entity is EntityCompanionRM companionRestoreBuff))
            {
                target = companionRestoreBuff;
            }

            //main functionality
            float effectiveDuration = this.GetEffectiveDuration(player, durationleftafterlogoutIn);

            // dic is shared between casts, so it is emptied before the two keys are added.
            dic.Clear();

            if (!dic.ContainsKey("genericmodifierdamage"))
            {
                // Both modifiers take the raw configured Stats value rather than a
                // GetModifiedStats result, so they always match; a Stats of 0.2 puts 0.2 under
                // each key.
                dic.Add("genericmodifierdamage", this.Stats);
            }
            if (!dic.ContainsKey("genericmodifierduration"))
            {
                dic.Add("genericmodifierduration", this.Stats);
            }

            // The final flag is true only for a fresh cast, which lets the buff code tell it apart
            // from a restore.
            this.ApplyChangesTypeBuff(effectiveDuration, this.StatusEffects, dic, target, isspellscrollIn, applyAsInfiniteIn, (!isRestoreExistingBuff));

            //sound
            if (!isRestoreExistingBuff && player.World.Side.IsServer())
            {
                // The sound is played only by the server and only for a fresh cast.
                player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
            }
            
            // Restoring the buff after logout costs no mana; only a fresh cast pays.
            if (!isRestoreExistingBuff)
            {
                this.ConsumeManaForSpell(player, this.Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Always returns true and undoes nothing, because nothing is applied before the stop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
