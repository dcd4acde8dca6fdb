/*
 * Applies a timed, neutral-essence buff that grants extra maximum health points equal to the
 * caster's modified stats value when a cast finishes. The constructor takes cost, timing, duration
 * and strength from this spell's configuration entries. OnCastStop resolves the target and
 * duration, puts one maxhealthExtraPoints entry into the shared dic and calls
 * ApplyChangesTypeBuff. A fresh cast then plays the school sound on the server and spends mana; a
 * restore skips both.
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
    public class Temperance1 : SpellBase
    {
        public Temperance1() : base(ESpellNames.temperance1.ToString())
        {
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.TEMPERANCE1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.TEMPERANCE1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.TEMPERANCE1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.TEMPERANCE1_BASE_STATS;
            this.BuffType = EnumBuffType.buff;
            this.BuffDurationType = EnumBuffDurationType.timed;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            // For the alteration school this resolves to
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
            // A caster that is not a player gets no buff and pays no mana.
            if (byEntity is EntityPlayer)
            {
                var byPlayer = (EntityPlayer)byEntity;

                // A true flag lets a companion be the target and suppresses both the sound and the
                // mana charge; its negation is passed to ApplyChangesTypeBuff.
                bool isRestoring = IsRestoringExistingBuff(durationleftafterlogoutIn);

                EntityAgent targetEntityOrPlayer = byPlayer;

                //Check for Companion Glyphs
                if (isRestoring && entitySel?.Entity is EntityCompanionRM companionEntity)
                {
                    targetEntityOrPlayer = companionEntity;
                }

                float durationModified = GetEffectiveDuration(byPlayer, durationleftafterlogoutIn);

                // The number of extra health points is the GetModifiedStats result for this player
                // and spell Id.
                float stats = GetModifiedStats(byPlayer, Id);

                // dic is shared between casts, so clearing it keeps earlier entries from being
                // applied with this buff.
                dic.Clear();

                if (!dic.ContainsKey(EPlayerStats.maxhealthExtraPoints.ToString()))
                {
                    // The key is the enum name; if stats is 4, the buff grants
                    // maxhealthExtraPoints of 4 for its duration.
                    dic.Add(EPlayerStats.maxhealthExtraPoints.ToString(), stats);
                }

                ApplyChangesTypeBuff(durationModified, StatusEffects, dic, targetEntityOrPlayer, isspellscrollIn, applyAsInfiniteIn, !isRestoring);

                // The sound plays on the server side only and never during a restore.
                if (!isRestoring && byPlayer.World.Side.IsServer())
                {
                    byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1.00f, 16.00f, 1.00f);
                }

                if (!isRestoring)
                {
                    // Mana is charged after the buff is applied and only for a fresh cast, so
                    // restores cost nothing.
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
