/*
 * Defines a tier 3 dark incantation whose effect is a timed buff applied when the cast finishes.
 * The start, step and cancel hooks do nothing, so all of the spell's work runs in OnCastStop. That
 * method first asks the base class whether the call restores a buff left over after logout. The
 * answer sets three things: who receives the buff, whether the completion sound plays, and whether
 * mana is spent. Cost, cast time, duration and stats are read from the shared spell config, and
 * the spell is marked as also reaching other close players.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace dravolor.src.system.spells.researched.tier3.incantation;

public class WhisperingVoid1 : SpellBase
{
    public WhisperingVoid1()
    : base(nameof(ESpellNames.whisperingvoid1))
    {
        Tier = 3;
        
        EssenceType = ESpellEssenceType.dark.ToString();
        
        School = nameof(ESpellSchool.incantation);

        ManaCost = DravoLor.configSpell.WHISPERINGVOID1_BASE_MANACOST;
        
        CastTime = DravoLor.configSpell.WHISPERINGVOID1_BASE_CASTTIME;

        Duration = DravoLor.configSpell.WHISPERINGVOID1_BASE_DURATION;

        Stats = DravoLor.configSpell.WHISPERINGVOID1_BASE_STATS;

        BuffType = EnumBuffType.buff;

        BuffDurationType = EnumBuffDurationType.timed;

        EffectsOtherClosePlayers = true;

        RunParticlesCasting = nameof(EParticleSpellEffects.castingdarkbuff);
        
        // School is "incantation", so this resolves to sounds/effects/castcomplete-incantation.ogg
        // in the mod's domain.
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"{DravoLor.MOD_ID}:sounds/effects/castcomplete-{School.ToLower()}.ogg");
    }

    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel,
        EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        // Nothing happens when the cast begins; the buff is applied only once the cast stops.
        return;
    }
    
    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel,
        EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return false;
    }
    
    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel,
        EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        // Only players cast this spell; for any other entity the call returns without any effect.
        if (byEntity is EntityPlayer player)
        {
            bool isRestoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);

            EntityAgent targetEntity = player;
            
            // A restore whose selection is not a companion falls through and buffs the player
            // again. A fresh cast always targets the player, even when a companion is selected.
            if (isRestoringExistingBuff && entitySel?.Entity is EntityCompanionRM companionEntity)
            {
                // Moving buffs to a just spawned companions entity
                targetEntity = companionEntity;
            }

            // The duration is always worked out from the player, even when the companion receives
            // the buff.
            float effectiveDuration = GetEffectiveDuration(player, durationleftafterlogoutIn);

            // dic is a base-class field shared across calls; clearing it first keeps entries from
            // an earlier cast out of this one.
            dic.Clear();
        
            // The last argument is true only for a fresh cast, so the base method can tell a new
            // buff from a restored one.
            ApplyChangesTypeBuff(effectiveDuration, StatusEffects, dic, targetEntity, isspellscrollIn, applyAsInfiniteIn, !isRestoringExistingBuff);

            // Audio visual effects
            if (!isRestoringExistingBuff && player.World.Side.IsServer())
            {
                // Plays at the caster's position with pitch 1, a range of 16 blocks and volume 1.
                player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1f);
            }

            // Mana consumption - only on new buff casts
            if (!isRestoringExistingBuff)
            {
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }
    }
    
    /// <summary>
    /// Every cancel reason is accepted, and nothing is undone because no work was done before the
    /// stop.
    /// </summary>
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel,
        EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return true;
    }
}
