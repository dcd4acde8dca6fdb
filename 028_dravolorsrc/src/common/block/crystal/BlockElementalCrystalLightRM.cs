/*
 * Defines the fire, lightning and nature elemental crystal blocks. Each variant is given a
 * research trait at load by matching size and element segments in its code path. On the server,
 * breaking one spawns its drops and plays the break sound, and collecting one sends the elemental
 * crystal achievement unlock. A meditating player who keeps the crystal in view starts a timer and
 * sees particles. When the configured research time has passed in game hours and the trait is
 * still unknown, the player learns it.
 */
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.traits;

using System;
using System.Text;

using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace dravolor.src.common.block.crystal;

public class BlockElementalCrystalLightRM : BlockElementalCrystalRM
{
    #region Variables

    public static string NAME { get; } = "BlockElementalCrystalLightRM";

    private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

    // Traits
    protected double MeditationInsightResearchTimer { get; set; }
    /// <summary>
    /// The timer and the flag belong to the shared block object, not to a position, and are kept
    /// per player, so every crystal of this type uses the same start time for each player; a timer
    /// of zero marks research as not running.
    /// </summary>
    protected bool MeditationInsightResearchTimerSpawnParticles { get; set; }
    private readonly Dictionary<string, double> meditationTimersByPlayer = new Dictionary<string, double>();
    private readonly Dictionary<string, bool> meditationParticlesByPlayer = new Dictionary<string, bool>();
    public MagicalTraitsRM MeditationInsightDiscovery;
    #endregion Variables

    #region Load

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);

        ParticleSystem.InitEntityParticles();

        // Trait resets
        MeditationInsightResearchTimer = 0;
        MeditationInsightResearchTimerSpawnParticles = false;

        // The later checks overwrite the earlier ones, so a path holding several element segments
        // ends with the last match.
        if (Code.Path.Contains("-small-")) {
            if (Code.Path.Contains("-fire-")) MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchsmallcrystalfire.ToString());
            if (Code.Path.Contains("-lightning-")) MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchsmallcrystallightning.ToString());
            if (Code.Path.Contains("-nature-")) MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchsmallcrystalnature.ToString());
        }

        if (Code.Path.Contains("-large-")) {
            if (Code.Path.Contains("-fire-")) MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchlargecrystalfire.ToString());
            if (Code.Path.Contains("-lightning-")) MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchlargecrystallightning.ToString());
            if (Code.Path.Contains("-nature-")) MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchlargecrystalnature.ToString());

        }
    }
    #endregion Load

    #region Interaction

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
    #endregion Interaction

    #region Block

    public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
    {
        // Only the server spawns drops, and only when the player is missing or not in creative.
        // Drops is read directly, bypassing the unstable and impure rule in GetDrops.
        if (world.Side == EnumAppSide.Server && (byPlayer == null || byPlayer.WorldData.CurrentGameMode != EnumGameMode.Creative)) {
            foreach (BlockDropItemStack item in Drops) {
                ItemStack itemDrop = item.GetNextItemStack();
                if (itemDrop != null) world.SpawnItemEntity(itemDrop, new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
            }
            world.PlaySoundAt(Sounds.GetBreakSound(byPlayer).Location, pos.X, pos.Y, pos.Z, byPlayer);
        }
        else base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
        SpawnBlockBrokenParticles(pos, null);
        world.BlockAccessor.SetBlock(0, pos);
    }

    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
    {
        // Unstable and impure variants return no drops in place of their normal drops.
        if (Code.Path.Contains("-unstable-") || Code.Path.Contains("-impure-")) {
            return new ItemStack[0];
        } else return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
    }
    #endregion Block

    #region PickUp

    public override void OnCollected(ItemStack stack, Entity entity)
    {
        // The base OnCollected is skipped, so a pickup only reports the achievement.
        RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(this.api.World, entity, EAchievementTriggers.achievementelementalcrystal.ToString(), true);
    }
    #endregion PickUp

    #region Events

    public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
    {
        MeditationInsightResearchTimer = meditationTimersByPlayer.TryGetValue(byPlayer.PlayerUID, out double savedTimer) ? savedTimer : 0;
        MeditationInsightResearchTimerSpawnParticles = meditationParticlesByPlayer.TryGetValue(byPlayer.PlayerUID, out bool savedParticles) && savedParticles;
        // Trigger Time tracking
        if (!byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm", false)) {
            // Without active meditation the timer goes back to zero, so research must restart.
            MeditationInsightResearchTimer = 0;
            MeditationInsightResearchTimerSpawnParticles = false;
        }
        else {
            // Each fresh look resets the start time. The zero check below covers meditation that
            // begins while already looking.
            if (firstTick) {
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            if (MeditationInsightResearchTimer == 0) {
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            ParticleSystem.BlockParticlesForMeditationInsightResearch(api.World, 1, true, -40f, blockSel.Position.ToVec3d().AddCopy(0.5f, 0.5f, 0.5f), 0, 180, 180, 120, 0, 50, 50, 135, 1.5f);

            if (!MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait)) {
                // The config value is multiplied by 0.01 to get game hours. For example, 50 means
                // the trait is added once more than 0.5 game hours have passed since the start,
                // and this is checked on every look tick.
                if ((MeditationInsightResearchTimer + (DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01)) < byPlayer.Entity.World.Calendar.TotalHours) MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true, 0);
            }
        }
        meditationTimersByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimer;
        meditationParticlesByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimerSpawnParticles;
    }
    #endregion Events
}
