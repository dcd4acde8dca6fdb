/*
 * Applies a timed nature resistance buff in OnCastStop; starting and stepping the cast do nothing.
 * Each call is either a fresh cast or a restore, judged from the remaining time passed in. A fresh
 * cast buffs the caster, plays a sound and charges mana, while a restore may target a selected
 * companion and does neither of the other two. The base class applies the buff through the shared
 * dic, which is cleared before each use.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.tier3.incantation.variantsresistelements
{
    public class ResistNature2 : SpellBase
    {
        /// <summary>
        /// Mana, cast time, duration and strength all come from the spell configuration, read once
        /// when the spell object is built.
        /// </summary>
        public ResistNature2() : base(ESpellNames.resistnature2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.incantation.ToString();
            Element = EnumMagicElement.nature.ToString();
            ManaCost = DravoLor.configSpell.RESISTNATURE2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.RESISTNATURE2_BASE_CASTTIME;
            Duration = DravoLor.configSpell.RESISTNATURE2_BASE_DURATION;
            Stats = DravoLor.configSpell.RESISTNATURE2_BASE_STATS;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            EffectsOtherClosePlayers = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightbuffnature.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }


        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }


        /// <summary>
        /// No per-tick effect; the buff lands only when the cast stops.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }


        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer player)
            {
                bool isRestoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent buffTarget = player;

                if (isRestoringExistingBuff && entitySel?.Entity is EntityCompanionRM targetCompanion)
                {
                    buffTarget = targetCompanion;
                }

                float effectiveDurationIn = GetEffectiveDuration(player, durationleftafterlogoutIn);
                dic.Clear();
                // The final argument is true for a fresh cast and false for a restore, the same
                // split that gates the sound and the mana below.
                ApplyChangesTypeBuff(effectiveDurationIn, StatusEffects, dic, buffTarget, isspellscrollIn, applyAsInfiniteIn, !isRestoringExistingBuff);

                if (!isRestoringExistingBuff && player.World.Side.IsServer())
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1f);
                }

                // Charging only fresh casts keeps a restored buff from costing mana a second time;
                // mana is taken after the buff is applied.
                if (!isRestoringExistingBuff)
                {
                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                }
            }
        }

        /// <summary>
        /// Returns true whatever the reason, since there is no buff or mana change yet to undo.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
