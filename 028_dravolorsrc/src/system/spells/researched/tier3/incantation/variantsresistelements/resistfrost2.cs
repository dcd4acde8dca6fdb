/*
 * Configures the frost variant of the tier 3 resistance incantation, a dark-essence timed buff
 * marked to affect close players too. Its numbers come from the RESISTFROST2 config keys, and
 * spellforge research is disabled. The start, step and cancel overrides are inert, so everything
 * happens in OnCastStop. A restore after logout can hand the buff to a just-spawned companion and
 * costs neither sound nor mana. A fresh cast buffs the caster, then plays the incantation
 * completion sound on the server and consumes mana.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace dravolor.src.system.spells.researched.tier3.incantation.variantsresistelements;

public class ResistFrost2 : SpellBase
{
    public ResistFrost2()
    : base(nameof(ESpellNames.resistfrost2))
    {
        Tier = 3;
        
        // Dark essence, like the arcane variant; the particles below use the dark frost effect to
        // match.
        EssenceType = ESpellEssenceType.dark.ToString();
        
        School = nameof(ESpellSchool.incantation);

        Element = nameof(EnumMagicElement.frost);

        ManaCost = DravoLor.configSpell.RESISTFROST2_BASE_MANACOST;
        
        CastTime = DravoLor.configSpell.RESISTFROST2_BASE_CASTTIME;

        Duration = DravoLor.configSpell.RESISTFROST2_BASE_DURATION;

        Stats = DravoLor.configSpell.RESISTFROST2_BASE_STATS;

        BuffType = EnumBuffType.buff;

        BuffDurationType = EnumBuffDurationType.timed;

        EffectsOtherClosePlayers = true;

        // Unavailable to spellforge research, like the other resist variants in this group.
        ResearchableBySpellforge = false;

        RunParticlesCasting = nameof(EParticleSpellEffects.castingdarkbufffrost);
        
        // Resolves to castcomplete-incantation.ogg, because School is "incantation".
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
        // Returns false on every tick and does nothing else.
        return false;
    }
    
    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel,
        EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        // Any caster that is not a player ends the call here with no effect.
        if (byEntity is EntityPlayer player)
        {
            // The target choice, the sound and the mana cost below all depend on this value.
            bool isRestoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);

            EntityAgent targetEntity = player;
            
            // A null entitySel or a non-companion entity leaves the buff on the player.
            if (isRestoringExistingBuff && entitySel?.Entity is EntityCompanionRM companionEntity)
            {
                // Moving buffs to a just spawned companions entity
                targetEntity = companionEntity;
            }

            // The player is the basis for the duration even when the companion is the target.
            float effectiveDuration = GetEffectiveDuration(player, durationleftafterlogoutIn);

            // dic is shared base-class state and is cleared so this cast starts from an empty map.
            dic.Clear();
        
            // The final argument is false on a restore, so the base method treats the buff as
            // carried over rather than newly cast.
            ApplyChangesTypeBuff(effectiveDuration, StatusEffects, dic, targetEntity, isspellscrollIn, applyAsInfiniteIn, !isRestoringExistingBuff);

            // Audio visual effects
            if (!isRestoringExistingBuff && player.World.Side.IsServer())
            {
                // Played only on the server, at the caster's position, with a 16 block range.
                player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1f);
            }

            // Mana consumption - only on new buff casts
            if (!isRestoringExistingBuff)
            {
                // Restored buffs never reach this line, so only new casts cost mana.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }
    }
    
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel,
        EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        // Returns true for every cancel reason; there is no earlier state to undo.
        return true;
    }
}
