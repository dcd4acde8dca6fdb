/*
 * A timed light-essence buff that lowers both armour durability loss and how much armour slows
 * walking, each by Stats. OnCastStop first decides whether this is a fresh cast or a buff restored
 * after logout. It picks the caster, or on a restore a selected companion, as the target. It then
 * fills the shared dic and hands it, with StatusEffects, to ApplyChangesTypeBuff. Only fresh casts
 * play the success sound and cost mana.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using dravolor.src.system.enums;
using dravolor.src.common.entity;
using Vintagestory.API.Common;

namespace dravolor.src.system.spells.researched.tier3.alteration;

public class Agility2 : SpellBase
{
    public Agility2() : base(ESpellNames.agility2.ToString())
    {
        Tier = 3;
        EssenceType = ESpellEssenceType.light.ToString();
        School = ESpellSchool.alteration.ToString();
        ManaCost = DravoLor.configSpell.AGILITY2_BASE_MANACOST;
        CastTime = DravoLor.configSpell.AGILITY2_BASE_CASTTIME;
        Duration = DravoLor.configSpell.AGILITY2_BASE_DURATION;
        Stats = DravoLor.configSpell.AGILITY2_BASE_STATS;
        BuffType = EnumBuffType.buff;
        BuffDurationType = EnumBuffDurationType.timed;
        EffectsOtherClosePlayers = true;
        RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"{DravoLor.MODID}:sounds/effects/castcomplete-{School.ToLower()}.ogg");
    }

    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
    }

    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) => false;

    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        if (byEntity is EntityPlayer player)
        {
            // Restore versus fresh cast is decided from the leftover duration alone. A restore
            // skips the sound and the mana, so logging back in costs nothing.
            bool restoring = IsRestoringExistingBuff(durationleftafterlogoutIn);
            EntityAgent buffTarget = player;
            // A companion becomes the target only on a restore. A fresh cast always buffs the
            // caster, even when a companion is selected.
            if (restoring && entitySel?.Entity is EntityCompanionRM comp)
            {
                buffTarget = comp;
            }
            float effectiveDuration = GetEffectiveDuration(player, durationleftafterlogoutIn);
            // dic is shared with the base class and reused across casts, so it is emptied before
            // being filled.
            dic.Clear();
            if (!dic.ContainsKey(EPlayerStats.armorDurabilityLoss.ToString()))
            {
                // Both stats take the negated Stats value; for example, Stats 0.2 puts -0.2 on
                // each.
                dic.Add(EPlayerStats.armorDurabilityLoss.ToString(), -Stats);
            }
            if (!dic.ContainsKey(EPlayerStats.armorWalkSpeedAffectedness.ToString()))
            {
                dic.Add(EPlayerStats.armorWalkSpeedAffectedness.ToString(), -Stats);
            }
            // The final argument is true only for a fresh cast.
            ApplyChangesTypeBuff(effectiveDuration, StatusEffects, dic, buffTarget, isspellscrollIn, applyAsInfiniteIn, !restoring);
            if (!restoring && player.World.Side.IsServer())
            {
                player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1.0f, 16.0f * 1);
            }
            if (!restoring)
            {
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }
    }

    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return true;
    }
}
