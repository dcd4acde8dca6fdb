/*
 * Lets a meditating player research the enchanted stone trait by looking at the block. On each
 * meditating look tick it spawns particles at the block centre and, once the configured time has
 * passed, adds the trait if the player lacks it. It also reports one of two fixed map colours,
 * depending on the colourblind setting. OnLoaded must run before look ticks, since it builds the
 * trait helper and, through the base class, the particle system.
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

public class BlockEnchantedStoneRM : BlockMultiblockMagicFrameRM
{
    public static string NAME { get; } = "BlockEnchantedStoneRM";

    /// <summary>
    /// Trait helper for researchenchantedstone that both tests for the trait and adds it.
    /// </summary>
    public MagicalTraitsRM MeditationInsightDiscovery;
    /// <summary>
    /// In-game hour when the current timed look began; 0 stands for not started.
    /// </summary>
    protected double MeditationInsightResearchTimer { get; set; }
    protected bool MeditationInsightResearchTimerSpawnParticles { get; set; }
    private readonly Dictionary<string, double> meditationTimersByPlayer = new Dictionary<string, double>();
    private readonly Dictionary<string, bool> meditationParticlesByPlayer = new Dictionary<string, bool>();

    public BlockEnchantedStoneRM()
    {
    }

    public override void OnLoaded(ICoreAPI api)
    {
        // The frame base class readies the shared particle system here, before any look tick can
        // spawn particles.
        base.OnLoaded(api);

        MeditationInsightResearchTimer = 0;
        MeditationInsightResearchTimerSpawnParticles = false;

        MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchenchantedstone.ToString());
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
    {
        MeditationInsightResearchTimer = meditationTimersByPlayer.TryGetValue(byPlayer.PlayerUID, out double savedTimer) ? savedTimer : 0;
        MeditationInsightResearchTimerSpawnParticles = meditationParticlesByPlayer.TryGetValue(byPlayer.PlayerUID, out bool savedParticles) && savedParticles;
        // A tick where the looking player is not meditating wipes the timer, so progress does not
        // carry over.
        if (byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm") == false)
        {
            MeditationInsightResearchTimer = 0;
            MeditationInsightResearchTimerSpawnParticles = false;
        }
        else
        {
            // Beginning a new gaze resets the timer to now, even mid-meditation.
            if (firstTick == true)
            {
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            // Starts timing when meditation is switched on during a gaze that began earlier, since
            // firstTick has already passed.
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
            // Once the trait is known, the time check is skipped entirely.
            if (MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait) == false)
            {
                // Needs MEDITATIONINSIGHT_RESEARCHTIME hundredths of an in-game hour; a setting of
                // 20 means 0.2 hours, so a look from hour 40.0 succeeds after 40.2.
                if (MeditationInsightResearchTimer + (DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01) < byPlayer.Entity.World.Calendar.TotalHours)
                {
                    MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer);
                }
            }
        }
        meditationTimersByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimer;
        meditationParticlesByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimerSpawnParticles;
    }

    public override int GetColor(ICoreClientAPI capi, BlockPos pos)
    {
        var color = 0xB45F06;


        // The colourblind option swaps in a second fixed colour for every position of this block.
        if (DravoLor.config.COLORBLIND_MODE == true) color = 0xE46188;

        return color;
    }
}
