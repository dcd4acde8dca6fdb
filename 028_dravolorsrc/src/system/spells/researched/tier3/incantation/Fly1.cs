/*
 * Casts the timed flight buff on the caster, or on a selected companion when an existing buff is
 * being restored. All work happens in OnCastStop. IsRestoringExistingBuff, judged from the
 * leftover duration passed in, decides whether this is a fresh cast or a restore.
 * GetEffectiveDuration picks the length, and ApplyChangesTypeBuff applies the effects through the
 * shared dic collection. Only a fresh cast plays the sound and spends mana.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace dravolor.src.system.spells.researched.tier3.incantation
{
    public class Fly1 : SpellBase
    {
        public Fly1() : base(ESpellNames.fly1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.incantation.ToString();

            ManaCost = DravoLor.configSpell.FLY1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.FLY1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.FLY1_BASE_DURATION;
            Stats = DravoLor.configSpell.FLY1_BASE_STATS;

            BuffType = EnumBuffType.buff;

            BuffDurationType = EnumBuffDurationType.timed;
            EffectsOtherClosePlayers = true;

            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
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

                // A restore redirects the buff to a companion only when the current entity
                // selection is an EntityCompanionRM; a fresh cast always targets the caster.
                bool restoring = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent companionTarget = plr;
                if (restoring && entitySel?.Entity is EntityCompanionRM ec)
                    companionTarget = ec;

                float effectiveDuration = GetEffectiveDuration(plr, durationleftafterlogoutIn);

                // dic is shared on the instance, so it is emptied here to keep entries from an
                // earlier cast out of this one.
                dic.Clear();
                // The last argument is true only for a fresh cast, which separates it from a
                // restore inside ApplyChangesTypeBuff.
                ApplyChangesTypeBuff(effectiveDuration, StatusEffects, dic, companionTarget, isspellscrollIn, applyAsInfiniteIn, !restoring);

                if (!restoring && plr.World.Side.IsServer())
                {
                    plr.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, plr.Pos.X, plr.Pos.Y, plr.Pos.Z);
                }

                // A restored buff costs no mana, so reapplying a saved buff is never charged
                // twice.
                if (!restoring)
                {
                    ConsumeManaForSpell(plr, Id, isspellscrollIn);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
