/*
 * Defines a tier 2 dark alteration buff that lowers the animalSeekingRange stat for a timed
 * duration. The constructor loads its cost, cast time, duration and strength from the spell
 * config. OnCastStart and OnCastStep do nothing, so the effect happens only when the cast stops.
 * OnCastStop picks the caster or, while restoring, a selected companion, and applies a one-entry
 * stat map through ApplyChangesTypeBuff. Only a fresh cast plays the sound and spends mana.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.tier2.alteration
{
    public class SilentSteps1 : SpellBase
    {
        public SilentSteps1() : base(ESpellNames.silentsteps1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.alteration.ToString();
            ManaCost = DravoLor.configSpell.SILENTSTEPS1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SILENTSTEPS1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.SILENTSTEPS1_BASE_DURATION;
            Stats = DravoLor.configSpell.SILENTSTEPS1_BASE_STATS;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            // For the alteration school this yields
            // dravolor:sounds/effects/castcomplete-alteration.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Always false; the held cast has no per-tick effect.
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Non-player casters get nothing and pay nothing.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;
                bool isRestoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent buffTarget = byPlayer;
                // Only a restore can redirect the buff, and only to a selected EntityCompanionRM.
                if (isRestoringExistingBuff && entitySel?.Entity is EntityCompanionRM companion)
                {
                    buffTarget = companion;
                }
                // Duration and stat are computed from the caster even when a companion is buffed.
                float durationToUse = GetEffectiveDuration(byPlayer, durationleftafterlogoutIn);
                float modifiedStats = GetModifiedStats(byPlayer, Id);
                // Emptied so entries from an earlier cast of any spell using this map are not
                // applied again.
                dic.Clear();
                if (!dic.ContainsKey(EPlayerStats.animalSeekingRange.ToString()))
                {
                    // Negated so the seeking range shrinks: a modified stat of 0.3 is stored as
                    // -0.3.
                    dic.Add(EPlayerStats.animalSeekingRange.ToString(), -modifiedStats);
                }
                // The last flag is true only for a fresh cast.
                ApplyChangesTypeBuff(durationToUse, StatusEffects, dic, buffTarget, isspellscrollIn, applyAsInfiniteIn, !isRestoringExistingBuff);
                if (!isRestoringExistingBuff && byPlayer.World.Side.IsServer())
                {
                    // A server-only sound at the caster with range 16, skipped when restoring.
                    byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1f, 16, 1);
                }
                if (!isRestoringExistingBuff)
                {
                    // Mana is charged only on a fresh cast, after the buff is applied.
                    ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
                }
            }
        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
