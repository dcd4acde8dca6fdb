/*
 * Defines a tier-3 frost evocation spell that releases one tier-2 rust-orb projectile in the
 * direction the player is looking once casting finishes. Its constructor sets dark essence, school
 * and element, and pulls mana cost, cast time, damage and range from the spell config. The
 * cast-start and per-tick hooks are empty, so OnCastStop carries the whole effect: it resolves
 * damage, plays sounds, creates and aims the orb, spawns it, plays the throw animation and charges
 * mana last.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.evocation.variantsrustorb;
// Spell name: "Cold Snap"
// Assigned to variant: "crystal-gale"

/// <summary>
/// Class representing the Coldsnap2 spell in DravoLor.
/// </summary>
public class Coldsnap2 : SpellBase
{
    /// <summary>
    /// The coldsnap2 enum name is passed to the base, and tuning figures come from
    /// DravoLor.configSpell.
    /// </summary>
    public Coldsnap2() : base(
        ESpellNames.coldsnap2.ToString())
    {
        Tier = 3;
        EssenceType = ESpellEssenceType.dark.ToString();
        School = ESpellSchool.evocation.ToString();
        Element = EnumMagicElement.frost.ToString();
        ManaCost = DravoLor.configSpell.COLDSNAP2_BASE_MANACOST;
        CastTime = DravoLor.configSpell.COLDSNAP2_BASE_CASTTIME;
        Damage = DravoLor.configSpell.COLDSNAP2_BASE_DAMAGE;
        Range = DravoLor.configSpell.COLDSNAP2_BASE_RANGE;
        MoveWhileCasting = true;
        ResearchableBySpellforge = false;
        RunParticlesCasting = EParticleSpellEffects.castingdarkattackfrost.ToString();
        // The lower-cased School selects the castcomplete-evocation sound file.
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"dravolor:sounds/effects/castcomplete-{School.ToLower()}.ogg");
    }

    /// <summary>
    /// Client + server: spell has started casting.
    /// </summary>
    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
    }
    
    /// <summary>
    /// Client side: what happens each tick while casting is active.
    /// </summary>
    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        // There is no step behaviour; the call always yields false.
        return false;
    }

    /// <summary>
    /// Client + server: spell has been cancelled.
    /// </summary>
    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        // Only an EntityPlayer caster triggers the effect; other agents produce nothing.
        if (byEntity is EntityPlayer player)
        {
            // Damage is computed once at release and stored on the projectile.
            float modifiedDamage = GetModifiedDamage(player, Id);
            IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);
            // Play sounds
            player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, byPlayer, false, 8, 1.0f);

            // Play end casting dravolor sound
            if (player.World.Side.IsServer())
            {
                // This sound is limited to the server so it plays once at the caster's position
                // rather than once per side.
                player.World.PlaySoundAt(
                    SoundAssetLocationSpellCastingSuccessful,
                    player.Pos.X,
                    player.Pos.Y,
                    player.Pos.Z,
                    null,
                    1f,
                    16f,
                    0.5f);
            }

            // Spawn tier2 projectile
            EntityProperties tier2projectile = player.World.GetEntityType(new AssetLocation($"dravolor:spellprojectilerustorb-tier2-{Element.ToLower()}"));
            // For element frost the code is dravolor:spellprojectilerustorb-tier2-frost; the
            // created entity is used as an EntityProjectileSpellRustOrbRM.
            EntityProjectileSpellRustOrbRM projectileentity = player.World.ClassRegistry.CreateEntity(tier2projectile) as EntityProjectileSpellRustOrbRM;
            projectileentity.FiredBy = player;
            projectileentity.Damage = modifiedDamage;
            projectileentity.ProjectileStack = slot.Itemstack;
            projectileentity.Element = Element;
            // A factor of 0 zeroes both spreads, so the orb flies exactly along the view.
            float inaccuracyCircle = 0f;  //adjustable: 0 = perfect, ~0.02–0.1 = small/medium spread, bigger = very scattered
            // With aimingAccuracy 0 this is 1; with 1 or higher it clamps to 0.001 instead of
            // reaching zero or going negative.
            float accuracy = Math.Max(0.001f, 1f - byEntity.Attributes.GetFloat("aimingAccuracy"));
            // Spread = random aim value (1.0 if missing) × accuracy × 0.75 × factor; with the
            // factor at 0, the result is 0.
            double pitchSpread = player.WatchedAttributes.GetDouble("aimingRandPitch", 1.0) * accuracy * (0.75 * inaccuracyCircle);
            double yawSpread = player.WatchedAttributes.GetDouble("aimingRandYaw", 1.0) * accuracy * (0.75 * inaccuracyCircle);
            // The origin is the player's position at eye height minus 0.125.
            Vec3d from = player.Pos.XYZ.Add(0, player.LocalEyePos.Y - 0.125, 0);
            // Offsetting one unit along pitch and yaw makes to minus from a unit direction.
            Vec3d to = from.AheadCopy(1, player.Pos.Pitch + pitchSpread, player.Pos.Yaw + yawSpread);
            // Multiplying by 0.42 gives the starting motion a length of 0.42.
            Vec3d dir = (to - from) * 0.42f;
            // The spawn point sits 0.21 behind the caster at the same eye-level offset; the
            // direction is unaffected.
            Vec3d spawnPos = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0, byEntity.LocalEyePos.Y - 0.125, 0);
            projectileentity.Pos.SetPos(spawnPos);
            projectileentity.Pos.Motion.Set(dir);
            // Pos is copied into ServerPos so both agree before spawning.
            projectileentity.ServerPos.SetFrom(projectileentity.Pos);
            projectileentity.World = player.World;
            player.World.SpawnEntity(projectileentity);
            player.StartAnimation("throw");

            // Consume mana
            ConsumeManaForSpell(player, Id, isspellscrollIn);
        }
    }

    /// <summary>
    /// This answers true for every cancel reason, since no casting state is kept.
    /// </summary>
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return true;
    }
}
