/*
 * Defines a tier-2 alteration buff that raises mechanicals damage and lowers the temporal gear
 * repair cost for a timed duration. The constructor reads cost, cast time, duration and stat level
 * from the spell configuration. OnCastStart and OnCastStep are empty, so OnCastStop does all the
 * work. It writes two entries into the shared dictionary field: the damage entry scales with the
 * effective stat level, while the repair cost entry is derived from Tier. ApplyChangesTypeBuff
 * applies both entries to the caster, or to a companion during a restore. A fresh cast then plays
 * the success sound and spends mana; a restore does neither.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.tier2.alteration
{
    /// <summary>
    /// Represents the Tinkerer I spell, which increases mechanical damage and reduces gear repair cost.
    /// </summary>
    public class Tinkerer1 : SpellBase
    {
        /// <summary>
        /// The enum name is the spell id. Tier set here also drives the repair cost entry in
        /// OnCastStop.
        /// </summary>
        public Tinkerer1() : base(ESpellNames.tinkerer1.ToString())
        {
            // Changing Tier changes the repair cost reduction as well as the spell's tier, because
            // OnCastStop derives that entry from Tier.
            Tier = 2;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.alteration.ToString();
            ManaCost = DravoLor.configSpell.TINKERER1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.TINKERER1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.TINKERER1_BASE_DURATION;
            Stats = DravoLor.configSpell.TINKERER1_BASE_STATS;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            // With School as alteration, this points at castcomplete-alteration.ogg. School has to
            // be assigned before this line.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Executes logic at the start of the spell cast.
        /// </summary>
        /// <param name="itemslot">The item slot holding the spell.</param>
        /// <param name="byEntity">The entity casting the spell.</param>
        /// <param name="blockSel">The block selection, if applicable.</param>
        /// <param name="entitySel">The entity selection, if applicable.</param>
        /// <param name="firstEvent">Indicates if this is the first event in the cast.</param>
        /// <param name="handling">The hand handling state.</param>
        /// <param name="isspellscrollIn">Indicates if the spell is cast from a scroll.</param>
        /// <param name="inprismofmagnificationIn">Indicates if affected by prism of magnification.</param>
        /// <param name="inprismofduplicationIn">Indicates if affected by prism of duplication.</param>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // No initial start-cast logic for this spell
        }

        /// <summary>
        /// Executes logic during each step of the spell cast.
        /// </summary>
        /// <param name="secondsUsed">Time used in seconds for this spell cast.</param>
        /// <param name="slot">The item slot holding the spell.</param>
        /// <param name="byEntity">The entity casting the spell.</param>
        /// <param name="blockSel">The block selection, if applicable.</param>
        /// <param name="entitySel">The entity selection, if applicable.</param>
        /// <param name="isspellscrollIn">Indicates if the spell is cast from a scroll.</param>
        /// <param name="inprismofmagnificationIn">Indicates if affected by prism of magnification.</param>
        /// <param name="inprismofduplicationIn">Indicates if affected by prism of duplication.</param>
        /// <returns>Always returns false.</returns>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // There is no per-tick effect; false is returned on every tick.
            return false;
        }

        /// <summary>
        /// Executes logic at the end of the spell cast.
        /// </summary>
        /// <param name="secondsUsed">Time used in seconds for this spell cast.</param>
        /// <param name="slot">The item slot holding the spell.</param>
        /// <param name="byEntity">The entity casting the spell.</param>
        /// <param name="blockSel">The block selection, if applicable.</param>
        /// <param name="entitySel">The entity selection, if applicable.</param>
        /// <param name="isspellscrollIn">Indicates if the spell is cast from a scroll.</param>
        /// <param name="inprismofmagnificationIn">Indicates if affected by prism of magnification.</param>
        /// <param name="inprismofduplicationIn">Indicates if affected by prism of duplication.</param>
        /// <param name="durationleftafterlogoutIn">Remaining buff duration when the player logged out.</param>
        /// <param name="applyAsInfiniteIn">Indicates if the buff should be applied as infinite duration.</param>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Only player casters are handled, so other entities get neither buff nor mana cost.
            if (byEntity is EntityPlayer playerWhoCasts)
            {
                // The saved logout remainder decides whether this is a restore or a fresh cast.
                var restoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent targetEntity = playerWhoCasts;
                // The target becomes a companion only during a restore and only for an
                // EntityCompanionRM selection; otherwise the caster keeps it.
                if (restoringExistingBuff && entitySel?.Entity is EntityCompanionRM targetEntityC)
                {
                    targetEntity = targetEntityC;
                }

                // Duration is resolved from the caster and the saved remainder.
                var effectiveDuration = GetEffectiveDuration(playerWhoCasts, durationleftafterlogoutIn);
                // The level looked up for this spell's Id is used only for the mechanicals damage
                // entry.
                var effectiveStatLevel = GetModifiedStats(playerWhoCasts, Id);
                // dic is reused across casts, so clearing it stops a previous cast's entries from
                // joining this buff.
                dic.Clear();

                // After the clear this key is always missing, so the damage entry is always added
                // with the effective stat level.
                if (!dic.ContainsKey(EPlayerStats.mechanicalsDamage.ToString()))
                {
                    dic.Add(EPlayerStats.mechanicalsDamage.ToString(), effectiveStatLevel);
                }
                // The repair cost entry does not depend on the stat level. It is the negated value
                // of Tier minus one: with Tier set to 2 in the constructor, 2 - 1 = 1, so -1 is
                // stored.
                if (!dic.ContainsKey(EPlayerStats.temporalGearTLRepairCost.ToString()))
                {
                    dic.Add(EPlayerStats.temporalGearTLRepairCost.ToString(), -(Tier - 1));
                }

                // Both entries are applied together to the chosen target. The last argument is
                // true only for a fresh cast.
                ApplyChangesTypeBuff(effectiveDuration, StatusEffects, dic, targetEntity, isspellscrollIn, applyAsInfiniteIn, !restoringExistingBuff);

                // Restores skip the success sound.
                if (!restoringExistingBuff)
                {
                    // The sound is played only on the server side, at the caster's position, with
                    // pitch 1.0, a 16-block range and full volume.
                    if (playerWhoCasts.World.Side.IsServer())
                    {
                        playerWhoCasts.World.PlaySoundAt(
                            SoundAssetLocationSpellCastingSuccessful,
                            playerWhoCasts.Pos.X,
                            playerWhoCasts.Pos.Y,
                            playerWhoCasts.Pos.Z,
                            null,
                            1.0f,
                            16.0f,
                            1.0f
                        );
                    }
                }

                // Mana is taken after the buff is applied, only on a fresh cast, with the scroll
                // flag passed along.
                if (!restoringExistingBuff)
                {
                    ConsumeManaForSpell(playerWhoCasts, Id, isspellscrollIn);
                }
            }
        }

        /// <summary>
        /// Executes logic when the spell cast is canceled.
        /// </summary>
        /// <param name="secondsUsed">Time used in seconds for this spell cast.</param>
        /// <param name="slot">The item slot holding the spell.</param>
        /// <param name="byEntity">The entity casting the spell.</param>
        /// <param name="blockSel">The block selection, if applicable.</param>
        /// <param name="entitySel">The entity selection, if applicable.</param>
        /// <param name="cancelReason">The reason the spell cast was canceled.</param>
        /// <param name="isspellscrollIn">Indicates if the spell is cast from a scroll.</param>
        /// <param name="inprismofmagnificationIn">Indicates if affected by prism of magnification.</param>
        /// <param name="inprismofduplicationIn">Indicates if affected by prism of duplication.</param>
        /// <returns>Always returns true.</returns>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Nothing is applied or charged before OnCastStop, so cancel returns true with no
            // cleanup.
            return true;
        }
    }
}
