/*
 * Implements a tier-three alteration buff that raises the caster's ore drop rate for a time. Start
 * and step do nothing. OnCastStop gets the modified duration and stat, uses a positive remaining
 * duration in place of the duration, and puts one oreDropRate entry into the shared dic. It
 * applies dic through ApplyChangesTypeBuff, then plays the completion sound on the client and runs
 * neutral buff particles. Mana is spent only when no remaining duration was passed.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using static dravolor.src.DravoLor;
using System;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class Prosperity1 : SpellBase
    {
        /// <summary>
        /// Sets the base attributes from configSpell; the values the buff actually uses come from
        /// the modifier helpers in OnCastStop.
        /// </summary>
        public Prosperity1() : base(ESpellNames.prosperity1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.alteration.ToString();
            ManaCost = configSpell.PROSPERITY1_BASE_MANACOST;
            CastTime = configSpell.PROSPERITY1_BASE_CASTTIME;
            Duration = configSpell.PROSPERITY1_BASE_DURATION;
            Stats = configSpell.PROSPERITY1_BASE_STATS;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }//end onCastStart

        /// <summary>
        /// Always returns false and does nothing per step.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }//end OnCastStep

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {

            if (byEntity is EntityPlayer player)
            {

                StatusEffects statuseffects = new StatusEffects();

                #region Modified Spell Attributes
                float totalduration = GetModifiedDuration(player, Id);
                float totalstat = GetModifiedStats(player, Id);
                #endregion

                // A positive remaining duration replaces the modified duration. The same test at
                // the end skips the mana charge.
                if (durationleftafterlogoutIn > 0)
                {

                    totalduration = durationleftafterlogoutIn;

                }

                // dic is shared, so it is emptied first; otherwise keys from an earlier spell
                // would be applied along with this one.
                dic.Clear();
                // Added with the stat's positive value, so a stat of 0.25 raises ore drop rate by
                // 0.25.
                if (!dic.ContainsKey(EPlayerStats.oreDropRate.ToString())) { dic.Add(EPlayerStats.oreDropRate.ToString(), totalstat); }

                ApplyChangesTypeBuff(totalduration, statuseffects, dic, player, isspellscrollIn);

                // Sound only on the client, at the caster's position, with range 16.
                if (player.World.Side == EnumAppSide.Client)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1, 16, 1);
                }

                //the particles
                RunParticlesForSpellTypeBuff(player, EParticleSpellEffects.neutralbuffeffect.ToString(), player.PlayerUID, Id.ToString());

                // Mana is charged only on a fresh cast, when durationleftafterlogoutIn is zero or
                // below.
                if (durationleftafterlogoutIn <= 0)
                {

                    ConsumeManaForSpell(player, Id, isspellscrollIn);

                }

            }//end if (byEntity is EntityPlayer player)

        }//end OnCastStop

        /// <summary>
        /// Accepts every cancel; no effect exists before OnCastStop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }//end OnCastCancel



    }//end class
}//end namespace
