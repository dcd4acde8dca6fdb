/*
 * A timed light-essence buff whose effect comes only through StatusEffects, because the stat map
 * it passes on is empty. OnCastStop tells a fresh cast from a restore after logout and chooses the
 * buff target. It then applies the buff for the effective duration. Only on a fresh cast does it
 * play the success sound from the server and consume mana.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using dravolor.src.system.enums;
using dravolor.src.common.entity;
using Vintagestory.API.Common;

namespace dravolor.src.system.spells.researched.tier3.alteration;

public class ArcaneSight1 : SpellBase
{
    public ArcaneSight1() : base(ESpellNames.arcanesight1.ToString())
    {
        Tier = 3;
        EssenceType = ESpellEssenceType.light.ToString();
        School = ESpellSchool.alteration.ToString();
        ManaCost = DravoLor.configSpell.ARCANESIGHT1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.ARCANESIGHT1_BASE_CASTTIME;
        Duration = DravoLor.configSpell.ARCANESIGHT1_BASE_DURATION;
        Stats = DravoLor.configSpell.ARCANESIGHT1_BASE_STATS;
        BuffType = EnumBuffType.buff;
        BuffDurationType = EnumBuffDurationType.timed;
        EffectsOtherClosePlayers = true;
        RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();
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
            bool restoring = IsRestoringExistingBuff(durationleftafterlogoutIn);
            EntityAgent buffTarget = player;
            // Only a restore can redirect the buff to a selected companion; fresh casts always go
            // to the caster.
            if (restoring && entitySel?.Entity is EntityCompanionRM comp)
            {
                buffTarget = comp;
            }
            float effectiveDuration = GetEffectiveDuration(player, durationleftafterlogoutIn);
            float statValue = GetModifiedStats(player, Id);
            // Emptying dic keeps entries from an earlier cast from reaching ApplyChangesTypeBuff.
            // Since nothing is added, the buff has no stat entries.
            dic.Clear();
            // !restoring marks a new application; restores pass false.
            ApplyChangesTypeBuff(effectiveDuration, StatusEffects, dic, buffTarget, isspellscrollIn, applyAsInfiniteIn, !restoring);
            if (!restoring && player.World.Side.IsServer())
            {
                player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1.0f, 16.0f * 1);
            }
            // Mana is charged only when the buff is new, never when it is rebuilt from saved time.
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
