/*
 * Applies a timed, dark-essence alteration buff when a cast finishes, and does nothing while the
 * cast is in progress. The constructor fills the SpellBase properties from this spell's
 * configuration entries. OnCastStop then picks the target, works out the duration and passes the
 * shared dic and StatusEffects to ApplyChangesTypeBuff. Sound and the mana charge follow only for
 * a fresh cast, never when a buff is being restored.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.common.entity;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class SoaringLeap1 : SpellBase
    {
        public SoaringLeap1() : base(ESpellNames.soaringleap1.ToString())
        {
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.SOARINGLEAP1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.SOARINGLEAP1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.SOARINGLEAP1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.SOARINGLEAP1_BASE_STATS;
            this.BuffType = EnumBuffType.buff;
            this.BuffDurationType = EnumBuffDurationType.timed;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            // The path is built from School, so the alteration school gives
            // "dravolor:sounds/effects/castcomplete-alteration.ogg"; changing School changes
            // which file plays.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false; //false = Finish spell
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // A caster that is not a player falls through, so no buff is applied, no sound plays
            // and no mana is spent.
            if (byEntity is EntityPlayer)
            {
                var byPlayer = (EntityPlayer)byEntity;

                // This flag drives three later choices: whether a companion can be the target,
                // whether the sound plays, and whether mana is charged. Its negation is also the
                // last argument to ApplyChangesTypeBuff.
                bool isRestoring = IsRestoringExistingBuff(durationleftafterlogoutIn);

                EntityAgent targetEntityOrPlayer = byPlayer;

                //Check for Companion Glyphs
                if (isRestoring && entitySel?.Entity is EntityCompanionRM companionEntity)
                {
                    targetEntityOrPlayer = companionEntity;
                }

                float durationModified = GetEffectiveDuration(byPlayer, durationleftafterlogoutIn);

                // dic is a member that is reused across casts, so clearing it keeps an earlier
                // cast's entries out of this buff; nothing is added to it before it is passed on.
                dic.Clear();

                ApplyChangesTypeBuff(durationModified, StatusEffects, dic, targetEntityOrPlayer, isspellscrollIn, applyAsInfiniteIn, !isRestoring);

                // The sound plays only on the server side and only on a fresh cast, so a restored
                // buff comes back silently.
                if (!isRestoring && byPlayer.World.Side.IsServer())
                {
                    byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1.00f, 16.00f, 1.00f);
                }

                if (!isRestoring)
                {
                    // Mana is taken after the buff is applied, and never on a restore, so
                    // reapplying a saved buff costs the caster nothing.
                    ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true; //true = cancel spell
        }
    }
}
