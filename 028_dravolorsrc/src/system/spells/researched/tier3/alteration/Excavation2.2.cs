/*
 * Defines a tier-3 alteration buff that, when a cast finishes, raises the player's mining speed
 * multiplier stat by a player-modified amount for a time. OnCastStop does all the work. It picks
 * the duration, puts the single stat change into the inherited dic, applies it through
 * ApplyChangesTypeBuff, plays the completion sound on the server, runs particles and charges mana.
 * A positive leftover duration after logout replaces the duration and skips the mana charge.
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

    /// <summary>
    /// Represents the Excavation2 spell, which enhances the ability of the player
    /// to mine.
    /// </summary>
    public class Excavation2 : SpellBase
    {
        /// <summary>
        /// Cost, cast time, duration and Stats are copied from DravoLor.configSpell when the spell
        /// object is built.
        /// </summary>
        public Excavation2() : base(nameof(ESpellNames.excavation2))
        {
            Tier = 3;
            EssenceType = nameof(ESpellEssenceType.dark);
            School = nameof(ESpellSchool.alteration);
            ManaCost = DravoLor.configSpell.EXCAVATION2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.EXCAVATION2_BASE_CASTTIME;
            Duration = DravoLor.configSpell.EXCAVATION2_BASE_DURATION;
            Stats = DravoLor.configSpell.EXCAVATION2_BASE_STATS;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = nameof(EParticleSpellEffects.castingdarkbuff);
            // The path is built from School, which must already be set; here it gives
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
            // Only players get the buff; other entities cause no effect and no mana charge.
            if (byEntity is EntityPlayer entityplayer)
            {
                StatusEffects statuseffects = new StatusEffects();

                // Handle Duration
                float InputDuration = GetModifiedDuration(entityplayer, Id);
                // For example, a modified duration of 300 with 60 left after logout gives a
                // 60-second buff; zero or below keeps the modified duration.
                if (durationleftafterlogoutIn > 0)
                {
                    InputDuration = durationleftafterlogoutIn; // Override
                }

                // Handle Stat
                float InputStat = GetModifiedStats(entityplayer, Id);
                // Clearing first drops entries from any earlier call, so the key check passes and
                // miningSpeedMul is always added.
                dic.Clear();
                if (!dic.ContainsKey(nameof(EPlayerStats.miningSpeedMul)))
                {
                    // The stat is added as a positive amount: with InputStat 0.25, miningSpeedMul
                    // gets +0.25.
                    dic.Add(nameof(EPlayerStats.miningSpeedMul), InputStat);
                }

                ApplyChangesTypeBuff(InputDuration, statuseffects, dic, entityplayer, isspellscrollIn);

                if (entityplayer.World.Side == EnumAppSide.Server)
                {
                    entityplayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityplayer.Pos.X, entityplayer.Pos.Y, entityplayer.Pos.Z, null, 1.0f, 16f, 1.0f);
                }

                // Particles are keyed by the player's UID and this spell's Id and use the neutral
                // buff effect name.
                RunParticlesForSpellTypeBuff(entityplayer, EParticleSpellEffects.neutralbuffeffect.ToString(), entityplayer.PlayerUID, Id.ToString());

                //Spell Mana Usage
                if (durationleftafterlogoutIn <= 0)
                {
                    // Mana is charged only for a fresh cast, after the buff and sound.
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
