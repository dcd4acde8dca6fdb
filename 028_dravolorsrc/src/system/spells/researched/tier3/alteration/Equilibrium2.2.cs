/*
 * Defines a tier-3 alteration buff that applies for a duration but changes no stats. OnCastStop
 * clears the inherited dic and passes it empty to ApplyChangesTypeBuff, so only the timed buff
 * itself is recorded. It then plays the completion sound on the server, runs particles and charges
 * mana. A positive leftover duration after logout replaces the computed duration and skips the
 * mana charge.
 */
namespace dravolor.src.system.spells.researched.tier3.alteration
{
    using dravolor.src.system.enums;
    using dravolor.src.system.enums.spells;
    using dravolor.src.system.interfaces;
    using dravolor.src.system.effects;
    using Vintagestory.API.Common;
    using Vintagestory.API.Common.Entities;
    using Vintagestory.API.Server;
    using Vintagestory.GameContent;

    /// <summary>
    /// Represents the Equilibrium2 spell, a buff that changes no stats.
    /// </summary>
    public class Equilibrium2 : SpellBase
    {
        /// <summary>
        /// Stats is still read from DravoLor.configSpell, but OnCastStop never uses it.
        /// </summary>
        public Equilibrium2() : base(nameof(ESpellNames.equilibrium2))
        {
            Tier = 3;
            EssenceType = nameof(ESpellEssenceType.neutral);
            School = nameof(ESpellSchool.alteration);
            ManaCost = DravoLor.configSpell.EQUILIBRIUM2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.EQUILIBRIUM2_BASE_CASTTIME;
            Duration = DravoLor.configSpell.EQUILIBRIUM2_BASE_DURATION;
            Stats = DravoLor.configSpell.EQUILIBRIUM2_BASE_STATS;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = nameof(EParticleSpellEffects.castingneutralbuff);
            // With School set to alteration, this resolves to
            // dravolor:sounds/effects/castcomplete-alteration.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Called when the spell casting starts.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Called during the spell casting step.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        /// <summary>
        /// Called when the spell casting stops.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            // Only players are handled; other entities cause no buff and no mana charge.
            if (byEntity is EntityPlayer entityplayer)
            {
                StatusEffects statuseffects = new StatusEffects();

                // Handle Duration
                float InputDuration = GetModifiedDuration(entityplayer, Id);
                // A positive value means the buff is being restored after logout, so it runs only
                // for the time that was left; for example 45 left gives a 45-second buff.
                if (durationleftafterlogoutIn > 0)
                {
                    InputDuration = durationleftafterlogoutIn; // Override
                }

                // The Clear is the only change made to dic, so the buff receives an empty stat map
                // and alters no player stats, while the duration still applies.
                dic.Clear();
                ApplyChangesTypeBuff(InputDuration, statuseffects, dic, entityplayer, isspellscrollIn);

                if (entityplayer.World.Side == EnumAppSide.Server)
                {
                    entityplayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityplayer.Pos.X, entityplayer.Pos.Y, entityplayer.Pos.Z, null, 1.0f, 16f, 1.0f);
                }

                // Particles are keyed by the player's UID and this spell's Id and use the dark
                // buff effect name.
                RunParticlesForSpellTypeBuff(entityplayer, EParticleSpellEffects.darkbuffeffect.ToString(), entityplayer.PlayerUID, Id.ToString());

                //Spell Mana Usage
                if (durationleftafterlogoutIn <= 0)
                {
                    // Mana is charged only for a fresh cast, after the buff is applied; restores
                    // cost nothing.
                    ConsumeManaForSpell(entityplayer, Id, isspellscrollIn);
                }
            }
        }

        /// <summary>
        /// Called when the spell casting is cancelled.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns true whatever cancelReason is given.
            return true;
        }
    }
}
