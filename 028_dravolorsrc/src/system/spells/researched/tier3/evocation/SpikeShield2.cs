/*
 * A timed shield buff that needs no per-step work: all of it happens when the cast stops.
 * OnCastStop picks the receiver and the duration, clears the shared dic, and hands both to
 * ApplyChangesTypeBuff. The cast sound and the mana charge apply only to a fresh cast. When a
 * saved buff is restored, durationleftafterlogoutIn marks it, no cost is taken and no sound plays.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier3.evocation;

public class SpikeShield2 : SpellBase
{
    public SpikeShield2() :
        base(ESpellNames.spikeshield2.ToString())
    {
        // Base values come from the spell config at construction, so config changes apply to
        // instances created afterwards.
        Tier = 3;
        EssenceType = ESpellEssenceType.neutral.ToString();
        School = ESpellSchool.evocation.ToString();
        ManaCost = DravoLor.configSpell.SPIKESHIELD2_BASE_MANACOST;
        CastTime = DravoLor.configSpell.SPIKESHIELD2_BASE_CASTTIME;
        Duration = DravoLor.configSpell.SPIKESHIELD2_BASE_DURATION;
        Damage = DravoLor.configSpell.SPIKESHIELD2_BASE_DAMAGE;
        BuffType = EnumBuffType.buff;
        BuffDurationType = EnumBuffDurationType.timed;
        // Marks the buff as one that may also reach other players nearby; the base class handles
        // that spread.
        EffectsOtherClosePlayers = true;
        RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
    }
    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
    }
    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection? entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        // Returns false on every step, so no per-step effect runs while the spell is held.
        return false;
    }
    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        if (byEntity is EntityPlayer player)
        {
            // The leftover duration passed in decides whether this call restores a saved buff or
            // applies a new one.
            bool restoringbuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
            EntityAgent? entityBuffReceiver = player;

            // A controlled companion receives the buff only on a restore and only if it is the
            // selected entity; a fresh cast always buffs the caster.
            if (restoringbuff && entitySel?.Entity is EntityCompanionRM mindcontroltarget) entityBuffReceiver = mindcontroltarget;

            // The effective duration is worked out from the caster and the leftover time, so a
            // restored buff can resume with its remaining time.
            var duration = GetEffectiveDuration(player, durationleftafterlogoutIn);
            var mod = GetModifiedStats(player, Id);

            // dic is cleared so that entries from an earlier cast don't reach this buff
            // application.
            dic.Clear();

            // The last argument is true only for fresh casts, which tells the buff code whether
            // this is a new application or a restore.
            ApplyChangesTypeBuff(duration, StatusEffects, dic, entityBuffReceiver, isspellscrollIn, applyAsInfiniteIn, !restoringbuff);

            // The success sound plays only on the server and only for a fresh cast, so a restore
            // stays silent.
            if (!restoringbuff && player.World.Side.IsServer())
            {
                player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
            }

            if (!restoringbuff)
            {
                // Mana is consumed only on a fresh cast, so restoring a saved buff is free.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }
    }
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        // Cancelling is always allowed and has no side effects.
        return true;
    }
}
