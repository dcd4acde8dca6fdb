/*
 * Defines a tier-2 alteration buff that raises walk speed for a timed duration. The constructor
 * reads cost, cast time, duration and stat level from the spell configuration. The start and step
 * handlers are empty, so the effect is built entirely in OnCastStop. There, the stat level from
 * GetModifiedStats goes into the shared dictionary field under the walkspeed key, and
 * ApplyChangesTypeBuff applies it to the caster or, during a restore, to a selected companion.
 * Only a fresh cast then plays the success sound on the server and consumes mana.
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
    /// Represents the Swiftness I spell, which increases walk speed.
    /// </summary>
    public class Swiftness1 : SpellBase
    {
        /// <summary>
        /// The enum name serves as the spell id. The constructor sets inherited settings that the
        /// base class reads while casting.
        /// </summary>
        public Swiftness1() : base(ESpellNames.swiftness1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.alteration.ToString();
            // All tunable numbers for this spell come from the spell configuration rather than
            // from literals here.
            ManaCost = DravoLor.configSpell.SWIFTNESS1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SWIFTNESS1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.SWIFTNESS1_BASE_DURATION;
            Stats = DravoLor.configSpell.SWIFTNESS1_BASE_STATS;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            // The path is built from the lower-cased School, giving castcomplete-alteration.ogg
            // for this spell, so School must be set before this line runs.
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
            // No per-tick work is done, and false is returned on every tick.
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
            // Casts by non-player entities do nothing here, and no mana is taken from them.
            if (byEntity is EntityPlayer playerWhoCasts)
            {
                // The saved logout remainder tells a restore apart from a fresh cast. Both
                // continue through the same steps.
                var restoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
                // By default the buff lands on the caster.
                EntityAgent targetEntity = playerWhoCasts;
                // Only a restore can redirect the buff to a companion, and only when the selection
                // is an EntityCompanionRM. A null selection leaves the caster as the target.
                if (restoringExistingBuff && entitySel?.Entity is EntityCompanionRM targetEntityC)
                {
                    targetEntity = targetEntityC;
                }

                // Duration comes from the caster together with the saved remainder.
                var effectiveDuration = GetEffectiveDuration(playerWhoCasts, durationleftafterlogoutIn);
                // This spell's Id is used to look up the level that becomes the walk speed change.
                var effectiveStatLevel = GetModifiedStats(playerWhoCasts, Id);
                // Every cast on this object reuses dic, so it is emptied first to keep older
                // entries out of this buff.
                dic.Clear();

                // The dictionary was just cleared, so the walkspeed entry is always added here
                // with the effective stat level.
                if (!dic.ContainsKey(EPlayerStats.walkspeed.ToString()))
                {
                    dic.Add(EPlayerStats.walkspeed.ToString(), effectiveStatLevel);
                }

                // The buff is applied to the chosen target. The last argument is true only when
                // this is not a restore.
                ApplyChangesTypeBuff(effectiveDuration, StatusEffects, dic, targetEntity, isspellscrollIn, applyAsInfiniteIn, !restoringExistingBuff);

                // Restores do not replay the success sound.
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

                // Mana is charged after the buff is applied and never for a restore. The scroll
                // flag goes along with the call.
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
            // Since nothing is applied or charged before OnCastStop, cancelling returns true
            // without any cleanup.
            return true;
        }
    }
}
