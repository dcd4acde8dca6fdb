/*
 * Defines a tier-3 wind evocation spell that fires one tier-2 rust-orb projectile straight along
 * the player's view when casting ends. The constructor sets element, essence and school, and reads
 * cost, cast time, damage and range from the spell config. The start and per-tick hooks do
 * nothing, so every effect happens in OnCastStop. That method computes damage, plays sounds,
 * builds, aims and spawns the projectile, starts the throw animation and then charges mana.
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
// Spell name: "Aeroblast"
// Assigned to variant: "storm-steward"

/// <summary>
/// Class representing the Aeroblast2 spell in DravoLor.
/// </summary>
public class Aeroblast2 : SpellBase
{
    /// <summary>
    /// The base receives the aeroblast2 enum name; the numeric tuning values come from
    /// DravoLor.configSpell.
    /// </summary>
    public Aeroblast2() : base(
        ESpellNames.aeroblast2.ToString())
    {
        Tier = 3;
        EssenceType = ESpellEssenceType.dark.ToString();
        School = ESpellSchool.evocation.ToString();
        Element = EnumMagicElement.wind.ToString();
        ManaCost = DravoLor.configSpell.AEROBLAST2_BASE_MANACOST;
        CastTime = DravoLor.configSpell.AEROBLAST2_BASE_CASTTIME;
        Damage = DravoLor.configSpell.AEROBLAST2_BASE_DAMAGE;
        Range = DravoLor.configSpell.AEROBLAST2_BASE_RANGE;
        MoveWhileCasting = true;
        ResearchableBySpellforge = false;
        RunParticlesCasting = EParticleSpellEffects.castingdarkattackwind.ToString();
        // The sound path uses School in lower case, so it resolves to the castcomplete-evocation
        // sound.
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
        // No per-tick effect is produced, and the result is false for every call.
        return false;
    }

    /// <summary>
    /// Client + server: spell has been cancelled.
    /// </summary>
    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        // Only player casters are handled; any other EntityAgent gets no projectile, sound or mana
        // charge.
        if (byEntity is EntityPlayer player)
        {
            // Damage is resolved once, at release, and assigned to the projectile.
            float modifiedDamage = GetModifiedDamage(player, Id);
            IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);
            // Play sounds
            player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, byPlayer, false, 8, 1.0f);

            // Play end casting dravolor sound
            if (player.World.Side.IsServer())
            {
                // Restricted to the server, so the completion sound at the player's coordinates is
                // issued once even though this hook runs on both sides.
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
            // The type code is built from Element, so wind gives
            // dravolor:spellprojectilerustorb-tier2-wind; the entity is then used as an
            // EntityProjectileSpellRustOrbRM.
            EntityProjectileSpellRustOrbRM projectileentity = player.World.ClassRegistry.CreateEntity(tier2projectile) as EntityProjectileSpellRustOrbRM;
            projectileentity.FiredBy = player;
            projectileentity.Damage = modifiedDamage;
            projectileentity.ProjectileStack = slot.Itemstack;
            projectileentity.Element = Element;
            // With the spread factor at 0, both spreads multiply out to 0, so the aim is exact
            // whatever the aiming attributes hold.
            float inaccuracyCircle = 0f;  //adjustable: 0 = perfect, ~0.02–0.1 = small/medium spread, bigger = very scattered
            // Accuracy is 1 minus aimingAccuracy, floored at 0.001: 0.3 gives 0.7, and 1 or more
            // gives 0.001.
            float accuracy = Math.Max(0.001f, 1f - byEntity.Attributes.GetFloat("aimingAccuracy"));
            // Each spread is the random aim value (1.0 if unset) × accuracy × 0.75 × the spread
            // factor; for example, 1.0 × 0.7 × 0.75 × 0.04 = 0.021.
            double pitchSpread = player.WatchedAttributes.GetDouble("aimingRandPitch", 1.0) * accuracy * (0.75 * inaccuracyCircle);
            double yawSpread = player.WatchedAttributes.GetDouble("aimingRandYaw", 1.0) * accuracy * (0.75 * inaccuracyCircle);
            // The aim origin is the player's position raised to eye height less 0.125.
            Vec3d from = player.Pos.XYZ.Add(0, player.LocalEyePos.Y - 0.125, 0);
            // AheadCopy gives the point one unit away along the adjusted pitch and yaw, so to
            // minus from is a unit vector.
            Vec3d to = from.AheadCopy(1, player.Pos.Pitch + pitchSpread, player.Pos.Yaw + yawSpread);
            // Scaling by 0.42 gives the projectile a starting motion of length 0.42 in the view
            // direction.
            Vec3d dir = (to - from) * 0.42f;
            // The spawn point is 0.21 behind the caster at the same eye-level offset, while the
            // direction still comes from the aim vector.
            Vec3d spawnPos = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0, byEntity.LocalEyePos.Y - 0.125, 0);
            projectileentity.Pos.SetPos(spawnPos);
            projectileentity.Pos.Motion.Set(dir);
            // ServerPos copies the newly set Pos, so both position records agree before spawning.
            projectileentity.ServerPos.SetFrom(projectileentity.Pos);
            projectileentity.World = player.World;
            player.World.SpawnEntity(projectileentity);
            player.StartAnimation("throw");

            // Consume mana
            ConsumeManaForSpell(player, Id, isspellscrollIn);
        }
    }

    /// <summary>
    /// This returns true for every cancel reason; casting builds no state in this class, so nothing
    /// has to be undone.
    /// </summary>
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return true;
    }
}
