/*
 * Tier-2 neutral incantation that gives the caster a timed buff when the cast completes. It has no
 * element of its own and is flagged as having elemental variants. OnCastStop chooses the modified
 * duration, or the remaining duration handed in after a logout. It applies the buff through the
 * shared dic and plays the success sound on the server. It then starts particles named by the
 * spell Id and charges mana only for a fresh cast. OnCastStep draws nothing and returns false;
 * OnCastCancel always returns true.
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
    public class ResistElements1 : SpellBase
    {
        /// <summary>
        /// Identity and config values are set once here; Stats comes from config next to cost, cast
        /// time and duration.
        /// </summary>
        public ResistElements1() : base(ESpellNames.resistelements1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.incantation.ToString();
            // Element is set to the string of EnumMagicElement.none, while HasElementalVariants
            // below is set true.
            Element = EnumMagicElement.none.ToString();

            // Config //
            ManaCost = DravoLor.configSpell.RESISTELEMENTS1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.RESISTELEMENTS1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.RESISTELEMENTS1_BASE_DURATION;
            // The base stats value comes from RESISTELEMENTS1_BASE_STATS.
            Stats = DravoLor.configSpell.RESISTELEMENTS1_BASE_STATS;
            // Config //

            EffectsOtherClosePlayers = true;
            HasElementalVariants = true;

            // Uses the neutral "rust" variant of the casting particles while channelling.
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuffrust.ToString();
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
            // No per-step work; every step returns false.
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
                // Only players are handled; other casters produce no effect.
                EntityPlayer entityPlayerCasting = (EntityPlayer)byEntity;

                // Setup Status Effect //
                StatusEffects statusEffectSpeedBuff = new StatusEffects();
                // The duration starts from GetModifiedDuration for this caster and spell Id.
                float duration = GetModifiedDuration(entityPlayerCasting, Id);
                // A positive remaining duration overrides it. For example, 30 left at logout
                // restores a 30-long buff; zero or a negative value keeps the modified duration.
                if (durationleftafterlogoutIn > 0) { duration = durationleftafterlogoutIn; }

                // The shared dic is emptied before each application so values from a previous cast
                // are not reapplied.
                dic.Clear();
                // Applies the buff for the chosen duration and passes the scroll flag through.
                ApplyChangesTypeBuff(duration, statusEffectSpeedBuff, dic, entityPlayerCasting, isspellscrollIn);

                // Spell Specific - Sound Feedback //
                if (entityPlayerCasting.World.Side == EnumAppSide.Server)
                {
                    // Only the server plays the success sound, at the caster's position, with
                    // range 16 and volume 1.
                    entityPlayerCasting.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityPlayerCasting.Pos.X, entityPlayerCasting.Pos.Y, entityPlayerCasting.Pos.Z, null, 1f, 16, 1f);
                }

                // The spell Id is passed both as the particle effect name and as the final
                // argument, so a particle effect must exist under each Id this class can carry.
                RunParticlesForSpellTypeBuff(entityPlayerCasting, Id, entityPlayerCasting.PlayerUID, Id);

                // Mana is charged only for a fresh cast; a buff restored after logout is not
                // charged again.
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
