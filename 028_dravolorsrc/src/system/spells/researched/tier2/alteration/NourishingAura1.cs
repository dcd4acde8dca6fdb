/*
 * Defines a tier 2 light alteration buff that lowers the hungerrate stat for a timed duration. The
 * constructor reads every base number from the spell config. The start and step hooks do nothing,
 * so OnCastStop does all the work. It picks the target, builds a one-entry stat map and hands it
 * to ApplyChangesTypeBuff. Only a fresh cast also plays the completion sound and spends mana.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.tier2.alteration
{
    public class NourishingAura1 : SpellBase
    {
        public NourishingAura1() : base(ESpellNames.nourishingaura1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.alteration.ToString();
            ManaCost = DravoLor.configSpell.NOURISHINGAURA1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.NOURISHINGAURA1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.NOURISHINGAURA1_BASE_DURATION;
            Stats = DravoLor.configSpell.NOURISHINGAURA1_BASE_STATS;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            // School is alteration, so the path becomes
            // dravolor:sounds/effects/castcomplete-alteration.ogg; a school with another
            // name needs a sound file under that name.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Always false; holding the cast does nothing per tick.
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Non-player casters are ignored entirely: no buff, no sound and no mana cost.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;
                bool isRestoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent buffTarget = byPlayer;
                // A companion takes the buff only during a restore and only if it is the selected
                // entity; a fresh cast always buffs the caster.
                if (isRestoringExistingBuff && entitySel?.Entity is EntityCompanionRM companion)
                {
                    buffTarget = companion;
                }
                float durationToUse = GetEffectiveDuration(byPlayer, durationleftafterlogoutIn);
                float modifiedStats = GetModifiedStats(byPlayer, Id);
                // dic is an inherited map reused across casts, so it is emptied first and the
                // hunger entry below is the only one passed on.
                dic.Clear();
                if (!dic.ContainsKey(EPlayerStats.hungerrate.ToString()))
                {
                    // Negated so the buff lowers hunger: a modified stat of 0.2 is stored as -0.2.
                    dic.Add(EPlayerStats.hungerrate.ToString(), -modifiedStats);
                }
                // The last flag is true only on a fresh cast and false when restoring.
                ApplyChangesTypeBuff(durationToUse, StatusEffects, dic, buffTarget, isspellscrollIn, applyAsInfiniteIn, !isRestoringExistingBuff);
                if (!isRestoringExistingBuff && byPlayer.World.Side.IsServer())
                {
                    byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1f, 16, 1);
                }
                // Mana is charged only for a fresh cast, so restoring a buff costs nothing.
                if (!isRestoringExistingBuff)
                {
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
