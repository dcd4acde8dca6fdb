/*
 * Defines a tier 2 neutral alteration buff that raises three drop-rate stats by the same amount
 * for a timed duration: foraging, wild crops and vessel contents. The constructor takes its values
 * from the spell config. OnCastStart and OnCastStep do nothing, so OnCastStop performs the whole
 * effect. It chooses the caster or, during a restore, a selected companion, fills the shared stat
 * map and applies it through ApplyChangesTypeBuff. Only a fresh cast plays the sound and charges
 * mana.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.tier2.alteration
{
    public class Plunder1 : SpellBase
    {
        public Plunder1() : base(ESpellNames.plunder1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.alteration.ToString();
            ManaCost = DravoLor.configSpell.PLUNDER1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.PLUNDER1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.PLUNDER1_BASE_DURATION;
            Stats = DravoLor.configSpell.PLUNDER1_BASE_STATS;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            // The base class reads this flag; the cast code below applies the buff to a single
            // target.
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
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
            // Only players cast this spell; any other entity leaves the method with no effect or
            // cost.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;
                bool isRestoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent buffTarget = byPlayer;
                // During a restore, a selected EntityCompanionRM gets the buff instead of the
                // player; otherwise, or with no selection, the caster does.
                if (isRestoringExistingBuff && entitySel?.Entity is EntityCompanionRM companion)
                {
                    buffTarget = companion;
                }
                float durationToUse = GetEffectiveDuration(byPlayer, durationleftafterlogoutIn);
                float modifiedStats = GetModifiedStats(byPlayer, Id);
                // Clearing the shared map drops entries left by an earlier cast, so only the three
                // drop rates below reach ApplyChangesTypeBuff.
                dic.Clear();
                if (!dic.ContainsKey(EPlayerStats.forageDropRate.ToString()))
                {
                    // All three rates get the same positive bonus: a modified stat of 0.25 adds
                    // 0.25 to each.
                    dic.Add(EPlayerStats.forageDropRate.ToString(), modifiedStats);
                }
                if (!dic.ContainsKey(EPlayerStats.wildCropDropRate.ToString()))
                {
                    dic.Add(EPlayerStats.wildCropDropRate.ToString(), modifiedStats);
                }
                if (!dic.ContainsKey(EPlayerStats.vesselContentsDropRate.ToString()))
                {
                    dic.Add(EPlayerStats.vesselContentsDropRate.ToString(), modifiedStats);
                }
                // The final flag is true only on a fresh cast, telling the base method this is not
                // a restore.
                ApplyChangesTypeBuff(durationToUse, StatusEffects, dic, buffTarget, isspellscrollIn, applyAsInfiniteIn, !isRestoringExistingBuff);
                if (!isRestoringExistingBuff && byPlayer.World.Side.IsServer())
                {
                    // Played only on the server, at the caster's position with range 16, and
                    // skipped when restoring, so a restored buff is silent.
                    byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1f, 16, 1);
                }
                if (!isRestoringExistingBuff)
                {
                    // Charged after the buff is applied, and only on a fresh cast.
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
