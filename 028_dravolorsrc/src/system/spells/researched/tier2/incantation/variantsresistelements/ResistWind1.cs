/*
 * Grants a timed wind resistance buff. Its cost, cast time, duration and stats are read from the
 * spell config. The start and per-step callbacks do nothing, so OnCastStop performs the whole
 * cast: it chooses a target, computes the duration, applies the buff through the shared dic field
 * and, unless restoring, plays a sound and spends mana.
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
    public class ResistWind1 : SpellBase
    {
        /// <summary>
        /// The config values are read once when the instance is built and kept from then on. The
        /// dark essence pairs with the castingdarkbuffwind particle effect.
        /// </summary>
        public ResistWind1() : base(ESpellNames.resistwind1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.Element = EnumMagicElement.wind.ToString();
            this.ManaCost = DravoLor.configSpell.RESISTWIND1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.RESISTWIND1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.RESISTWIND1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.RESISTWIND1_BASE_STATS;
            this.BuffType = EnumBuffType.buff;
            this.BuffDurationType = EnumBuffDurationType.timed;
            this.EffectsOtherClosePlayers = true;
            this.ResearchableBySpellforge = false;
            this.RunParticlesCasting = EParticleSpellEffects.castingdarkbuffwind.ToString();
            // School is incantation, giving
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
            // Casters that are not players get no buff, no sound and no mana deduction.
            if (byEntity is EntityPlayer player)
            {
                // Restoration after login: reapplies the buff without playing sounds or consuming mana
                bool isRestore = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent targetEntity = player;
                // Only a restore can redirect the buff to a selected companion. A fresh cast
                // always targets the player.
                if (isRestore && entitySel?.Entity is EntityCompanionRM comp) targetEntity = comp;
                // The player is passed even when the companion is the target, so the duration
                // always comes from the player.
                float effectiveDuration = GetEffectiveDuration(player, durationleftafterlogoutIn);
                // This instance field carries over between casts, so it is cleared before being
                // handed to the apply call.
                this.dic.Clear();
                ApplyChangesTypeBuff(effectiveDuration, this.StatusEffects, this.dic, targetEntity, isspellscrollIn, applyAsInfiniteIn, !isRestore);

                if (!isRestore)
                {
                    // The sound plays only on the server, heard within a range of 16.
                    if (player.World.Side.IsServer()) player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
                }

                if (!isRestore)
                {
                    // Mana is deducted after the buff is applied, on whichever side runs this.
                    ConsumeManaForSpell(player, this.Id, isspellscrollIn);
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Accepts any cancel, whatever the reason.
            return true;
        }
    }
}
