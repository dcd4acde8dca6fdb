/*
 * Grants a timed buff, set up from the config's duration and Stats, to the casting player; the
 * same method also reapplies the buff with its remaining time after a logout. OnCastStart and
 * OnCastStep do nothing, so all the work happens in OnCastStop. It picks the entity to affect,
 * works out the remaining duration and hands the status effects to ApplyChangesTypeBuff. A fresh
 * cast also plays the success sound and consumes mana, while a restore does neither.
 */
using HarmonyLib;
using Newtonsoft.Json.Linq;
using ProtoBuf;
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using SpellBase = dravolor.src.system.abstracts.SpellBase;
using System;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.general;
public class DetectRift1 : SpellBase {

    public DetectRift1()
        : base(ESpellNames.detectrift1.ToString()) {
        //Necessary to set these in the base class.
        //Use the config to set these values instead of hard coding them when possible.

        Tier = 2;
        EssenceType = ESpellEssenceType.neutral.ToString();
        School = ESpellSchool.general.ToString();

        //Set Base Values which can be modified by other features
        ManaCost = DravoLor.configSpell.DETECTRIFT1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.DETECTRIFT1_BASE_CASTTIME;
        Duration = DravoLor.configSpell.DETECTRIFT1_BASE_DURATION;
        Stats = DravoLor.configSpell.DETECTRIFT1_BASE_STATS;

        BuffType = EnumBuffType.buff;
        BuffDurationType = EnumBuffDurationType.timed;

        // Apply these players when this spell is a buff.
        EffectsOtherClosePlayers = true;

        //Utility For Client
        RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();

        //Utility
        //STANDARD: Has to be like this because several spells have the same school
        //AssetLocation need to be .ogg Files - Sound Format
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");

    }

    #region CAST - METHOD(S) TO OVERRIDE
    //Necessary for FirstEvent which can prevent double casting.
    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,
        bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { }
    //May be unnecessary to check for interrupts on the server side. Since the client does it.
    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity,
        BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {
        return false;
    }
    //When the cast has finished -> called on server side then clientoptions.
    //Spell logic executed only once server side as client has been validated
    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity,
        BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false) {

        if (byEntity is EntityPlayer) {
            EntityPlayer entplayer = (EntityPlayer)byEntity;

            //When externally updated upon logout/login.
            bool isRestoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);

            //This spell allows to effect the player or a companion, entitySel.Entity is only used to check if a companion is being effected.
            EntityAgent entityToEffect = entplayer;
            // The companion under the cursor replaces the caster only on the restore path; a fresh
            // cast always affects the casting player.
            if (isRestoringExistingBuff) { 
                // The as-cast yields null when nothing is selected or when the entity is not an
                // EntityCompanionRM, and the player then stays the target.
                EntityCompanionRM companion = entitySel?.Entity as EntityCompanionRM;
                bool lookingAtCompanion = companion != null;
                if (lookingAtCompanion) {
                    entityToEffect = companion;                 
                }
            }


            //Apply buff as one-time effect. Expires based on duration.
            float durationLeft = GetEffectiveDuration(entplayer, durationleftafterlogoutIn);

            // The effect, sound and mana cost are all skipped when the casting player lacks the
            // breathe behaviour; the check is made on the player even when a companion is the
            // target.
            if (entplayer.HasBehavior<EntityBehaviorBreathe>()) {
                // dic is emptied first, so entries from an earlier call on this spell instance are
                // not handed to ApplyChangesTypeBuff again.
                dic.Clear();

                // The last argument is true only for a fresh cast, never for a restore.
                ApplyChangesTypeBuff(durationLeft, StatusEffects, dic, entityToEffect, isspellscrollIn, applyAsInfiniteIn, !isRestoringExistingBuff);

                //Try to play casting done Sound - server side
                if (!isRestoringExistingBuff && byEntity.World.Side.IsServer()) {
                    entplayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entplayer.Pos.X, entplayer.Pos.Y, entplayer.Pos.Z, null, 1, 16f, 1);
                }

                //Consume mana for spell -> only when player is casting the spell. Prevent mana drain on login!
                if (!isRestoringExistingBuff) {
                    // This is skipped on restore, so logging back in does not charge mana again
                    // for a buff that was already paid for.
                    ConsumeManaForSpell(entplayer, Id, isspellscrollIn);
                }
            }
        }
    }
    //Interrupted spell
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel,
        EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {
        // Cancelling is always allowed, since no buff is applied before OnCastStop.
        return true;
    }
    #endregion
}
