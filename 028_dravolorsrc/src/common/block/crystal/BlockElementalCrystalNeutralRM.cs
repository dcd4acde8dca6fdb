/*
 * Defines the water and earth elemental crystal blocks. At load, each variant gets a research
 * trait chosen from the size and element segments of its code path. Breaking one spawns drops and
 * a sound on the server, and collecting one sends the elemental crystal achievement unlock. While
 * a meditating player looks at it, a start time is held and particles show. After the configured
 * research time passes in game hours, an unknown trait is granted.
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

public class BlockElementalCrystalNeutralRM : BlockElementalCrystalRM
{
    #region Variables

    public static string NAME { get; } = "BlockElementalCrystalNeutralRM";

    private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

    // Traits
    protected double MeditationInsightResearchTimer { get; set; }
    /// <summary>
    /// These fields sit on the block object, kept per player, so every placed crystal of this type
    /// shares one start time for each viewer; zero means research has not started.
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

        // A later matching check overwrites an earlier one, so the trait follows the last size and
        // element segments matched.
        if (Code.Path.Contains("-small-")) {
            if (Code.Path.Contains("-water-")) MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchsmallcrystalwater.ToString());
            if (Code.Path.Contains("-earth-")) MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchsmallcrystalearth.ToString());
        }

        if (Code.Path.Contains("-large-")) {
            if (Code.Path.Contains("-water-")) MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchlargecrystalwater.ToString());
            if (Code.Path.Contains("-earth-")) MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchlargecrystalearth.ToString());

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
        // Drops are spawned only on the server, and only for a missing or non-creative player. The
        // loop reads Drops directly, so the unstable and impure rule in GetDrops is not applied to
        // them.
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
        // Unstable and impure variants give no drops instead of their drop list.
        if (Code.Path.Contains("-unstable-") || Code.Path.Contains("-impure-")) {
            return new ItemStack[0];
        } else return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
    }
    #endregion Block

    #region PickUp

    public override void OnCollected(ItemStack stack, Entity entity)
    {
        // Base OnCollected is not called; a pickup only sends the achievement.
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
            // Looking while not meditating zeroes the timer, so progress is lost.
            MeditationInsightResearchTimer = 0;
            MeditationInsightResearchTimerSpawnParticles = false;
        }
        else {
            // A new look restarts the timer. The zero check below starts it if meditation begins
            // during a look.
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
                // The config time times 0.01 gives game hours. With 50, the trait comes once more
                // than 0.5 game hours have passed since the start.
                if ((MeditationInsightResearchTimer + (DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01)) < byPlayer.Entity.World.Calendar.TotalHours) MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true, 0);
            }
        }
        meditationTimersByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimer;
        meditationParticlesByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimerSpawnParticles;
    }
    #endregion Events
}
