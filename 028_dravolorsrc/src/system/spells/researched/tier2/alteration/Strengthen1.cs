/*
 * Defines a tier-2 alteration buff that raises the melee weapons damage stat for a timed duration.
 * OnCastStart and OnCastStep do nothing, so all the work happens in OnCastStop. There, the level
 * returned by GetModifiedStats is stored under the meleeWeaponsDamage key in the shared dictionary
 * field. ApplyChangesTypeBuff then turns that dictionary into a buff on the caster, or on a
 * selected companion when a saved buff is restored. A fresh cast then plays the success sound on
 * the server and spends mana; a restore does neither.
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
    /// Represents the Strengthen I spell, which increases melee damage.
    /// </summary>
    public class Strengthen1 : SpellBase
    {
        /// <summary>
        /// The enum name is the spell id passed to the base class. The settings below are inherited
        /// fields that the base class reads while casting.
        /// </summary>
        public Strengthen1() : base(ESpellNames.strengthen1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.alteration.ToString();
            // Cost, cast time, duration and stat level come from the spell configuration, so
            // balance changes belong there.
            ManaCost = DravoLor.configSpell.STRENGTHEN1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.STRENGTHEN1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.STRENGTHEN1_BASE_DURATION;
            Stats = DravoLor.configSpell.STRENGTHEN1_BASE_STATS;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            // Because School is set above to alteration, this resolves to the
            // castcomplete-alteration.ogg sound. Reordering so this line runs before School is
            // assigned would break the path.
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
            // There is no per-tick effect and no particle spawn; the method returns false on every
            // tick.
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
            // Non-player casters are ignored entirely: no buff and no mana cost.
            if (byEntity is EntityPlayer playerWhoCasts)
            {
                // The saved logout remainder decides whether this call restores an existing buff
                // or is a fresh cast.
                var restoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent targetEntity = playerWhoCasts;
                // A companion can become the target only while restoring, and only if the
                // selection is an EntityCompanionRM. In every other case the caster is buffed.
                if (restoringExistingBuff && entitySel?.Entity is EntityCompanionRM targetEntityC)
                {
                    targetEntity = targetEntityC;
                }

                // Duration is resolved from the caster and the saved remainder.
                var effectiveDuration = GetEffectiveDuration(playerWhoCasts, durationleftafterlogoutIn);
                // The level is fetched for this spell's Id, and that result is exactly the amount
                // written into the buff below.
                var effectiveStatLevel = GetModifiedStats(playerWhoCasts, Id);
                // The dictionary is an instance field shared across casts, so clearing it keeps
                // stats from a previous cast from leaking into this one.
                dic.Clear();

                // The dictionary has just been cleared, so this key is always absent and the entry
                // is always added with the effective stat level.
                if (!dic.ContainsKey(EPlayerStats.meleeWeaponsDamage.ToString()))
                {
                    dic.Add(EPlayerStats.meleeWeaponsDamage.ToString(), effectiveStatLevel);
                }

                // The prepared dictionary is applied to the chosen target. The last argument is
                // true only for a fresh cast.
                ApplyChangesTypeBuff(effectiveDuration, StatusEffects, dic, targetEntity, isspellscrollIn, applyAsInfiniteIn, !restoringExistingBuff);

                // Restores skip the sound so that reapplying a buff at login makes no noise.
                if (!restoringExistingBuff)
                {
                    // The sound is played only when running on the server, at the caster's
                    // position, with pitch 1.0, a 16-block range and full volume.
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

                // Mana is spent after the buff is in place and only on a fresh cast. The scroll
                // flag is passed on to the mana call.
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
            // Nothing was applied or charged before OnCastStop, so cancelling needs no cleanup and
            // returns true.
            return true;
        }
    }
}
