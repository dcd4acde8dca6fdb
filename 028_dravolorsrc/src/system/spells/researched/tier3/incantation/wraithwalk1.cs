/*
 * Sets up a tier 3 dark incantation that grants a timed buff on cast completion, with its tuning
 * values taken from the spell config. OnCastStart, OnCastStep and OnCastCancel are no-ops, which
 * leaves OnCastStop as the single place where the effect happens. That method decides whether it
 * is restoring a buff carried past logout or handling a fresh cast. A restore can move the buff
 * onto a just-summoned companion and skips the sound and the mana cost. A fresh cast buffs the
 * player and, as the constructor flag states, other players close by.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace dravolor.src.system.spells.researched.tier3.incantation;

public class WraithWalk1 : SpellBase
{
    public WraithWalk1()
    : base(nameof(ESpellNames.wraithwalk1))
    {
        Tier = 3;
        
        EssenceType = ESpellEssenceType.dark.ToString();
        
        School = nameof(ESpellSchool.incantation);

        ManaCost = DravoLor.configSpell.WRAITHWALK1_BASE_MANACOST;
        
        CastTime = DravoLor.configSpell.WRAITHWALK1_BASE_CASTTIME;

        Duration = DravoLor.configSpell.WRAITHWALK1_BASE_DURATION;

        Stats = DravoLor.configSpell.WRAITHWALK1_BASE_STATS;

        BuffType = EnumBuffType.buff;

        BuffDurationType = EnumBuffDurationType.timed;

        EffectsOtherClosePlayers = true;

        RunParticlesCasting = nameof(EParticleSpellEffects.castingdarkbuff);
        
        // The file name is built from School, so it ends in castcomplete-incantation.ogg; ToLower
        // keeps the path lowercase whatever the school's spelling.
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"{DravoLor.MOD_ID}:sounds/effects/castcomplete-{School.ToLower()}.ogg");
    }

    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel,
        EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return;
    }
    
    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel,
        EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        // Returns false on every step and does no per-tick work.
        return false;
    }
    
    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel,
        EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        // Non-player casters are ignored entirely; nothing below runs for them.
        if (byEntity is EntityPlayer player)
        {
            // All later branching hangs on this one result computed from
            // durationleftafterlogoutIn.
            bool isRestoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);

            EntityAgent targetEntity = player;
            
            // The companion is chosen only when both conditions hold; otherwise the player stays
            // the target.
            if (isRestoringExistingBuff && entitySel?.Entity is EntityCompanionRM companionEntity)
            {
                // Moving buffs to a just spawned companions entity
                targetEntity = companionEntity;
            }

            // Computed from the caster even when the buff is being moved to a companion.
            float effectiveDuration = GetEffectiveDuration(player, durationleftafterlogoutIn);

            // The base-class dic is reused between casts, so it is emptied before being filled
            // again.
            dic.Clear();
        
            // !isRestoringExistingBuff marks the application as a new cast; applyAsInfiniteIn
            // defaults to false when the caller omits it.
            ApplyChangesTypeBuff(effectiveDuration, StatusEffects, dic, targetEntity, isspellscrollIn, applyAsInfiniteIn, !isRestoringExistingBuff);

            // Audio visual effects
            if (!isRestoringExistingBuff && player.World.Side.IsServer())
            {
                // The sound is sent from the server only; it plays at the caster's position with a
                // 16 block range.
                player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1f);
            }

            // Mana consumption - only on new buff casts
            if (!isRestoringExistingBuff)
            {
                // isspellscrollIn is passed through here as well as to the buff application above.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }
    }
    
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel,
        EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        // Accepts any cancel reason without cleanup, since nothing is started before OnCastStop.
        return true;
    }
}
