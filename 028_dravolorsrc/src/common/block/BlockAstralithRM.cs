/*
 * Lets a meditating player research a trait by looking at this block. On each look tick while
 * meditation is on, it spawns particles at the block centre and grants the trait once enough
 * in-game time has passed since the look began. The particle system is inherited and readied by
 * the base OnLoaded. The timer is held on the block object, not per position or per player, and is
 * cleared on any tick where the looking player is not meditating.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using dravolor.src.common.particle;
using dravolor.src.system.enums;
using dravolor.src.system.traits;

namespace dravolor.src.common.block;

public class BlockAstralithRM : BlockMultiblockMagicFrameRM
{
    public static string NAME { get; } = "BlockAstralithRM";

    /// <summary>
    /// Trait helper built from the researchastralith enum name; it both tests whether the player
    /// knows the trait and adds it.
    /// </summary>
    public MagicalTraitsRM MeditationInsightDiscovery;
    /// <summary>
    /// In-game hour at which the current look began; 0 means no look is being timed.
    /// </summary>
    protected double MeditationInsightResearchTimer { get; set; }
    protected bool MeditationInsightResearchTimerSpawnParticles { get; set; }
    private readonly Dictionary<string, double> meditationTimersByPlayer = new Dictionary<string, double>();
    private readonly Dictionary<string, bool> meditationParticlesByPlayer = new Dictionary<string, bool>();

    public BlockAstralithRM()
    {
    }

    public override void OnLoaded(ICoreAPI api)
    {
        // Runs first so the inherited particle system is initialised before any look tick uses it.
        base.OnLoaded(api);

        MeditationInsightResearchTimer = 0;
        MeditationInsightResearchTimerSpawnParticles = false;

        MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchastralith.ToString());
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
    {
        MeditationInsightResearchTimer = meditationTimersByPlayer.TryGetValue(byPlayer.PlayerUID, out double savedTimer) ? savedTimer : 0;
        MeditationInsightResearchTimerSpawnParticles = meditationParticlesByPlayer.TryGetValue(byPlayer.PlayerUID, out bool savedParticles) && savedParticles;
        // Leaving meditation while still looking resets the timer, so the whole research time has
        // to pass in one unbroken meditation.
        if (byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm") == false)
        {
            MeditationInsightResearchTimer = 0;
            MeditationInsightResearchTimerSpawnParticles = false;
        }
        else
        {
            if (firstTick == true)
            {
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            // Covers a look that began before meditation: firstTick has already passed, so the
            // timer cleared by the reset is armed on the first meditating tick instead.
            if (MeditationInsightResearchTimer == 0)
            {
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            //particle spawning code
            ParticleSystem.BlockParticlesForMeditationInsightResearch(api.World, 1, true, -40, 
                                                                      blockSel.Position.ToVec3d().AddCopy(0.5f, 0.5f, 0.5f),
                                            0, //colorred
                                            180, //colorblue
                                            180, //colorgreen
                                            120, //opacity
                                            0, //glowred
                                            50, //glowblue
                                            50, //glowgreen
                                            135, //glowopacity
                                            1.5f);
            if (MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait) == false)
            {
                // The wait is MEDITATIONINSIGHT_RESEARCHTIME hundredths of an in-game hour; with a
                // setting of 50, a look starting at hour 100.0 grants the trait once TotalHours
                // goes past 100.5.
                if (MeditationInsightResearchTimer + (DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01) < byPlayer.Entity.World.Calendar.TotalHours)
                {
                    MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer);
                }
            }
        }
        meditationTimersByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimer;
        meditationParticlesByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimerSpawnParticles;
    }
}
