/*
 * Defines a timed dark incantation buff whose cost, cast time and duration come from the spell
 * config; all its work happens when casting stops. It takes no stat set from config and shows no
 * particles while casting, because its step only ends step processing. On stop the effect lands on
 * the caster, or on a companion in the entity selection when a buff is being restored after
 * logout. Only a fresh cast plays the success sound on the server and spends mana.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using SpellBase = dravolor.src.system.abstracts.SpellBase;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.tier2.incantation;
public class MarkOfTheZephyr1 : SpellBase
{
    /// <summary>
    /// Values are read from config once per instance. The success sound resolves to
    /// castcomplete-incantation.ogg because School is lowercased into the path.
    /// </summary>
    public MarkOfTheZephyr1() : base(ESpellNames.markofthezephyr1.ToString())
    {
        Tier = 2;
        EssenceType = ESpellEssenceType.dark.ToString();
        School = ESpellSchool.incantation.ToString();
        ManaCost = DravoLor.configSpell.MARKOFTHEZEPHYR1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.MARKOFTHEZEPHYR1_BASE_CASTTIME;
        Duration = DravoLor.configSpell.MARKOFTHEZEPHYR1_BASE_DURATION;
        BuffType = EnumBuffType.buff;
        BuffDurationType = EnumBuffDurationType.timed;
        EffectsOtherClosePlayers = true;
        RunParticlesCasting = EParticleSpellEffects.castingdark.ToString();
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
    }

    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
    }

    /// <summary>
    /// Returning false at once stops step processing, so holding the cast adds nothing between the
    /// start and stop events.
    /// </summary>
    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        // Return true if step processing should continue, false if it should stop.
        return false;
    }

    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        if (byEntity is EntityPlayer entityplayer)
        {
            // On a restore with a companion selected, the companion receives the effect; in every
            // other case the caster does.
            bool isRestoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
            EntityAgent affectedEntity = entityplayer;
            if (isRestoringExistingBuff && entitySel?.Entity is EntityCompanionRM affectedCompanion)
            {
                affectedEntity = affectedCompanion;
            }

            // Passing the leftover logout time lets the base work out how long a restored effect
            // still has to run.
            var duration = GetEffectiveDuration(entityplayer, durationleftafterlogoutIn);
            var modifiedStats = GetModifiedStats(entityplayer, Id); // Getting modified stat data from other modifiers (like items, magic)

            // Clears the leftover null values in dic.
            dic.Clear();

            // Apply the stat changes to the player.
            ApplyChangesTypeBuff(duration, StatusEffects, dic, affectedEntity, isspellscrollIn, applyAsInfiniteIn, !isRestoringExistingBuff);

            // Code that only runs on the server side. (Determined by checking client side or not).
            if (!isRestoringExistingBuff && entityplayer.World.Side.IsServer())
            {
                // Play the sound effect for casting a spell.
                entityplayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityplayer.Pos.X, entityplayer.Pos.Y, entityplayer.Pos.Z, null, 1f, 16f);
            }

            // A restored buff is free; a fresh cast pays only after the effect and sound have been
            // handled.
            if (!isRestoringExistingBuff)
            {
                // Consumes mana for the spell use based on mana cost.
                ConsumeManaForSpell(entityplayer, Id, isspellscrollIn);
            }
        }
    }

    /// <summary>
    /// Cancelling is never refused.
    /// </summary>
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return true;
    }
}
