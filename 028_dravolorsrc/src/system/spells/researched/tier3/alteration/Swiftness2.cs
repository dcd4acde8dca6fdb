/*
 * Applies a timed, dark-essence buff that raises walking speed by the caster's modified stats
 * value when a cast finishes. Configuration entries supply cost, timing, duration and strength in
 * the constructor. OnCastStop chooses the target, computes the duration and stats, writes one
 * walkspeed entry into the shared dic and calls ApplyChangesTypeBuff. A fresh cast also plays a
 * sound on the server and spends mana; a restore does neither.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.common.entity;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class Swiftness2 : SpellBase
    {
        public Swiftness2() : base(ESpellNames.swiftness2.ToString())
        {
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.SWIFTNESS2_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.SWIFTNESS2_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.SWIFTNESS2_BASE_DURATION;
            this.Stats = DravoLor.configSpell.SWIFTNESS2_BASE_STATS;
            this.BuffType = EnumBuffType.buff;
            this.BuffDurationType = EnumBuffDurationType.timed;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            // The alteration school yields
            // "dravolor:sounds/effects/castcomplete-alteration.ogg" as the completion sound.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false; //false = Finish spell
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // A caster that is not a player is ignored entirely: no buff, sound or mana charge.
            if (byEntity is EntityPlayer)
            {
                var byPlayer = (EntityPlayer)byEntity;

                // This flag decides whether a companion can be the target and whether the sound
                // and mana charge happen; ApplyChangesTypeBuff receives its negation.
                bool isRestoring = IsRestoringExistingBuff(durationleftafterlogoutIn);

                EntityAgent targetEntityOrPlayer = byPlayer;

                //Check for Companion Glyphs
                if (isRestoring && entitySel?.Entity is EntityCompanionRM companionEntity)
                {
                    targetEntityOrPlayer = companionEntity;
                }

                float durationModified = GetEffectiveDuration(byPlayer, durationleftafterlogoutIn);

                // The walking speed bonus is the value returned by GetModifiedStats for this
                // player and spell Id.
                float stats = GetModifiedStats(byPlayer, Id);

                // Because dic outlives a single cast, it is cleared so that only this cast's
                // walkspeed entry reaches the buff.
                dic.Clear();

                if (!dic.ContainsKey(EPlayerStats.walkspeed.ToString()))
                {
                    // The entry is keyed by the enum name; if stats comes back as 0.15, the buff
                    // carries walkspeed set to 0.15.
                    dic.Add(EPlayerStats.walkspeed.ToString(), stats);
                }

                ApplyChangesTypeBuff(durationModified, StatusEffects, dic, targetEntityOrPlayer, isspellscrollIn, applyAsInfiniteIn, !isRestoring);

                // The sound is server-side only and is not played when a buff is being restored.
                if (!isRestoring && byPlayer.World.Side.IsServer())
                {
                    byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1.00f, 16.00f, 1.00f);
                }

                if (!isRestoring)
                {
                    // Mana is spent after the buff is in place and never on a restore, so
                    // reapplying a saved buff is free.
                    ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true; //true = cancel spell
        }
    }
}
