/*
 * Defines a tier 2 neutral evocation buff spell whose base mana cost, cast time, duration and
 * damage are read from the spell config. The start, step and cancel hooks do no work, and
 * everything happens in OnCastStop. For a player caster it works out the duration, clears the
 * shared dictionary, applies the buff, plays the completion sound on the server, runs buff
 * particles and, on a fresh cast, charges mana. A positive leftover duration from a logout
 * replaces the computed duration and skips the mana charge, so the buff resumes without being paid
 * for twice.
 */
using System;
using dravolor.src.system.enums;
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.spells.researched.tier2.evocation
{
    public class SpikeShield1 : SpellBase
    {
        public SpikeShield1() : base(ESpellNames.spikeshield1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.evocation.ToString();
            ManaCost = DravoLor.configSpell.SPIKESHIELD1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SPIKESHIELD1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.SPIKESHIELD1_BASE_DURATION;
            Damage = DravoLor.configSpell.SPIKESHIELD1_BASE_DAMAGE;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            // The sound path is built from the lowercased school, so this evocation spell resolves
            // to dravolor:sounds/effects/castcomplete-evocation.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        #region ALWAYS ON THESE VOIDS    

        /// <summary>
        /// Nothing happens when the cast begins; the buff is applied only once the cast stops.
        /// </summary>
        public override void OnCastStart(
            ItemSlot itemslot,
            EntityAgent byEntity,
            BlockSelection blockSel,
            EntitySelection entitySel,
            bool firstEvent,
            ref EnumHandHandling handling,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn)
        { }

        public override bool OnCastStep(
            float secondsUsed,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection blockSel,
            EntitySelection entitySel,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn)
        {
            return false;
        }

        #endregion

        public override void OnCastStop(
            float secondsUsed,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection blockSel,
            EntitySelection entitySel,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn,
            float durationleftafterlogoutIn)
        {
            // A caster that is not a player falls through, so no buff is applied and no mana is
            // taken.
            if (byEntity is EntityPlayer byPlayer)
            {
                var statuseffects = new StatusEffects();
                float duration = GetModifiedDuration(byPlayer, Id);

                float stats = GetModifiedStats(byPlayer, Id);

                // A positive leftover replaces the modified duration: a leftover of 12.5 makes the
                // buff last 12.5 whatever the modifiers would give, while 0 or less keeps the
                // computed value.
                if (durationleftafterlogoutIn > 0)
                {
                    duration = durationleftafterlogoutIn;
                }

                //reset dic everytime we cast it
                dic.Clear();

                // The buff is applied with the final duration, a new StatusEffects instance and
                // the dictionary that was just cleared, so entries from an earlier cast cannot
                // leak into this one.
                ApplyChangesTypeBuff(duration, statuseffects, dic, byPlayer, isspellscrollIn);

                if (byEntity.World.Side == EnumAppSide.Server)
                {
                    // Only the server plays the completion sound, at the caster's position with
                    // range 16 and full volume.
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1f, 16, 1);
                }

                RunParticlesForSpellTypeBuff(byPlayer, Id, byPlayer.PlayerUID, Id);

                // Mana is charged only on a fresh cast, where the leftover is 0 or less, so a buff
                // restored after logout costs nothing.
                if (durationleftafterlogoutIn <= 0)
                {
                    ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
                }
            }
        }


        public override bool OnCastCancel(
            float secondsUsed,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection blockSel,
            EntitySelection entitySel,
            EnumItemUseCancelReason cancelReason,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn)
        {
            // Cancelling returns true for every cancel reason, and the reason itself is never
            // read.
            return true;
        }
    }
}
