/*
 * Grants a timed nature resistance buff. Cost, cast time, duration and stats are all read from the
 * spell config. Starting a cast and each step do nothing, so OnCastStop carries the whole effect:
 * it resolves the target, gets the duration, applies the buff via the shared dic field and, unless
 * restoring, plays a sound and deducts mana.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System.Runtime.CompilerServices;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;


namespace dravolor.src.system.spells.researched.tier2.incantation.variantsresistelements
{
    public class ResistNature1 : SpellBase
    {
        /// <summary>
        /// The config values are read once here, so later config changes are not seen by this
        /// instance. The light essence matches the castinglightbuffnature particle effect.
        /// </summary>
        public ResistNature1() : base(ESpellNames.resistnature1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.Element = EnumMagicElement.nature.ToString();
            this.ManaCost = DravoLor.configSpell.RESISTNATURE1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.RESISTNATURE1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.RESISTNATURE1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.RESISTNATURE1_BASE_STATS;
            this.BuffType = EnumBuffType.buff;
            this.BuffDurationType = EnumBuffDurationType.timed;
            this.EffectsOtherClosePlayers = true;
            this.ResearchableBySpellforge = false;
            this.RunParticlesCasting = EParticleSpellEffects.castinglightbuffnature.ToString();
            // Because School is incantation, this points at
            // dravolor:sounds/effects/castcomplete-incantation.ogg.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"dravolor:sounds/effects/castcomplete-{this.School.ToLower()}.ogg");
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Non-player casters reach no code here and are left unaffected.
            if (byEntity is EntityPlayer player)
            {
                // Restoration after login: reapplies the buff without playing sounds or consuming mana
                bool isRestore = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent targetEntity = player;
                // Retargeting happens only on a restore. A fresh cast with a companion selected
                // still buffs the caster.
                if (isRestore && entitySel?.Entity is EntityCompanionRM comp) targetEntity = comp;
                // The duration is taken from the player even when the companion receives the buff.
                float effectiveDuration = GetEffectiveDuration(player, durationleftafterlogoutIn);
                // The dictionary is shared across casts of this instance, so it is cleared to keep
                // earlier entries out of this apply.
                this.dic.Clear();
                ApplyChangesTypeBuff(effectiveDuration, this.StatusEffects, this.dic, targetEntity, isspellscrollIn, applyAsInfiniteIn, !isRestore);

                if (!isRestore)
                {
                    // The sound is played by the server alone, within a range of 16.
                    if (player.World.Side.IsServer()) player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
                }

                if (!isRestore)
                {
                    // This runs on whichever side calls it and comes after the buff is applied.
                    ConsumeManaForSpell(player, this.Id, isspellscrollIn);
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Every cancel request returns true, whatever the reason.
            return true;
        }
    }
}
