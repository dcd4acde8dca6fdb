/*
 * Provides the second arcane variant of the element resistance incantation: a tier 3,
 * dark-essence, timed buff. Unlike the base spells, it names its element and turns off spellforge
 * research. Casting does nothing until OnCastStop. That method checks whether it is restoring a
 * buff after logout, picks the player or a newly spawned companion as the target, clears the
 * shared dic, and hands everything to ApplyChangesTypeBuff. Only a fresh cast then plays the
 * incantation completion sound on the server and spends mana, so a restore costs the player
 * nothing.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace dravolor.src.system.spells.researched.tier3.incantation.variantsresistelements;

public class ResistArcane2 : SpellBase
{
    public ResistArcane2()
    : base(nameof(ESpellNames.resistarcane2))
    {
        Tier = 3;
        
        EssenceType = ESpellEssenceType.dark.ToString();
        
        School = nameof(ESpellSchool.incantation);

        // The element is stored as its enum name, "arcane", matching the arcane-flavoured casting
        // particles set below.
        Element = nameof(EnumMagicElement.arcane);

        ManaCost = DravoLor.configSpell.RESISTARCANE2_BASE_MANACOST;
        
        CastTime = DravoLor.configSpell.RESISTARCANE2_BASE_CASTTIME;

        Duration = DravoLor.configSpell.RESISTARCANE2_BASE_DURATION;

        Stats = DravoLor.configSpell.RESISTARCANE2_BASE_STATS;

        BuffType = EnumBuffType.buff;

        BuffDurationType = EnumBuffDurationType.timed;

        EffectsOtherClosePlayers = true;

        // This is set to false here, while the WhisperingVoid1 and WraithWalk1 constructors leave
        // it unset.
        ResearchableBySpellforge = false;

        RunParticlesCasting = nameof(EParticleSpellEffects.castingdarkbuffarcane);
        
        // Expands to castcomplete-incantation.ogg, the same sound shared by every incantation in
        // this group.
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"{DravoLor.MOD_ID}:sounds/effects/castcomplete-{School.ToLower()}.ogg");
    }

    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel,
        EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        // The cast start is ignored, and handling is left as the caller passed it.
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
        // The whole effect is limited to player casters; other agents pass through untouched.
        if (byEntity is EntityPlayer player)
        {
            // The restore check is made once and reused by the targeting, sound and mana branches.
            bool isRestoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);

            EntityAgent targetEntity = player;
            
            // entitySel may be null; the null-conditional makes that case keep the player as the
            // target.
            if (isRestoringExistingBuff && entitySel?.Entity is EntityCompanionRM companionEntity)
            {
                // Moving buffs to a just spawned companions entity
                targetEntity = companionEntity;
            }

            // The player is always the basis of the duration, whoever ends up holding the buff.
            float effectiveDuration = GetEffectiveDuration(player, durationleftafterlogoutIn);

            // Clearing dic before the call stops leftover entries from a previous cast leaking
            // into this buff.
            dic.Clear();
        
            // On a fresh cast the final flag is true; on a restore it is false, and no new buff is
            // treated as cast.
            ApplyChangesTypeBuff(effectiveDuration, StatusEffects, dic, targetEntity, isspellscrollIn, applyAsInfiniteIn, !isRestoringExistingBuff);

            // Audio visual effects
            if (!isRestoringExistingBuff && player.World.Side.IsServer())
            {
                // A server-side call at the caster's position, with pitch 1, a 16 block range and
                // volume 1.
                player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1f);
            }

            // Mana consumption - only on new buff casts
            if (!isRestoringExistingBuff)
            {
                // Mana is taken after the buff is applied, keyed by this spell's Id.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }
    }
    
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel,
        EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        // Cancelling always returns true; nothing needs reverting at this point.
        return true;
    }
}
