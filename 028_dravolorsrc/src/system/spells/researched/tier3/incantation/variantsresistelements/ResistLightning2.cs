/*
 * Applies a timed lightning resistance buff when the cast is released. All the work is in
 * OnCastStop: it tells a fresh cast apart from the restoring of a buff whose remaining time is
 * passed in, picks the target, and has the base class apply the buff through the shared dic. Only
 * a fresh cast plays the completion sound and takes mana. Start and step do nothing, so a
 * cancelled cast has applied nothing and cost nothing.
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
    public class ResistLightning2 : SpellBase
    {
        public ResistLightning2() : base(ESpellNames.resistlightning2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.incantation.ToString();
            Element = EnumMagicElement.lightning.ToString();
            ManaCost = DravoLor.configSpell.RESISTLIGHTNING2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.RESISTLIGHTNING2_BASE_CASTTIME;
            Duration = DravoLor.configSpell.RESISTLIGHTNING2_BASE_DURATION;
            Stats = DravoLor.configSpell.RESISTLIGHTNING2_BASE_STATS;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            EffectsOtherClosePlayers = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightbufflightning.ToString();
            // School is incantation here, so this resolves to MODID +
            // ":sounds/effects/castcomplete-incantation.ogg", the same file used by every
            // incantation spell built this way.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }


        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }


        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }


        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Non-player casters get no buff and pay no mana.
            if (byEntity is EntityPlayer player)
            {
                bool isRestoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent buffTarget = player;

                // A selected companion becomes the target only on a restore; a fresh cast always
                // buffs the caster, even with a companion under the crosshair.
                if (isRestoringExistingBuff && entitySel?.Entity is EntityCompanionRM targetCompanion)
                {
                    buffTarget = targetCompanion;
                }

                float effectiveDurationIn = GetEffectiveDuration(player, durationleftafterlogoutIn);
                // dic is a field kept between calls; clearing it first stops entries from an
                // earlier cast leaking into this one.
                dic.Clear();
                ApplyChangesTypeBuff(effectiveDurationIn, StatusEffects, dic, buffTarget, isspellscrollIn, applyAsInfiniteIn, !isRestoringExistingBuff);

                // The sound plays from the server only, and never on restores, so bringing a buff
                // back stays silent.
                if (!isRestoringExistingBuff && player.World.Side.IsServer())
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1f);
                }

                if (!isRestoringExistingBuff)
                {
                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                }
            }
        }

        /// <summary>
        /// Accepts every cancel reason; no rollback is needed because nothing before OnCastStop
        /// changes the caster.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
