/*
 * Defines a tier-one neutral-essence earth touch attack that does its work when the cast is
 * released. OnCastStop ray-traces for a target at full range and reports a failure, with no cost,
 * if none is found. It then traces again at range minus two for the particle point, plays a bounce
 * sound and a server-side completion sound, and damages an area at the hit point. Finally it
 * spawns timed particles and consumes mana.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.tier1.general.variantstemporaltouch;

public class EarthTouch1 : SpellBase
{
    public EarthTouch1() : base(ESpellNames.earthtouch1.ToString())
    {
        Tier = 1;
        EssenceType = ESpellEssenceType.neutral.ToString();
        School = ESpellSchool.general.ToString();
        Element = EnumMagicElement.earth.ToString();

        // Earth-specific stats are read from the spell config.
        ManaCost = DravoLor.configSpell.EARTHTOUCH1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.EARTHTOUCH1_BASE_CASTTIME;
        Damage = DravoLor.configSpell.EARTHTOUCH1_BASE_DAMAGE;
        Range = DravoLor.configSpell.EARTHTOUCH1_BASE_RANGE;
        MoveWhileCasting = true;

        // Kept out of spellforge research by this flag.
        ResearchableBySpellforge = false;

        RunParticlesCasting = EParticleSpellEffects.castingneutralattackearth.ToString();

        // The sound path comes from the lowercased school name and resolves to the general-school
        // completion sound.
        SoundAssetLocationSpellCastingSuccessful = new($"dravolor:sounds/effects/castcomplete-{School.ToLower()}.ogg");
    }

    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        //empty
    }

    /// <summary>
    /// No per-step work; returns false on every call.
    /// </summary>
    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return false;
    }

    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
    {
        // Only player casters are handled; other entities produce nothing.
        if (byEntity is EntityPlayer player)
        {
            Vintagestory.API.MathTools.Vec3d dest = RayTraceDestination(player, Range);

            if (dest == null)
            {
                // Failing here returns before any sound, damage or mana use.
                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                return;
            }

            // Traced two shorter, so a Range of 8 gives a particle point traced at 6, short of
            // where damage lands.
            Vintagestory.API.MathTools.Vec3d destinatio2 = RayTraceDestination(player, Range - 2);

            IPlayer currentPlayer = player.World.PlayerByUid(player.PlayerUID);

            //abipity used sound to player
            player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, currentPlayer, false, 8);

            // Only the server plays the completion sound, at range 16 and half volume.
            if (player.World.Side.IsServer())
            {
                player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 0.5f);
            }

            //abipity attack-run
            float damage = GetModifiedDamage(player, Id);

            // Area damage at the full-range hit point, 1.75 as the area size, capped by the earth
            // max-targets setting.
            DamageEntitiesWithArea(player, dest, 1.75f, DravoLor.configSpell.EARTHTOUCH1_BASE_MAXTARGETS, damage, Element);

            RunParticlesForSpellTypeGenericTimed(player, destinatio2.ToVec3f(), (float)player.LocalEyePos.Y, 1, Id, "");

            // Mana is consumed last, after a target was confirmed.
            ConsumeManaForSpell(player, Id, isspellscrollIn);
        }
    }

    /// <summary>
    /// Returns true for every cancel reason.
    /// </summary>
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return true;
    }
}
