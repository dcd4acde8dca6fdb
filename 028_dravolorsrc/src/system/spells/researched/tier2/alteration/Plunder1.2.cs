/*
 * Defines a tier 2 neutral alteration buff that raises three drop-rate player stats, for foraging,
 * wild crops and vessel contents, by the same amount for a limited time. OnCastStop computes the
 * modified duration and strength, fills the shared dic field with the three entries and passes it
 * to ApplyChangesTypeBuff. It then plays the completion sound on the server only and starts the
 * neutral buff particles. Mana is charged only when durationleftafterlogoutIn is not positive, so
 * a restored buff is free. Non-player casters get nothing.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using Vintagestory.API.Common;

namespace dravolor.src.system.spells.researched.tier2.alteration
{
    public class Plunder1 : SpellBase
    {
        public Plunder1() : base(ESpellNames.plunder1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.PLUNDER1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.PLUNDER1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.PLUNDER1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.PLUNDER1_BASE_STATS;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }
        /// <summary>
        /// Nothing happens on each step of the cast; the whole effect is applied in OnCastStop.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer playerOwner = (EntityPlayer)byEntity;
                StatusEffects statusEffectsinstance = new StatusEffects();
                float modifiedDuration = GetModifiedDuration(playerOwner, Id);
                float modifiedstats = GetModifiedStats(playerOwner, Id);
                // A positive leftover duration replaces the modified duration, while the strength
                // is still taken from the current modifiers.
                if (durationleftafterlogoutIn > 0)
                {
                    modifiedDuration = durationleftafterlogoutIn;
                }
                // Cleared because dic is shared inherited state. Each ContainsKey check after it
                // is false, so all three keys are always added.
                dic.Clear();
                if (!dic.ContainsKey(EPlayerStats.forageDropRate.ToString()))
                {
                    // The unary plus leaves the value unchanged. With a modified stat of 0.25,
                    // each of the three drop rates gets +0.25.
                    dic.Add(EPlayerStats.forageDropRate.ToString(), +modifiedstats);
                }
                if (!dic.ContainsKey(EPlayerStats.wildCropDropRate.ToString()))
                {
                    dic.Add(EPlayerStats.wildCropDropRate.ToString(), +modifiedstats);
                }
                if (!dic.ContainsKey(EPlayerStats.vesselContentsDropRate.ToString()))
                {
                    dic.Add(EPlayerStats.vesselContentsDropRate.ToString(), +modifiedstats);
                }
                ApplyChangesTypeBuff(modifiedDuration, statusEffectsinstance, dic, playerOwner, isspellscrollIn);
                if (playerOwner.World.Side == EnumAppSide.Server)
                {
                    // Played only on the server, at volume 1 and pitch 1, audible within 16 blocks
                    // of the caster.
                    playerOwner.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, playerOwner.Pos.X, playerOwner.Pos.Y, playerOwner.Pos.Z, null, 1, 16, 1);//assetlocation, x, y, z, player, volume, range, pitch
                }
                RunParticlesForSpellTypeBuff(playerOwner, EParticleSpellEffects.neutralbuffeffect.ToString(), playerOwner.PlayerUID, Id.ToString());
                if (durationleftafterlogoutIn <= 0)
                {
                    ConsumeManaForSpell(playerOwner, Id, isspellscrollIn);
                }
            }
        }
        /// <summary>
        /// Returns true for every cancel reason, since nothing is applied or spent before
        /// OnCastStop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
