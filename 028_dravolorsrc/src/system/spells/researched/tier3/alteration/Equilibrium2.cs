/*
 * A timed neutral-essence buff with no direct stat changes: dic is emptied, so only StatusEffects
 * carry the effect. OnCastStop uses the leftover duration to tell a fresh cast from a restore
 * after logout. On a restore it sends the buff to a selected companion if there is one, and it
 * applies the buff for the effective duration. Mana and the success sound apply only to fresh
 * casts.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using dravolor.src.system.enums;
using dravolor.src.common.entity;
using Vintagestory.API.Common;

namespace dravolor.src.system.spells.researched.tier3.alteration;

public class Equilibrium2 : SpellBase
{
    public Equilibrium2() : base(ESpellNames.equilibrium2.ToString())
    {
        Tier = 3;
        EssenceType = ESpellEssenceType.neutral.ToString();
        School = ESpellSchool.alteration.ToString();
        ManaCost = DravoLor.configSpell.EQUILIBRIUM2_BASE_MANACOST;
        CastTime = DravoLor.configSpell.EQUILIBRIUM2_BASE_CASTTIME;
        Duration = DravoLor.configSpell.EQUILIBRIUM2_BASE_DURATION;
        Stats = DravoLor.configSpell.EQUILIBRIUM2_BASE_STATS;
        BuffType = EnumBuffType.buff;
        BuffDurationType = EnumBuffDurationType.timed;
        EffectsOtherClosePlayers = true;
        RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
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
            // Whether the buff is being restored depends only on durationleftafterlogoutIn, not on
            // what is selected.
            bool restoring = IsRestoringExistingBuff(durationleftafterlogoutIn);
            EntityAgent buffTarget = player;
            if (restoring && entitySel?.Entity is EntityCompanionRM comp)
            {
                buffTarget = comp;
            }
            // The effective duration is worked out from the caster even when a companion receives
            // the buff.
            float effectiveDuration = GetEffectiveDuration(player, durationleftafterlogoutIn);
            dic.Clear();
            // The map is empty here, and the last argument is true only for a fresh cast.
            ApplyChangesTypeBuff(effectiveDuration, StatusEffects, dic, buffTarget, isspellscrollIn, applyAsInfiniteIn, !restoring);
            if (!restoring && player.World.Side.IsServer())
            {
                // The sound plays from the server at the caster's position and carries 16 blocks.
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
