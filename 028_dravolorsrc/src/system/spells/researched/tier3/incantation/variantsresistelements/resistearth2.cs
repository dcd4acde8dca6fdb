/*
 * Implements the earth variant of the tier 3 resistance incantation, using neutral essence and a
 * timed buff that also reaches nearby players. The numbers come from the RESISTEARTH2 config
 * entries, and the spell is excluded from spellforge research. The start, step and cancel hooks
 * are empty; OnCastStop does the work. It branches on whether the call restores a post-logout
 * buff. A restore may redirect the buff to a just-spawned companion and skips sound and mana. A
 * fresh cast buffs the caster, plays the school's completion sound server-side and then consumes
 * mana.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace dravolor.src.system.spells.researched.tier3.incantation.variantsresistelements;

public class ResistEarth2 : SpellBase
{
    public ResistEarth2()
    : base(nameof(ESpellNames.resistearth2))
    {
        Tier = 3;
        
        // This is the only spell in this group with neutral essence; its particles below use the
        // neutral earth effect to match.
        EssenceType = ESpellEssenceType.neutral.ToString();
        
        School = nameof(ESpellSchool.incantation);

        Element = nameof(EnumMagicElement.earth);

        ManaCost = DravoLor.configSpell.RESISTEARTH2_BASE_MANACOST;
        
        CastTime = DravoLor.configSpell.RESISTEARTH2_BASE_CASTTIME;

        Duration = DravoLor.configSpell.RESISTEARTH2_BASE_DURATION;

        Stats = DravoLor.configSpell.RESISTEARTH2_BASE_STATS;

        BuffType = EnumBuffType.buff;

        BuffDurationType = EnumBuffDurationType.timed;

        EffectsOtherClosePlayers = true;

        // This variant opts out of spellforge research.
        ResearchableBySpellforge = false;

        RunParticlesCasting = nameof(EParticleSpellEffects.castingneutralbuffearth);
        
        // With School "incantation" the path becomes sounds/effects/castcomplete-incantation.ogg
        // in the mod's domain.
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
        // No work is done per step; false is returned every time.
        return false;
    }
    
    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel,
        EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        // The pattern match both filters out non-players and gives access to the player's world
        // and position.
        if (byEntity is EntityPlayer player)
        {
            bool isRestoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);

            EntityAgent targetEntity = player;
            
            // A companion receives the buff only on restore; on a fresh cast a selected companion
            // is ignored.
            if (isRestoringExistingBuff && entitySel?.Entity is EntityCompanionRM companionEntity)
            {
                // Moving buffs to a just spawned companions entity
                targetEntity = companionEntity;
            }

            // Even for a companion target, the duration is derived from the player.
            float effectiveDuration = GetEffectiveDuration(player, durationleftafterlogoutIn);

            // dic is shared base-class state, so it is reset before ApplyChangesTypeBuff fills it.
            dic.Clear();
        
            // The scroll flag and infinite flag are forwarded unchanged; the last argument reports
            // a fresh cast.
            ApplyChangesTypeBuff(effectiveDuration, StatusEffects, dic, targetEntity, isspellscrollIn, applyAsInfiniteIn, !isRestoringExistingBuff);

            // Audio visual effects
            if (!isRestoringExistingBuff && player.World.Side.IsServer())
            {
                // The completion sound is emitted only on the server, at the caster's position,
                // with a 16 block range.
                player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1f);
            }

            // Mana consumption - only on new buff casts
            if (!isRestoringExistingBuff)
            {
                // Restores skip this, so carrying a buff over a logout is free.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }
    }
    
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel,
        EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        // Returns true for any cancel reason, because no cast-time state exists to clean up.
        return true;
    }
}
