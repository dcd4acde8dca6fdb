/*
 * Defines a tier-2 alteration buff. While the cast is held, it draws particles at the point the
 * caster is looking at. When the cast completes, it applies a timed buff to the caster, or to a
 * companion when a saved buff is being restored. The constructor takes mana cost, cast time,
 * duration and stats from the spell configuration, and the base class reads these while casting.
 * OnCastStep only spawns particles. OnCastStop resolves the target and duration, clears the shared
 * dictionary field, hands it to ApplyChangesTypeBuff, then plays the success sound and spends
 * mana. A restore after logout runs through the same OnCastStop path but skips both the sound and
 * the mana cost.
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
    /// Represents the Stoneskin I spell, which applies a timed buff.
    /// </summary>
    public class Stoneskin1 : SpellBase
    {
        /// <summary>
        /// The enum name becomes the spell id passed to the base class. The rest of the constructor
        /// fills inherited settings that the base class reads during casting.
        /// </summary>
        public Stoneskin1() : base(ESpellNames.stoneskin1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.alteration.ToString();
            // Mana cost, cast time, duration and stats all come from the spell configuration, so
            // tuning this spell happens there rather than in this class.
            ManaCost = DravoLor.configSpell.STONESKIN1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.STONESKIN1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.STONESKIN1_BASE_DURATION;
            Stats = DravoLor.configSpell.STONESKIN1_BASE_STATS;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();
            // The sound path is built from the lower-cased school name, so with School set to
            // "alteration" it ends in castcomplete-alteration.ogg. School must therefore be
            // assigned before this line.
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
            // Only a player caster gets the effect; for any other entity type the method skips
            // straight to returning false.
            if (byEntity is EntityPlayer playerWhoCasts)
            {
                // This ray trace only tests for a hit. When nothing is found within Range, no
                // particles spawn on this tick.
                if (RayTraceDestination(playerWhoCasts, this.Range) is not null)
                {
                    // A second trace supplies the destination that both particle calls below use.
                    var targetDestination = RayTraceDestination(playerWhoCasts, this.Range);
                    // These four values are passed unchanged to both particle calls, so the two
                    // spawns share them.
                    var damageA = 85;
                    var damageB = 50;
                    var damageC = 22;
                    var alphaD = 220;

                    // The two calls differ only in their second to fourth arguments; every other
                    // argument, including the destination, is the same.
                    TrySpawnParticlesEntitySelectionSphere(playerWhoCasts, 1, true, 25.0f, targetDestination, damageA, damageB, damageC, alphaD, 20, 20, 10, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                    TrySpawnParticlesEntitySelectionSphere(playerWhoCasts, 3, false, 0.0f, targetDestination, damageA, damageB, damageC, alphaD, 20, 20, 10, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                }
            }

            // The method returns false on every tick, whether or not a target was traced.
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
            // Only a player caster is handled. For any other entity, nothing is applied and no
            // mana is spent.
            if (byEntity is EntityPlayer playerWhoCasts)
            {
                // A restore is recognised from the remaining duration saved at logout. A fresh
                // cast and a restore then share the steps below.
                var restoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
                // The caster is the default target, so a normal cast always buffs the caster.
                EntityAgent targetEntity = playerWhoCasts;
                // The target can switch to a companion only during a restore, and only when the
                // selection holds an EntityCompanionRM. The null-conditional also covers a missing
                // selection, in which case the caster keeps the buff.
                if (restoringExistingBuff && entitySel?.Entity is EntityCompanionRM targetEntityC)
                {
                    targetEntity = targetEntityC;
                }

                // The duration is resolved from the caster and the saved logout remainder before
                // the buff is built.
                var effectiveDuration = GetEffectiveDuration(playerWhoCasts, durationleftafterlogoutIn);
                var effectiveStatLevel = GetModifiedStats(playerWhoCasts, Id);
                // dic is an instance field that every cast of this object reuses, so it is cleared
                // first to keep entries from an earlier cast out of this buff.
                dic.Clear();

                // The last argument is true only for a fresh cast, which tells
                // ApplyChangesTypeBuff whether this application is new or a restore.
                ApplyChangesTypeBuff(effectiveDuration, StatusEffects, dic, targetEntity, isspellscrollIn, applyAsInfiniteIn, !restoringExistingBuff);

                // The success sound belongs to a fresh cast only; restores stay silent.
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

                // Mana is taken last, after the buff is applied, and never for a restore.
                // isspellscrollIn is passed along to the mana call.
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
            // Cancel does no cleanup and returns true. In this class, nothing is applied or
            // charged before OnCastStop.
            return true;
        }
    }
}
