/*
 * Defines a tier-3 alteration buff that, when a cast finishes, raises the animal loot drop stat
 * and lowers the animal harvesting time stat by the same player-modified amount. OnCastStop does
 * all the work. It chooses the duration, builds the stat map in the inherited dic, applies it
 * through ApplyChangesTypeBuff, plays the completion sound on the server, runs particles and
 * charges mana. A positive leftover duration after logout replaces the duration and skips the mana
 * charge.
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
    /// Represents the Butcher2 spell, which enhances the ability of the player
    /// to obtain resources from animals.
    /// </summary>
    public class Butcher2 : SpellBase
    {
        /// <summary>
        /// Cost, cast time, duration and Stats are copied from DravoLor.configSpell when the spell
        /// object is built.
        /// </summary>
        public Butcher2() : base(nameof(ESpellNames.butcher2))
        {
            Tier = 3;
            EssenceType = nameof(ESpellEssenceType.dark);
            School = nameof(ESpellSchool.alteration);
            ManaCost = DravoLor.configSpell.BUTCHER2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.BUTCHER2_BASE_CASTTIME;
            Duration = DravoLor.configSpell.BUTCHER2_BASE_DURATION;
            Stats = DravoLor.configSpell.BUTCHER2_BASE_STATS;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = nameof(EParticleSpellEffects.castingdarkbuff);
            // School is assigned above, so the path resolves to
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
            // Non-player entities get nothing and pay no mana.
            if (byEntity is EntityPlayer entityplayer)
            {
                StatusEffects statuseffects = new StatusEffects();

                // Handle Duration
                float InputDuration = GetModifiedDuration(entityplayer, Id);
                // For example, a modified duration of 300 with 90 left after logout gives a
                // 90-second buff; zero or below keeps 300.
                if (durationleftafterlogoutIn > 0)
                {
                    InputDuration = durationleftafterlogoutIn; // Override
                }

                // Universal
                float InputStat = GetModifiedStats(entityplayer, Id);
                // GetModifiedStats supplies one value for both entries. Since dic is cleared
                // first, both checks pass and both keys are always added.
                dic.Clear();
                if (!dic.ContainsKey(nameof(EPlayerStats.animalLootDropRate)))
                {
                    dic.Add(nameof(EPlayerStats.animalLootDropRate), InputStat);
                }

                if (!dic.ContainsKey(nameof(EPlayerStats.animalHarvestingTime)))
                {
                    // The same amount is negated here: with InputStat 0.2, the drop rate gets +0.2
                    // and the harvesting time gets -0.2.
                    dic.Add(nameof(EPlayerStats.animalHarvestingTime), -InputStat);
                }

                ApplyChangesTypeBuff(InputDuration, statuseffects, dic, entityplayer, isspellscrollIn);

                if (entityplayer.World.Side == EnumAppSide.Server)
                {
                    entityplayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityplayer.Pos.X, entityplayer.Pos.Y, entityplayer.Pos.Z, null, 1.0f, 16f, 1.0f);
                }

                // Particles are keyed by the player's UID and this spell's Id.
                RunParticlesForSpellTypeBuff(entityplayer, EParticleSpellEffects.darkbuffeffect.ToString(), entityplayer.PlayerUID, Id.ToString());

                //Spell Mana Usage
                if (durationleftafterlogoutIn <= 0)
                {
                    // Mana is charged only for a fresh cast, and only after the buff has been
                    // applied.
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
