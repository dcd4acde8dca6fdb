/*
 * Tier-2 dark incantation that applies a timed buff to the caster when the cast completes. All of
 * the work is in OnCastStop. It takes the modified duration, or the remaining duration handed in
 * after a logout. It applies the buff through the shared dic and plays the success sound on the
 * server. Finally it starts the dark buff particles and charges mana only for a fresh cast.
 * OnCastStep draws nothing and returns false; OnCastCancel always returns true.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.incantation
{
    public class MarkOfTheZephyr1 : SpellBase
    {
        /// <summary>
        /// Tier, essence and school are fixed here; cost, cast time and duration come from the
        /// MARKOFTHEZEPHYR1 config entries.
        /// </summary>
        public MarkOfTheZephyr1() : base(ESpellNames.markofthezephyr1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.incantation.ToString();

            // Config //
            ManaCost = DravoLor.configSpell.MARKOFTHEZEPHYR1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.MARKOFTHEZEPHYR1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.MARKOFTHEZEPHYR1_BASE_DURATION;
            // Config //

            EffectsOtherClosePlayers = true;

            // Uses the dark casting particle effect while the spell is channelled.
            RunParticlesCasting = EParticleSpellEffects.castingdark.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        // StartStep //
        // ========================================================================================================================================= //
        public override void OnCastStart(
            ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, 
            ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }
        // ========================================================================================================================================= //

        // RunStep //
        // ========================================================================================================================================= //
        public override bool OnCastStep(
            float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, 
            bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // No per-step work and no preview; every step returns false.
            return false;
        }
        // ========================================================================================================================================= //

        // StopStep - Actual Spell Cast //
        // ========================================================================================================================================= //
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, 
            bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            // Spell Cast Code //
            if (byEntity is EntityPlayer)
            {
                // Non-player casters fall through and nothing happens.
                EntityPlayer entityPlayerCasting = (EntityPlayer)byEntity;

                // Setup Status Effect //
                StatusEffects statusEffectSpeedBuff = new StatusEffects();
                // The buff length starts from GetModifiedDuration for this caster and spell Id.
                float duration = GetModifiedDuration(entityPlayerCasting, Id);
                float modifier = GetModifiedStats(entityPlayerCasting, Id);
                // A positive remaining duration replaces the modified one. For example, 42.5 left
                // at logout makes the restored buff last 42.5; zero or a negative value keeps the
                // modified duration.
                if (durationleftafterlogoutIn > 0) { duration = durationleftafterlogoutIn; }

                // dic is shared state on the instance, so it is cleared first; otherwise entries
                // left from an earlier cast would be handed to ApplyChangesTypeBuff.
                dic.Clear();
                // Applies the buff for the chosen duration, passing the scroll flag through.
                ApplyChangesTypeBuff(duration, statusEffectSpeedBuff, dic, entityPlayerCasting, isspellscrollIn);

                // Spell Specific - Sound Feedback //
                if (entityPlayerCasting.World.Side == EnumAppSide.Server)
                {
                    // The success sound is played only on the server, at the caster's position,
                    // with range 16 and volume 1.
                    entityPlayerCasting.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityPlayerCasting.Pos.X, entityPlayerCasting.Pos.Y, entityPlayerCasting.Pos.Z, null, 1f, 16, 1f);
                }

                // Starts the dark buff particle effect, keyed to the caster's UID and this spell's
                // Id.
                RunParticlesForSpellTypeBuff(entityPlayerCasting, EParticleSpellEffects.darkbuffeffect.ToString(), entityPlayerCasting.PlayerUID, Id.ToString());

                // Mana is charged only when no remaining duration was passed in, so a buff
                // restored after logout costs nothing again.
                if (durationleftafterlogoutIn <= 0)
                {
                    ConsumeManaForSpell(entityPlayerCasting, Id, isspellscrollIn);
                }
            }
            // Spell Cast Code //
        }
        // ========================================================================================================================================= //

        // CancelStep //
        // ========================================================================================================================================= //
        public override bool OnCastCancel(
            float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, 
            EnumItemUseCancelReason cancelReason, 
            bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns true for every cancel reason.
            return true;
        }
        // ========================================================================================================================================= //
    }
}
