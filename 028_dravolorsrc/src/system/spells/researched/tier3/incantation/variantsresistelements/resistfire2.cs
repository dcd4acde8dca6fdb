/*
 * Holds the fire variant of the tier 3 resistance incantation, a light-essence timed buff that
 * also covers other close players. Its values come from the RESISTFIRE2 config entries, and it
 * cannot be researched at the spellforge. All behaviour sits in OnCastStop, because the other cast
 * hooks return at once. The restore check there decides whether a just-spawned companion can take
 * the buff. It also decides whether the sound and the mana cost apply: both happen only on a fresh
 * cast, never on a restore.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace dravolor.src.system.spells.researched.tier3.incantation.variantsresistelements;

public class ResistFire2 : SpellBase
{
    public ResistFire2()
    : base(nameof(ESpellNames.resistfire2))
    {
        Tier = 3;
        
        // Light essence here, unlike the dark arcane and frost variants; the particle name below
        // follows the same light-and-fire pairing.
        EssenceType = ESpellEssenceType.light.ToString();
        
        School = nameof(ESpellSchool.incantation);

        Element = nameof(EnumMagicElement.fire);

        ManaCost = DravoLor.configSpell.RESISTFIRE2_BASE_MANACOST;
        
        CastTime = DravoLor.configSpell.RESISTFIRE2_BASE_CASTTIME;

        Duration = DravoLor.configSpell.RESISTFIRE2_BASE_DURATION;

        Stats = DravoLor.configSpell.RESISTFIRE2_BASE_STATS;

        BuffType = EnumBuffType.buff;

        BuffDurationType = EnumBuffDurationType.timed;

        EffectsOtherClosePlayers = true;

        // Excludes this variant from spellforge research.
        ResearchableBySpellforge = false;

        RunParticlesCasting = nameof(EParticleSpellEffects.castinglightbufffire);
        
        // The path comes from the school name, so it is castcomplete-incantation.ogg, shared by
        // every incantation here.
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"{DravoLor.MOD_ID}:sounds/effects/castcomplete-{School.ToLower()}.ogg");
    }

    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel,
        EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        // No setup is done when the cast starts.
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
        // Only an EntityPlayer caster produces any effect.
        if (byEntity is EntityPlayer player)
        {
            // This is computed once; the target choice, the sound and the mana cost all depend on
            // it.
            bool isRestoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);

            EntityAgent targetEntity = player;
            
            // Without a restore, or without a companion under the selection, the buff stays on the
            // player.
            if (isRestoringExistingBuff && entitySel?.Entity is EntityCompanionRM companionEntity)
            {
                // Moving buffs to a just spawned companions entity
                targetEntity = companionEntity;
            }

            // The duration always comes from the player and durationleftafterlogoutIn, never from
            // the companion.
            float effectiveDuration = GetEffectiveDuration(player, durationleftafterlogoutIn);

            // The reused base-class dic is emptied before use, so earlier casts do not add to this
            // one.
            dic.Clear();
        
            // The buff is applied before the sound and mana steps; the final argument is true only
            // on a fresh cast.
            ApplyChangesTypeBuff(effectiveDuration, StatusEffects, dic, targetEntity, isspellscrollIn, applyAsInfiniteIn, !isRestoringExistingBuff);

            // Audio visual effects
            if (!isRestoringExistingBuff && player.World.Side.IsServer())
            {
                // Guarded to the server side; pitch 1, range 16 blocks, volume 1.
                player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1f);
            }

            // Mana consumption - only on new buff casts
            if (!isRestoringExistingBuff)
            {
                // The cost is charged only after the buff has been applied.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }
    }
    
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel,
        EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        // Any cancel is allowed, since nothing was done before stop.
        return true;
    }
}
