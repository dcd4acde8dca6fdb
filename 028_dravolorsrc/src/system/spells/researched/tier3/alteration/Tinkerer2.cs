/*
 * Applies a timed, neutral-essence buff that raises mechanical damage and lowers a temporal gear
 * repair cost when a cast finishes. The constructor loads the spell's settings from its
 * configuration entries, including Tier, which the cost entry depends on. OnCastStop picks the
 * target, computes the duration and stats, adds both entries to the shared dic and calls
 * ApplyChangesTypeBuff. Sound and the mana charge follow only for a fresh cast.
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
    public class Tinkerer2 : SpellBase
    {
        public Tinkerer2() : base(ESpellNames.tinkerer2.ToString())
        {
            // Tier also sets the size of the repair cost change added in OnCastStop, so changing
            // it changes that value too.
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.TINKERER2_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.TINKERER2_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.TINKERER2_BASE_DURATION;
            this.Stats = DravoLor.configSpell.TINKERER2_BASE_STATS;
            this.BuffType = EnumBuffType.buff;
            this.BuffDurationType = EnumBuffDurationType.timed;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            // With the alteration school this gives
            // "dravolor:sounds/effects/castcomplete-alteration.ogg".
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
            // If the caster is not a player, nothing is applied and no mana is spent.
            if (byEntity is EntityPlayer)
            {
                var byPlayer = (EntityPlayer)byEntity;

                // This flag controls whether a companion can be the target and whether the sound
                // and mana charge happen; ApplyChangesTypeBuff receives its negation.
                bool isRestoring = IsRestoringExistingBuff(durationleftafterlogoutIn);

                EntityAgent targetEntityOrPlayer = byPlayer;

                //Check for Companion Glyphs
                if (isRestoring && entitySel?.Entity is EntityCompanionRM companionEntity)
                {
                    targetEntityOrPlayer = companionEntity;
                }

                float durationModified = GetEffectiveDuration(byPlayer, durationleftafterlogoutIn);

                // Only the mechanical damage entry uses this value; the repair cost entry is
                // derived from Tier instead.
                float stats = GetModifiedStats(byPlayer, Id);

                // dic is reused across casts and is cleared so that only the two entries below
                // reach the buff.
                dic.Clear();

                if (!dic.ContainsKey(EPlayerStats.mechanicalsDamage.ToString()))
                {
                    dic.Add(EPlayerStats.mechanicalsDamage.ToString(), stats);
                }

                if (!dic.ContainsKey(EPlayerStats.temporalGearTLRepairCost.ToString()))
                {
                    // The value is derived from Tier, not from stats: with Tier 3 it is -(3 - 1) =
                    // -2, so the buff carries temporalGearTLRepairCost of -2.
                    dic.Add(EPlayerStats.temporalGearTLRepairCost.ToString(), -(float)(Tier - 1));
                }

                ApplyChangesTypeBuff(durationModified, StatusEffects, dic, targetEntityOrPlayer, isspellscrollIn, applyAsInfiniteIn, !isRestoring);

                // The sound plays only on the server and only for a fresh cast.
                if (!isRestoring && byPlayer.World.Side.IsServer())
                {
                    byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1.00f, 16.00f, 1.00f);
                }

                if (!isRestoring)
                {
                    // Mana is charged after the buff is applied and is skipped on a restore, so a
                    // restored buff costs nothing.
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
