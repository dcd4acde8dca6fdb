/*
 * Defines a tier-3 water evocation spell that targets a ray-traced point and spawns an unstable
 * attacking object there when casting ends. During casting, each step traces the player's view
 * within Range and, if a point is found, draws a particle sphere there as a target marker.
 * OnCastStop traces again, plays two sounds plus a server-only completion sound, creates the
 * object from an entity type keyed by this spell's Id, places it at the traced point with the
 * player's yaw, spawns it and charges mana.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.evocation.variantvoidpulse;
// Spell name: "Torrent"
// Assigned to variant: "whirling-torrent"

/// <summary>
/// Class representing the Torrent1 spell in DravoLor.
/// </summary>
public class Torrent1 : SpellBase
{
    /// <summary>
    /// Unlike the projectile spells, no Range is set here, so both ray traces use the Range value
    /// inherited from SpellBase.
    /// </summary>
    public Torrent1() : base(
        ESpellNames.torrent1.ToString())
    {
        Tier = 3;
        EssenceType = ESpellEssenceType.neutral.ToString();
        School = ESpellSchool.evocation.ToString();
        Element = EnumMagicElement.water.ToString();
        ManaCost = DravoLor.configSpell.TORRENT1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.TORRENT1_BASE_CASTTIME;
        Damage = DravoLor.configSpell.TORRENT1_BASE_DAMAGE;
        MoveWhileCasting = true;
        ResearchableBySpellforge = false;
        RunParticlesCasting = EParticleSpellEffects.castingneutralattackwater.ToString();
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
        // Check for player
        if (byEntity is EntityPlayer player)
        {
            // The marker only appears when the trace finds a point; a null result skips it for
            // that tick.
            if (RayTraceDestination(player, Range) != null)
            {
                // The trace runs a second time to fetch the point used for the particles.
                Vec3d destination = RayTraceDestination(player, Range);
                // Magic particles
                int rgb_red = 0;
                // These are the marker's base colour components followed by four per-channel
                // random ranges, passed in that order to the particle helper.
                int rgb_green = 0;
                int rgb_blue = 150;
                int rgb_alpha = 120;
                int rgb_random1 = 0;
                int rgb_random2 = 100;
                int rgb_random3 = 150;
                int rgb_random4 = 135;
                // Draws the particle sphere around the traced destination for this player.
                TrySpawnParticlesEntitySelectionSphere(
                    player,
                    2,
                    true,
                    100f, // Interaction with destination
                    destination,
                    rgb_red,
                    rgb_green,
                    rgb_blue,
                    rgb_alpha,
                    rgb_random1,
                    rgb_random2,
                    rgb_random3,
                    rgb_random4,
                    0.150f);
            }
        }


        // False is returned whether or not particles were drawn.
        return false;
    }

    /// <summary>
    /// Client + server: spell has been cancelled.
    /// </summary>
    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        // Non-player casters get no object, sound or mana charge.
        if (byEntity is EntityPlayer player)
        {
            // The target is traced fresh at release, so it follows where the player looks at that
            // moment rather than the last step's point.
            Vec3d destination = RayTraceDestination(player, Range);
            IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);

            // Play sounds
            player.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), player, byPlayer, false, 16, 0.1f);
            // Two impact sounds play for the caster, the first at volume 0.1 and the second at
            // 1.0.
            player.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), player, byPlayer, false, 16, 1.0f);

            // Play end casting dravolor sound
            if (player.World.Side.IsServer())
            {
                // Only the server plays the completion sound, so it is issued once.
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

            // Spawn unstable crystal
            EntityProperties attackCrystal = player.World.GetEntityType(new AssetLocation($"dravolor:spellattackingobject-{Id}-unstable"));
            // The type code is dravolor:spellattackingobject- plus this spell's Id plus -unstable,
            // so an entity type with that exact code has to exist for the spell.
            EntitySpellAttackingObjectRM attackcrystal = player.World.ClassRegistry.CreateEntity(attackCrystal) as EntitySpellAttackingObjectRM;
            attackcrystal.Pos.SetPos(destination);
            // ServerPos is synced from the destination set on Pos.
            attackcrystal.ServerPos.SetFrom(attackcrystal.Pos);
            attackcrystal.World = player.World;
            // The object takes the caster's yaw, so it faces the way the player was looking.
            attackcrystal.Pos.Yaw = player.Pos.Yaw;
            player.World.SpawnEntity(attackcrystal);

            // The throw animation starts after the object is spawned.
            player.StartAnimation("throw");

            // Consume mana
            ConsumeManaForSpell(player, Id, isspellscrollIn);
        }
    }    

    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        // Any cancel reason returns true; casting leaves no state behind.
        return true;
    }
}
