/*
 * Launches a rust orb projectile along the caster's line of sight when the cast is released. For
 * player casters, OnCastStop computes the modified damage, plays the launch and completion sounds,
 * and creates the orb entity chosen by the element. It places the orb behind the caster at eye
 * height and gives it a velocity of length 0.5 in the look direction. Finally it spawns the orb,
 * starts the throw animation and charges mana. The start, step and cancel handlers do nothing.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.evocation;

/// <summary>
/// Follows the same layout as RustNova1 with its own config keys. Element serves both as the
/// projectile code suffix and as the value copied onto the projectile.
/// </summary>
public class RustOrb1 : SpellBase
{
    public RustOrb1() : base(ESpellNames.rustorb1.ToString())
    {
        Tier = 2;
        EssenceType = ESpellEssenceType.neutral.ToString();
        School = ESpellSchool.evocation.ToString();
        Element = EnumMagicElement.rust.ToString();
        ManaCost = DravoLor.configSpell.RUSTORB1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.RUSTORB1_BASE_CASTTIME;
        Damage = DravoLor.configSpell.RUSTORB1_BASE_DAMAGE;
        Range = DravoLor.configSpell.RUSTORB1_BASE_RANGE;
        MoveWhileCasting = true;
        HasElementalVariants = true;
        RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"{ModAPI.Domain}:sounds/effects/castcomplete-{School.ToLower()}.ogg");
    }

    public override void OnCastStart(
        ItemSlot itemslot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel,
        bool firstEvent,
        ref EnumHandHandling handling,
        bool isspellscrollIn,
        bool inprismofmagnificationIn,
        bool inprismofduplicationIn
    ) { }

    /// <summary>
    /// No aiming preview is shown while the cast is held.
    /// </summary>
    public override bool OnCastStep(
        float secondsUsed,
        ItemSlot slot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel,
        bool isspellscrollIn,
        bool inprismofmagnificationIn,
        bool inprismofduplicationIn
    )
    {
        return false;
    }

    public override void OnCastStop(
        float secondsUsed,
        ItemSlot slot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel,
        bool isspellscrollIn,
        bool inprismofmagnificationIn,
        bool inprismofduplicationIn,
        float durationleftafterlogoutIn,
        bool applyAsInfiniteIn = false
    )
    {
        // Non-player casters launch nothing and spend no mana.
        if (byEntity is EntityPlayer player)
        {
            //get modified damage
            float calculateddamage = GetModifiedDamage(player, Id);


            // Passing the caster as the dual-call player keeps them from hearing the launch sound
            // twice when this code runs on both sides.
            IPlayer dualCallPlayer = player?.World.PlayerByUid(player.PlayerUID);
            player?.World.PlaySoundAt(new AssetLocation($"{ModAPI.Domain}:sounds/energyball-bounce"),
                                            player,
                                            dualCallPlayer,
                                            false,
                                            8);

            // The completion sound is issued only by the server.
            if (player.World.Side.IsServer())
            {
                player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful,
                                                        player.Pos.X,
                                                        player.Pos.Y,
                                                        player.Pos.Z,
                                                        null,
                                                        1,
                                                        16,
                                                        0.5f);
            }


            // For the rust element this resolves to spellprojectilerustorb-tier1-rust. The
            // registered class for that type must be EntityProjectileSpellRustOrbRM for the as
            // cast and the assignments below to work.
            EntityProperties type = player.World.GetEntityType(new AssetLocation($"{ModAPI.Domain}:spellprojectilerustorb-tier1-{Element.ToLower()}"));
            EntityProjectileSpellRustOrbRM projectile = player.World.ClassRegistry.CreateEntity(type) as EntityProjectileSpellRustOrbRM;
            projectile.FiredBy = player;
            projectile.Damage = calculateddamage;
            projectile.ProjectileStack = slot.Itemstack;
            projectile.Element = Element;

            // Turns the aimingAccuracy attribute (default 0) into a factor of at most 1. An
            // attribute of 0 gives 1, 0.3 gives 0.7, and 1 or more gives 0 or less before the
            // floor below.
            float accuracy = Math.Min(1f,
                1 - byEntity.Attributes.GetFloat("aimingAccuracy", 0));
            // The 0.001 floor keeps 1 / accuracy finite in the offset formulas; at the floor that
            // factor is 1000.
            accuracy = Math.Max(0.001f, accuracy);

            // The pitch and yaw offsets read aimingRandPitch and aimingRandYaw (default 1) and
            // scale them by 1 / accuracy and by the constant factor at the end of each line.
            double pitchOffset = player.WatchedAttributes.GetDouble("aimingRandPitch", 1) *
                                 (1 / accuracy) * (0.75 * 0);
            double yawOffset = player.WatchedAttributes.GetDouble("aimingRandYaw", 1) *
                               (1 / accuracy) * (0.75 * 0);

            // The view point is the caster's position raised by the eye height minus 0.05.
            Vec3d viewVector = player.Pos.XYZ.Add(0.0, player.LocalEyePos.Y - 0.05, 0.0);
            // AheadCopy(1, ...) gives the point one block ahead along the pitch and yaw.
            // Subtracting the view point leaves a unit direction, and halving it yields a velocity
            // of length 0.5.
            Vec3d aheadVector = (viewVector.AheadCopy(1, player.Pos.Pitch + pitchOffset,
                                     player.Pos.Yaw + yawOffset) -
                                 viewVector) * 0.5f;
            // Uses byEntity, which here is the same object as player. The origin sits 0.21 behind
            // the caster at the same height as the view point, so the flight path runs parallel to
            // the line of sight.
            Vec3d projectileOrigin = byEntity.Pos.BehindCopy(0.21).XYZ.Add(
                0.0, byEntity.LocalEyePos.Y - 0.05, 0.0);

            projectile.Pos.SetPos(projectileOrigin);
            // Only this motion aims the orb; the position alone carries no direction.
            projectile.Pos.Motion.Set(aheadVector);
            projectile.Pos.SetFrom(projectile.Pos);
            projectile.World = player.World;
            // The spawn, the animation and the mana cost come only after every field has been set.
            player.World.SpawnEntity(projectile);
            player.StartAnimation("throw");
            ConsumeManaForSpell(player, Id, isspellscrollIn);
        }
    }

    /// <summary>
    /// Always returns true; nothing needs undoing.
    /// </summary>
    public override bool OnCastCancel(
        float secondsUsed,
        ItemSlot slot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel,
        EnumItemUseCancelReason cancelReason,
        bool isspellscrollIn,
        bool inprismofmagnificationIn,
        bool inprismofduplicationIn
    )
    {
        return true;
    }
}
