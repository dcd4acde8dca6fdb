/*
 * Lets a meditating player research the bloodstone trait by looking at the block. Each look tick
 * during meditation spawns particles at the block centre. When the trait is still unknown and the
 * configured time has passed since the look began, the trait is added. The block keeps its own
 * particle system and research timer, both set up in OnLoaded, which must run before any look
 * tick. Any tick without meditation clears the timer.
 */
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using dravolor.src.common.particle;
using dravolor.src.system.enums;
using dravolor.src.system.traits;

namespace dravolor.src.common.block;

public class BlockBloodstoneRM : Block
{
    public static string NAME { get; } = "BlockBloodstoneRM";

    /// <summary>
    /// Trait helper for researchbloodstone, used both to test whether the player knows the trait
    /// and to grant it.
    /// </summary>
    public MagicalTraitsRM MeditationInsightDiscovery;
    /// <summary>
    /// In-game hour at which timing started; 0 marks an idle timer.
    /// </summary>
    protected double MeditationInsightResearchTimer { get; set; }
    protected bool MeditationInsightResearchTimerSpawnParticles { get; set; }
    private readonly Dictionary<string, double> meditationTimersByPlayer = new Dictionary<string, double>();
    private readonly Dictionary<string, bool> meditationParticlesByPlayer = new Dictionary<string, bool>();

    /// <summary>
    /// Owned by this block because it does not derive from the frame base class; it is set up in
    /// OnLoaded.
    /// </summary>
    private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

    public BlockBloodstoneRM()
    {
    }

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);

        // Must come before any look tick, since OnBeingLookedAt spawns particles through this
        // system.
        ParticleSystem.InitEntityParticles();

        MeditationInsightResearchTimer = 0;
        MeditationInsightResearchTimerSpawnParticles = false;

        MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchbloodstone.ToString());
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        var s1 = inSlot.Itemstack.Collectible.FirstCodePart(0);
        var s2 = inSlot.Itemstack.Collectible.FirstCodePart(1);

        
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
    {
        MeditationInsightResearchTimer = meditationTimersByPlayer.TryGetValue(byPlayer.PlayerUID, out double savedTimer) ? savedTimer : 0;
        MeditationInsightResearchTimerSpawnParticles = meditationParticlesByPlayer.TryGetValue(byPlayer.PlayerUID, out bool savedParticles) && savedParticles;
        // A looking player who is not meditating resets the timer, so research cannot build up
        // over separate sessions.
        if (byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm") == false)
        {
            MeditationInsightResearchTimer = 0;
            MeditationInsightResearchTimerSpawnParticles = false;
        }
        else
        {
            // Each new gaze restarts the timer at the current hour, even if an earlier gaze had
            // been partly timed.
            if (firstTick == true)
            {
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            // Arms the timer when meditation begins partway through a look, after firstTick has
            // gone by with the timer cleared.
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
            // Once the player knows the trait the timer is never compared again, so looking only
            // produces particles.
            if (MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait) == false)
            {
                // A setting of 30 gives 0.3 in-game hours, so a look begun at hour 12.0 grants the
                // trait on the first tick after 12.3.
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
