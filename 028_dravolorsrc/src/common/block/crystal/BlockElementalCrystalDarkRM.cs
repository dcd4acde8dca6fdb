/*
 * Defines the wind, frost and arcane elemental crystal blocks. Each variant is tied at load to a
 * research trait taken from its code path. Breaking one spawns its drops and break sound on the
 * server, and picking one up triggers the elemental crystal achievement. While a meditating player
 * keeps looking at the crystal, a start time is kept and particles play. Once the configured
 * research time has passed in game hours, the trait is granted if the player does not know it yet.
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

public class BlockElementalCrystalDarkRM : BlockElementalCrystalRM
{
    #region Variables

    public static string NAME { get; } = "BlockElementalCrystalDarkRM";

    private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

    // Traits
    protected double MeditationInsightResearchTimer { get; set; }
    /// <summary>
    /// The start time and the flag are fields of the block object, not of a block entity, kept
    /// per player. All placed crystals of this type share one timer for each player, and zero
    /// means no research is running.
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

        // Each matching check overwrites the one before it, so the trait follows the last size and
        // element segments found in the code path.
        if (Code.Path.Contains("-small-")) {
            if (Code.Path.Contains("-wind-")) MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchsmallcrystalwind.ToString());
            if (Code.Path.Contains("-frost-")) MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchsmallcrystalfrost.ToString());
            if (Code.Path.Contains("-arcane-")) MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchsmallcrystalarcane.ToString());
        }

        if (Code.Path.Contains("-large-")) {
            if (Code.Path.Contains("-wind-")) MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchlargecrystalwind.ToString());
            if (Code.Path.Contains("-frost-")) MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchlargecrystalfrost.ToString());
            if (Code.Path.Contains("-arcane-")) MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchlargecrystalarcane.ToString());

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
        // Drops spawn only on the server and not for creative players; a null player counts as
        // non-creative. The loop reads Drops directly, so the unstable and impure rule in GetDrops
        // does not filter what it spawns.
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
        // Unstable and impure variants return no drops instead of their listed drops.
        if (Code.Path.Contains("-unstable-") || Code.Path.Contains("-impure-")) {
            return new ItemStack[0];
        } else return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
    }
    #endregion Block

    #region PickUp

    public override void OnCollected(ItemStack stack, Entity entity)
    {
        // The base OnCollected is not called, so a pickup only sends the achievement unlock.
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
            // Looking without meditating resets the timer, so research starts over.
            MeditationInsightResearchTimer = 0;
            MeditationInsightResearchTimerSpawnParticles = false;
        }
        else {
            // A fresh look restarts the timer. The zero check below also starts it when meditation
            // begins in the middle of a look.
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
                // RESEARCHTIME is scaled by 0.01 into game hours. With a value of 50, the trait is
                // granted on the first look tick more than 0.5 game hours after the start.
                if ((MeditationInsightResearchTimer + (DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01)) < byPlayer.Entity.World.Calendar.TotalHours) MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true, 0);
            }
        }
        meditationTimersByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimer;
        meditationParticlesByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimerSpawnParticles;
    }
    #endregion Events
}
