/*
 * Implements a tier-three alteration buff that raises three drop-rate stats of the caster by the
 * same modified amount for a time: forage, wild crop and vessel contents. Only OnCastStop does
 * work. It reads the modified duration and stat, lets a positive remaining duration override the
 * duration, and fills the shared dic. It then applies dic through ApplyChangesTypeBuff, plays the
 * completion sound on the client and runs neutral buff particles. Mana is charged unless a
 * remaining duration was given.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using static dravolor.src.DravoLor;
using System;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class Plunder2 : SpellBase
    {
        /// <summary>
        /// OnCastStop does not read Duration or Stats directly. It asks GetModifiedDuration and
        /// GetModifiedStats for this spell's Id instead.
        /// </summary>
        public Plunder2() : base(ESpellNames.plunder2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.alteration.ToString();
            ManaCost = configSpell.PLUNDER2_BASE_MANACOST;
            CastTime = configSpell.PLUNDER2_BASE_CASTTIME;
            Duration = configSpell.PLUNDER2_BASE_DURATION;
            Stats = configSpell.PLUNDER2_BASE_STATS;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Empty; nothing happens when casting begins.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }//end onCastStart

        /// <summary>
        /// No per-step work; the result is false every time.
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

                // When above zero, the remaining duration wins over the modified duration.
                if (durationleftafterlogoutIn > 0)
                {

                    totalduration = durationleftafterlogoutIn;

                }

                // dic outlives this call. Without clearing, stale entries from an earlier cast
                // would be applied again, and a leftover key would keep its old value because the
                // adds below skip keys already present.
                dic.Clear();
                // All three stats get the same positive amount; a stat of 0.3 adds 0.3 to each.
                if (!dic.ContainsKey(EPlayerStats.forageDropRate.ToString())) { dic.Add(EPlayerStats.forageDropRate.ToString(), totalstat); }
                if (!dic.ContainsKey(EPlayerStats.wildCropDropRate.ToString())) { dic.Add(EPlayerStats.wildCropDropRate.ToString(), totalstat); }
                if (!dic.ContainsKey(EPlayerStats.vesselContentsDropRate.ToString())) { dic.Add(EPlayerStats.vesselContentsDropRate.ToString(), totalstat); }

                // Receives the chosen duration and the three-entry dictionary in one call, so all
                // three changes share one duration.
                ApplyChangesTypeBuff(totalduration, statuseffects, dic, player, isspellscrollIn);

                // Sound is played only on the client, at the caster's position.
                if (player.World.Side == EnumAppSide.Client)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1, 16, 1);
                }

                //the particles
                RunParticlesForSpellTypeBuff(player, EParticleSpellEffects.neutralbuffeffect.ToString(), player.PlayerUID, Id.ToString());

                // A cast given a remaining duration applies the buff without charging mana.
                if (durationleftafterlogoutIn <= 0)
                {

                    ConsumeManaForSpell(player, Id, isspellscrollIn);

                }

            }//end if (byEntity is EntityPlayer player)

        }//end OnCastStop

        /// <summary>
        /// Accepts every cancel; nothing has been applied before OnCastStop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }//end OnCastCancel



    }//end class
}//end namespace
