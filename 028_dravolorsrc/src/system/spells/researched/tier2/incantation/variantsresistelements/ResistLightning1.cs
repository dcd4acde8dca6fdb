/*
 * Grants a timed lightning resistance buff. Its cost, cast time, duration and stats come from the
 * spell config. The start and per-step callbacks do no work, and the effect happens in OnCastStop:
 * it selects a target, computes the duration, fills the cleared dic field through
 * ApplyChangesTypeBuff and, on a fresh cast, plays the completion sound and consumes mana.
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
    public class ResistLightning1 : SpellBase
    {
        /// <summary>
        /// The config values are read once at construction and not read again. The light essence
        /// matches the castinglightbufflightning particle effect.
        /// </summary>
        public ResistLightning1() : base(ESpellNames.resistlightning1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.Element = EnumMagicElement.lightning.ToString();
            this.ManaCost = DravoLor.configSpell.RESISTLIGHTNING1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.RESISTLIGHTNING1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.RESISTLIGHTNING1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.RESISTLIGHTNING1_BASE_STATS;
            this.BuffType = EnumBuffType.buff;
            this.BuffDurationType = EnumBuffDurationType.timed;
            this.EffectsOtherClosePlayers = true;
            this.ResearchableBySpellforge = false;
            this.RunParticlesCasting = EParticleSpellEffects.castinglightbufflightning.ToString();
            // School is incantation, so the asset path is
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
            // No branch handles non-player casters, so they get no buff, no sound and no cost.
            if (byEntity is EntityPlayer player)
            {
                // Restoration after login: reapplies the buff without playing sounds or consuming mana
                bool isRestore = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent targetEntity = player;
                // The target moves to a companion only when restoring and the selected entity is
                // one. Otherwise the player is buffed.
                if (isRestore && entitySel?.Entity is EntityCompanionRM comp) targetEntity = comp;
                // The player, not the target, is passed here, so a companion's duration also comes
                // from the player.
                float effectiveDuration = GetEffectiveDuration(player, durationleftafterlogoutIn);
                // This is an instance field reused across casts, so it is emptied before every
                // apply.
                this.dic.Clear();
                ApplyChangesTypeBuff(effectiveDuration, this.StatusEffects, this.dic, targetEntity, isspellscrollIn, applyAsInfiniteIn, !isRestore);

                if (!isRestore)
                {
                    // Only the server plays the sound, within a range of 16.
                    if (player.World.Side.IsServer()) player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
                }

                if (!isRestore)
                {
                    // Mana is spent after the buff has been applied, and unlike the sound this
                    // call is not restricted to the server.
                    ConsumeManaForSpell(player, this.Id, isspellscrollIn);
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Accepts every cancel, whatever the reason.
            return true;
        }
    }
}
