/*
 * Defines a tier 2 light alteration buff that raises four ranged-combat stats by one shared value
 * for a timed duration: bow drawing strength, ranged damage, speed and accuracy. The constructor
 * reads its base values from config. The start and step hooks are empty, so OnCastStop does the
 * work. It resolves the target (the caster, or a selected companion when restoring), fills the
 * shared stat map and applies it through ApplyChangesTypeBuff. A fresh cast then plays the
 * completion sound and spends mana.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.tier2.alteration
{
    public class Rapidshot1 : SpellBase
    {
        public Rapidshot1() : base(ESpellNames.rapidshot1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.alteration.ToString();
            ManaCost = DravoLor.configSpell.RAPIDSHOT1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.RAPIDSHOT1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.RAPIDSHOT1_BASE_DURATION;
            Stats = DravoLor.configSpell.RAPIDSHOT1_BASE_STATS;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            // With the alteration school this resolves to
            // dravolor:sounds/effects/castcomplete-alteration.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Always false; nothing happens while the cast is held.
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Only a player caster gets any effect; other entities fall through with no buff and
            // no cost.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;
                bool isRestoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent buffTarget = byPlayer;
                // The companion replaces the player as target only while restoring and only when
                // it is the selected entity.
                if (isRestoringExistingBuff && entitySel?.Entity is EntityCompanionRM companion)
                {
                    buffTarget = companion;
                }
                // Both values come from the base class and are computed for the player, even when
                // the companion receives the buff.
                float durationToUse = GetEffectiveDuration(byPlayer, durationleftafterlogoutIn);
                float modifiedStats = GetModifiedStats(byPlayer, Id);
                // The inherited map is shared between casts, so it is emptied before the four
                // entries are added.
                dic.Clear();
                if (!dic.ContainsKey(EPlayerStats.bowDrawingStrength.ToString()))
                {
                    // Each of the four stats gets the same value with no further scaling: with a
                    // modified stat of 0.1, each rises by 0.1.
                    dic.Add(EPlayerStats.bowDrawingStrength.ToString(), modifiedStats);
                }
                if (!dic.ContainsKey(EPlayerStats.rangedWeaponsDamage.ToString()))
                {
                    dic.Add(EPlayerStats.rangedWeaponsDamage.ToString(), modifiedStats);
                }
                if (!dic.ContainsKey(EPlayerStats.rangedWeaponsSpeed.ToString()))
                {
                    dic.Add(EPlayerStats.rangedWeaponsSpeed.ToString(), modifiedStats);
                }
                if (!dic.ContainsKey(EPlayerStats.rangedWeaponsAcc.ToString()))
                {
                    dic.Add(EPlayerStats.rangedWeaponsAcc.ToString(), modifiedStats);
                }
                // The last flag is true on a fresh cast and false when restoring a buff.
                ApplyChangesTypeBuff(durationToUse, StatusEffects, dic, buffTarget, isspellscrollIn, applyAsInfiniteIn, !isRestoringExistingBuff);
                if (!isRestoringExistingBuff && byPlayer.World.Side.IsServer())
                {
                    // The sound plays only on the server, at the caster with range 16, and never
                    // during a restore.
                    byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1f, 16, 1);
                }
                if (!isRestoringExistingBuff)
                {
                    // Mana is spent last and only for a fresh cast; a restore is free.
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
