/*
 * Applies a timed water resistance buff, all in OnCastStop; the start and step hooks are empty.
 * The remaining time passed in decides whether the call restores an existing buff. Restores may go
 * to a selected companion and are silent and free. Fresh casts buff the caster, play the
 * incantation completion sound from the server and then consume mana. The base class applies the
 * buff using the shared dic.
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
    public class ResistWater2 : SpellBase
    {
        /// <summary>
        /// Unlike the lightning and nature variants, this one uses the neutral essence and its own
        /// particle effect; all numbers come from the config.
        /// </summary>
        public ResistWater2() : base(ESpellNames.resistwater2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.incantation.ToString();
            Element = EnumMagicElement.water.ToString();
            ManaCost = DravoLor.configSpell.RESISTWATER2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.RESISTWATER2_BASE_CASTTIME;
            Duration = DravoLor.configSpell.RESISTWATER2_BASE_DURATION;
            Stats = DravoLor.configSpell.RESISTWATER2_BASE_STATS;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            EffectsOtherClosePlayers = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuffwater.ToString();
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
            if (byEntity is EntityPlayer player)
            {
                bool isRestoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
                // The caster is the default target and stays so unless a restore has a companion
                // selected.
                EntityAgent buffTarget = player;

                if (isRestoringExistingBuff && entitySel?.Entity is EntityCompanionRM targetCompanion)
                {
                    buffTarget = targetCompanion;
                }

                // The duration is computed from the caster and the passed remaining time, not
                // taken straight from Duration.
                float effectiveDurationIn = GetEffectiveDuration(player, durationleftafterlogoutIn);
                // Clearing the shared dic first keeps values from a previous cast of this spell
                // out of this application.
                dic.Clear();
                ApplyChangesTypeBuff(effectiveDurationIn, StatusEffects, dic, buffTarget, isspellscrollIn, applyAsInfiniteIn, !isRestoringExistingBuff);

                if (!isRestoringExistingBuff && player.World.Side.IsServer())
                {
                    // Pitch 1, range 16, volume 1, played at the caster's position.
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1f);
                }

                if (!isRestoringExistingBuff)
                {
                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Every cancel is accepted; nothing has been applied or charged yet.
            return true;
        }
    }
}
