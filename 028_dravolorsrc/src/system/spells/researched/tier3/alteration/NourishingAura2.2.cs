/*
 * Implements a tier-three alteration buff that lowers the caster's hunger rate for a while.
 * Casting itself does nothing until it ends. OnCastStop takes the duration and strength from the
 * modifier helpers and writes a negated hungerrate entry into the shared dic. It passes dic to
 * ApplyChangesTypeBuff, plays the completion sound on the client, runs buff particles, and then
 * charges mana. When a positive remaining duration is passed in, that duration is used and no mana
 * is charged.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using static dravolor.src.DravoLor;
using System;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class NourishingAura2 : SpellBase
    {
        /// <summary>
        /// The sound path resolves to dravolor:sounds/effects/castcomplete-alteration.ogg.
        /// </summary>
        public NourishingAura2() : base(ESpellNames.nourishingaura2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.alteration.ToString();
            ManaCost = configSpell.NOURISHINGAURA2_BASE_MANACOST;
            CastTime = configSpell.NOURISHINGAURA2_BASE_CASTTIME;
            Duration = configSpell.NOURISHINGAURA2_BASE_DURATION;
            Stats = configSpell.NOURISHINGAURA2_BASE_STATS;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }//end onCastStart

        /// <summary>
        /// No per-step effect; it returns false every time.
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

                // A positive remaining duration replaces the modified one. Zero or below keeps it.
                // The same value decides the mana charge at the end.
                if (durationleftafterlogoutIn > 0)
                {

                    totalduration = durationleftafterlogoutIn;

                }

                // dic is not local to this method, so it is cleared first to drop entries from an
                // earlier cast. After clearing, the ContainsKey test always passes.
                dic.Clear();
                // The stat is negated, so a modified stat of 0.2 is stored as -0.2 and lowers
                // hunger rate instead of raising it.
                if (!dic.ContainsKey(EPlayerStats.hungerrate.ToString())) { dic.Add(EPlayerStats.hungerrate.ToString(), -totalstat); }

                ApplyChangesTypeBuff(totalduration, statuseffects, dic, player, isspellscrollIn);

                // The sound plays only on the client, at the caster's position, with pitch 1,
                // range 16 and volume 1.
                if (player.World.Side == EnumAppSide.Client)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1, 16, 1);
                }

                //the particles
                RunParticlesForSpellTypeBuff(player, EParticleSpellEffects.neutralbuffeffect.ToString(), player.PlayerUID, Id.ToString());

                // Mana is charged only when no remaining duration was given.
                if (durationleftafterlogoutIn <= 0)
                {

                    ConsumeManaForSpell(player, Id, isspellscrollIn);

                }


            }//end if (byEntity is EntityPlayer player)

        }//end OnCastStop

        /// <summary>
        /// Accepts every cancel; no effect is applied before OnCastStop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }//end OnCastCancel



    }//end class
}//end namespace
