/*
 * Raises the "generation" watched attribute of a targeted non-player creature by the spell's stat
 * level, as long as the creature is still below a configured maximum. While the cast is held,
 * OnCastStep ray traces for an entity agent within Range and spawns particles at its position on
 * each tick. OnCastStop then checks the selection, updates the attribute, messages the player,
 * plays the sound on the server and spends mana. A missing target, a player target or a creature
 * already at the limit gets a failure message and costs nothing. No Duration or buff type is set
 * here, because the effect is a single attribute change.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;

namespace dravolor.src.system.spells.researched.tier1.general
{
    /// <summary>
    /// Represents the Befriend Animal I spell, which raises the generation of a targeted animal.
    /// </summary>
    public class BefriendAnimal1 : SpellBase
    {
        /// <summary>
        /// The enum name is the spell id. Unlike the buff spells, this one sets Range and leaves
        /// duration and buff settings untouched.
        /// </summary>
        public BefriendAnimal1() : base(ESpellNames.befriendanimal1.ToString())
        {
            Tier = 1;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.BEFRIENDANIMAL1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.BEFRIENDANIMAL1_BASE_CASTTIME;
            // Stats is the amount added to the generation attribute on each successful cast.
            Stats = DravoLor.configSpell.BEFRIENDANIMAL1_BASE_STATS;
            // Range caps the distance of the entity ray trace in OnCastStep.
            Range = DravoLor.configSpell.BEFRIENDANIMAL1_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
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
            // Only a player caster gets particles; any other caster just returns false.
            if (byEntity is EntityPlayer playerWhoCasts)
            {
                // The first trace only checks whether an entity agent lies within Range. With no
                // hit, nothing spawns this tick.
                if (RayTraceDestinationSelectedEntityAgent(playerWhoCasts, Range) is not null)
                {
                    // A second trace fetches the same kind of hit, and its position vector becomes
                    // the particle centre.
                    var targetDestinationSphericalPrecise = RayTraceDestinationSelectedEntityAgent(playerWhoCasts, Range).Pos.XYZ;
                    // These values are passed unchanged into the particle call below.
                    var damageA = 20;
                    var damageB = 250;
                    var damageC = 220;
                    var alphaD = 220;

                    // There is a single particle call per tick, centred on the traced creature's
                    // position.
                    TrySpawnParticlesEntitySelectionSphere(playerWhoCasts, 10, false, 250.0f, targetDestinationSphericalPrecise, damageA, damageB, damageC, alphaD, 115, 15, 15, 35, 0.75f);
                }
            }

            // False is returned on every tick, whether or not a creature was traced.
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
            // Non-player casters are ignored, with no message and no mana cost.
            if (byEntity is EntityPlayer playerWhoCasts)
            {
                // The target must be an EntityAgent that is not a player. A null selection, a
                // non-agent entity or a player target all fall through to the no-target message.
                if (entitySel is not null && entitySel.Entity is not null && entitySel.Entity is EntityAgent targetEntity && targetEntity is not EntityPlayer)
                {
                    // The comparison is strict and a missing attribute reads as 0. For example,
                    // with a maximum of 3, generation 2 passes while generation 3 is refused.
                    if (targetEntity.WatchedAttributes.GetInt("generation", 0) < DravoLor.configSpell.BEFRIENDANIMAL1_BASE_MAXGENERATION)
                    {
                        // The current value is read again and Stats is added with any fraction
                        // dropped by the int cast. For example, with Stats 1.5, generation 2
                        // becomes 3.
                        targetEntity.WatchedAttributes.SetInt("generation", System.Math.Min(targetEntity.WatchedAttributes.GetInt("generation", 0) + (int)Stats, DravoLor.configSpell.BEFRIENDANIMAL1_BASE_MAXGENERATION));
                        // The success message goes to the caster only after the attribute has
                        // changed.
                        PlayerMessageGeneric(playerWhoCasts, "msg-world-startspelleffect-befriendanimal1");

                        if (playerWhoCasts.World.Side.IsServer())
                        {
                            // The sound is played only on the server side, at the caster's
                            // position, with pitch 1.0, a 16-block range and volume 0.5.
                            playerWhoCasts.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, playerWhoCasts.Pos.X, playerWhoCasts.Pos.Y, playerWhoCasts.Pos.Z, null, 1.0f, 16.0f, 0.5f);
                        }

                        // Mana is consumed on this success path only, after the attribute has
                        // changed.
                        ConsumeManaForSpell(playerWhoCasts, Id, isspellscrollIn);
                    }
                    else
                    {
                        // A creature at or above the limit gets this failure suffix, with no
                        // attribute change and no mana spent.
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-spellistooweaktotakeeffect");
                    }
                }
                else
                {
                    // Reached when no valid creature is selected; nothing changes and no mana is
                    // spent.
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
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
            // Nothing is changed or charged before OnCastStop, so cancelling returns true with no
            // cleanup.
            return true;
        }
    }
}
