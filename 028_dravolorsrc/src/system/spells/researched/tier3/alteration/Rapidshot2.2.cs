/*
 * Implements a tier-three alteration buff that raises four ranged-combat stats of the caster by
 * one shared amount: bow drawing strength, ranged damage, ranged speed and ranged accuracy. All
 * work happens in OnCastStop. It reads the modified duration and stat, lets a positive remaining
 * duration override the duration, fills the shared dic and applies it through
 * ApplyChangesTypeBuff. Then it plays the completion sound on the client, runs light buff
 * particles, and charges mana only when no remaining duration was given.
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
    public class Rapidshot2 : SpellBase
    {
        /// <summary>
        /// Stats is the configured base strength; OnCastStop reads the modified value through
        /// GetModifiedStats.
        /// </summary>
        public Rapidshot2() : base(ESpellNames.rapidshot2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.alteration.ToString();
            ManaCost = configSpell.RAPIDSHOT2_BASE_MANACOST;
            CastTime = configSpell.RAPIDSHOT2_BASE_CASTTIME;
            Duration = configSpell.RAPIDSHOT2_BASE_DURATION;
            Stats = configSpell.RAPIDSHOT2_BASE_STATS;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }//end onCastStart

        /// <summary>
        /// No per-step effect; false is returned every time.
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

                // A remaining duration above zero replaces the modified duration; zero or below
                // keeps it.
                if (durationleftafterlogoutIn > 0)
                {

                    totalduration = durationleftafterlogoutIn;

                }

                // dic persists between calls, so it is cleared first to keep earlier casts'
                // entries out of this buff.
                dic.Clear();
                // All four stats get the same positive value; a stat of 0.1 adds 0.1 to each of
                // them.
                if (!dic.ContainsKey(EPlayerStats.bowDrawingStrength.ToString())) { dic.Add(EPlayerStats.bowDrawingStrength.ToString(), totalstat); }
                if (!dic.ContainsKey(EPlayerStats.rangedWeaponsDamage.ToString())) { dic.Add(EPlayerStats.rangedWeaponsDamage.ToString(), totalstat); }
                if (!dic.ContainsKey(EPlayerStats.rangedWeaponsSpeed.ToString())) { dic.Add(EPlayerStats.rangedWeaponsSpeed.ToString(), totalstat); }
                if (!dic.ContainsKey(EPlayerStats.rangedWeaponsAcc.ToString())) { dic.Add(EPlayerStats.rangedWeaponsAcc.ToString(), totalstat); }
                

                // One call applies all four entries with a single duration.
                ApplyChangesTypeBuff(totalduration, statuseffects, dic, player, isspellscrollIn);

                // The completion sound plays only on the client, at the caster's position.
                if (player.World.Side == EnumAppSide.Client)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1, 16, 1);
                }
  
                //the particles
                RunParticlesForSpellTypeBuff(player, EParticleSpellEffects.lightbuffeffect.ToString(), player.PlayerUID, Id.ToString());

                // Skips the mana charge when a remaining duration was passed in.
                if (durationleftafterlogoutIn <= 0)
                {

                    ConsumeManaForSpell(player, Id, isspellscrollIn);

                }

            }//end if (byEntity is EntityPlayer player)

        }//end OnCastStop

        /// <summary>
        /// Accepts every cancel; the buff is applied only in OnCastStop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }//end OnCastCancel



    }//end class
}//end namespace
