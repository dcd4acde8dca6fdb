/*
 * Defines a timed neutral incantation buff that has no element of its own but is flagged as having
 * elemental variants. Its cost, cast time, duration and stats are read from the spell config.
 * Nothing happens at cast start or on each step; everything runs when the cast stops. There the
 * buff is applied through the base class's shared dic and StatusEffects, to the caster or, when a
 * saved buff is restored, to a selected companion. Only a fresh cast plays the success sound on
 * the server and pays the mana cost.
 */
using HarmonyLib;
using Newtonsoft.Json;
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using SpellBase = dravolor.src.system.abstracts.SpellBase;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.incantation;
public class ResistElements1 : SpellBase
{
    /// <summary>
    /// Config values are copied at construction. Element is set explicitly to none while
    /// HasElementalVariants is true. The sound path becomes castcomplete-incantation.ogg from the
    /// lowercased School.
    /// </summary>
    public ResistElements1() : base(ESpellNames.resistelements1.ToString())
    {
        Tier = 2;
        EssenceType = ESpellEssenceType.neutral.ToString();
        School = ESpellSchool.incantation.ToString();
        Element = EnumMagicElement.none.ToString();
        ManaCost = DravoLor.configSpell.RESISTELEMENTS1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.RESISTELEMENTS1_BASE_CASTTIME;
        Duration = DravoLor.configSpell.RESISTELEMENTS1_BASE_DURATION;
        Stats = DravoLor.configSpell.RESISTELEMENTS1_BASE_STATS;
        BuffType = EnumBuffType.buff;
        BuffDurationType = EnumBuffDurationType.timed;
        EffectsOtherClosePlayers = true;
        HasElementalVariants = true;
        RunParticlesCasting = EParticleSpellEffects.castingneutralbuffrust.ToString();
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
    }

    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
    }

    /// <summary>
    /// Ends step processing straight away, so the cast shows no per-step effect here.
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
            // On a rejoin with a companion selected, the companion gets the buff and nothing is
            // charged. On a normal cast, the caster gets it and pays ManaCost.
            bool isRestoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
            EntityAgent affectedEntity = entityplayer;
            if (isRestoringExistingBuff && entitySel?.Entity is EntityCompanionRM affectedCompanion)
            {
                affectedEntity = affectedCompanion;
            }

            // The leftover logout time goes into the duration, so a restored buff need not run the
            // full configured Duration.
            var duration = GetEffectiveDuration(entityplayer, durationleftafterlogoutIn);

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

            // Mana is charged after the buff is applied and never on a restore.
            if (!isRestoringExistingBuff)
            {
                // Consumes mana for the spell use based on mana cost.
                ConsumeManaForSpell(entityplayer, Id, isspellscrollIn);
            }
        }
    }

    /// <summary>
    /// Returns true for every cancel reason.
    /// </summary>
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return true;
    }
}
