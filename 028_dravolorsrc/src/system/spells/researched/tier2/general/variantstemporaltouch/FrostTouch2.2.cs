/*
 * Implements the frost-element, dark-essence variant of the tier 2 touch spell, whose effect runs
 * entirely when casting stops. The constructor reads cost, cast time, damage and range from the
 * FROSTTOUCH2 config values. OnCastStop, for player casters only, traces a ray to Range, damages
 * entities near its end, plays sounds, spawns particles and charges mana last.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;

using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.tier2.general.variantstemporaltouch;

public class FrostTouch2 : SpellBase
{
    /// <summary>
    /// The base constructor receives the enum member's name as text, here "frosttouch2".
    /// </summary>
    public FrostTouch2() : base(ESpellNames.frosttouch2.ToString())
    {
        Tier                                     = 2;
        EssenceType                              = ESpellEssenceType.dark.ToString();
        School                                   = ESpellSchool.general.ToString();
        Element                                  = EnumMagicElement.frost.ToString();
        ManaCost                                 = DravoLor.configSpell.FROSTTOUCH2_BASE_MANACOST;
        CastTime                                 = DravoLor.configSpell.FROSTTOUCH2_BASE_CASTTIME;
        Damage                                   = DravoLor.configSpell.FROSTTOUCH2_BASE_DAMAGE;
        Range                                    = DravoLor.configSpell.FROSTTOUCH2_BASE_RANGE;
        MoveWhileCasting                         = true;
        // Unlike TemporalTouch2, this variant sets ResearchableBySpellforge to false and does not
        // set HasElementalVariants.
        ResearchableBySpellforge                 = false;
        RunParticlesCasting                      = EParticleSpellEffects.castingdarkattackfrost.ToString();
        // School is "general", so this yields dravolor:sounds/effects/castcomplete-general.ogg; it
        // depends on School being assigned first.
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"dravolor:sounds/effects/castcomplete-{School.ToLower()}.ogg");
    }

    public override void OnCastStart(
        ItemSlot          itemslot,           EntityAgent       byEntity,   BlockSelection blockSel, EntitySelection entitySel, bool firstEvent,
        ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn
    ) { }

    /// <summary>
    /// Neither OnCastStart nor this step stores state or applies effects; all of that is left to
    /// OnCastStop.
    /// </summary>
    public override bool OnCastStep(
        float       secondsUsed,                  ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel,
        EntitySelection entitySel, bool       isspellscrollIn, bool       inprismofmagnificationIn, bool inprismofduplicationIn
    ) { return false; }

    public override void OnCastStop(
        float      secondsUsed,   ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn,
        bool       inprismofmagnificationIn, bool       inprismofduplicationIn, float durationleftafterlogoutIn
    )
    {
        // A caster that is not an EntityPlayer gets no damage or sound and is not charged.
        if (byEntity is EntityPlayer player)
        {
            // Get the endpoint of the ray cast towards the spell range.
            var spellDestination     = RayTraceDestination(player, Range);
            // Two units shorter than the damage ray: with Range 12 the particles sit at distance
            // 10.
            var spellParticleCastPos = RayTraceDestination(player, Range - 2);

            // Should not ever happen but just incase.
            if (spellDestination == null)
            {
                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                // This exit precedes ConsumeManaForSpell, so an invalid target costs no mana.
                return;
            }

            // Get player
            var playerpl = player.World.PlayerByUid(player.PlayerUID);

            // Bounce sound at the caster, with no pitch randomization, range 8 and volume 1.
            player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, playerpl, false, 8, 1);

            // Only the server starts the completion sound, at the caster's position with pitch 1,
            // range 16 and volume 0.5.
            if (player.World.Side.IsServer())
                player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1, 16, 0.5f);

            // Damage is adjusted for this caster and spell before any hit, then passed with area
            // 1.75 and the FROSTTOUCH2_BASE_MAXTARGETS cap.
            var modifiedDamage = GetModifiedDamage(player, Id);

            // Damage the entities within the area of the ray destination.
            DamageEntitiesWithArea(
                player, spellDestination, 1.75f, DravoLor.configSpell.FROSTTOUCH2_BASE_MAXTARGETS, modifiedDamage, Element
            );

            // Run particles
            RunParticlesForSpellTypeGenericTimed(
                player, spellParticleCastPos.ToVec3f(), (float)player.LocalEyePos.Y, 1.0f, Id
            );

            // Consume mana after successful cast step finish and damage entities with area.
            ConsumeManaForSpell(player, Id, isspellscrollIn);
        }
    }

    /// <summary>
    /// Always lets the cast be cancelled; mana is charged only at the end of OnCastStop, so there
    /// is nothing to undo.
    /// </summary>
    public override bool OnCastCancel(
        float      secondsUsed,  ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn,
        bool       inprismofmagnificationIn, bool       inprismofduplicationIn
    )
    {
        return true;
    }
}
