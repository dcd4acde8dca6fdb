/*
 * Casts the timed elemental resistance buff on the caster, or on a selected companion when an
 * existing buff is restored. The flow matches the other timed buffs. IsRestoringExistingBuff,
 * judged from the leftover duration passed in, chooses fresh cast or restore. GetEffectiveDuration
 * sets the length, and ApplyChangesTypeBuff applies StatusEffects through the shared dic
 * collection. Only a fresh cast plays the cast sound and consumes mana.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using dravolor.src.system.enums;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using dravolor.src.common.entity;

namespace dravolor.src.system.spells.researched.tier3.incantation
{
    public class ResistElements2 : SpellBase
    {
        public ResistElements2() : base(ESpellNames.resistelements2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.incantation.ToString();
            // The base element is none, while HasElementalVariants is set below, so the spell
            // itself carries no element.
            Element = EnumMagicElement.none.ToString();  

            ManaCost = DravoLor.configSpell.RESISTELEMENTS2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.RESISTELEMENTS2_BASE_CASTTIME;
            Duration = DravoLor.configSpell.RESISTELEMENTS2_BASE_DURATION;
            Stats = DravoLor.configSpell.RESISTELEMENTS2_BASE_STATS;
 
            BuffType = EnumBuffType.buff;

            BuffDurationType = EnumBuffDurationType.timed;
            EffectsOtherClosePlayers = true;
            HasElementalVariants = true;

            RunParticlesCasting = EParticleSpellEffects.castingneutralbuffrust.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }
        /// <summary>
        /// Returns false on every call and draws no preview; the buff needs no aimed target.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer plr = (EntityPlayer)byEntity;

                // Only a restore can move the buff to a selected EntityCompanionRM; a fresh cast
                // always applies to the caster.
                bool restoring = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent companionTarget = plr;
                if (restoring && entitySel?.Entity is EntityCompanionRM ec)
                    companionTarget = ec;

                float effectiveDuration = GetEffectiveDuration(plr, durationleftafterlogoutIn);

                // dic belongs to the instance and is reused across casts, so it is cleared before
                // each apply.
                dic.Clear();
                ApplyChangesTypeBuff(effectiveDuration, StatusEffects, dic, companionTarget, isspellscrollIn, applyAsInfiniteIn, !restoring);

                // The sound is skipped on restore so a reapplied buff stays silent, and it plays
                // only on the server.
                if (!restoring && plr.World.Side.IsServer())
                {
                    plr.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, plr.Pos.X, plr.Pos.Y, plr.Pos.Z);
                }

                // Mana is charged only for a fresh cast, never for a restore.
                if (!restoring)
                {
                    ConsumeManaForSpell(plr, Id, isspellscrollIn);
                }
            }
        }

        /// <summary>
        /// Always allows cancelling.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
