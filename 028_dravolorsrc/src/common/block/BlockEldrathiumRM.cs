/*
 * Lets a meditating player research the eldrathium trait by looking at the block. During
 * meditation, every look tick spawns particles at the block centre through the particle system
 * inherited from the frame base class. The trait is granted once the configured time has passed
 * and the player does not know it yet. The research timer sits on the block object and returns to
 * 0 whenever the looking player stops meditating.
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

public class BlockEldrathiumRM : BlockMultiblockMagicFrameRM
{
    public static string NAME { get; } = "BlockEldrathiumRM";

    /// <summary>
    /// Trait helper built from researcheldrathium; it answers whether the trait is known and grants
    /// it.
    /// </summary>
    public MagicalTraitsRM MeditationInsightDiscovery;
    /// <summary>
    /// In-game hour at which the current look started; 0 means timing has not begun.
    /// </summary>
    protected double MeditationInsightResearchTimer { get; set; }
    protected bool MeditationInsightResearchTimerSpawnParticles { get; set; }
    private readonly Dictionary<string, double> meditationTimersByPlayer = new Dictionary<string, double>();
    private readonly Dictionary<string, bool> meditationParticlesByPlayer = new Dictionary<string, bool>();

    public BlockEldrathiumRM()
    {
    }

    public override void OnLoaded(ICoreAPI api)
    {
        // Must run first, because the base OnLoaded readies the inherited particle system that
        // look ticks use.
        base.OnLoaded(api);

        MeditationInsightResearchTimer = 0;
        MeditationInsightResearchTimerSpawnParticles = false;

        MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researcheldrathium.ToString());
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
        // Not meditating clears the timer, so research must happen in one continuous meditating
        // look.
        if (byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm") == false)
        {
            MeditationInsightResearchTimer = 0;
            MeditationInsightResearchTimerSpawnParticles = false;
        }
        else
        {
            // The start of a fresh gaze always resets the timer to the current hour.
            if (firstTick == true)
            {
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            // If meditation starts after the gaze began, the timer is still 0 from the reset, and
            // this arms it on the first meditating tick.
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
            // A player who already knows the trait only gets particles, and the time check is
            // skipped.
            if (MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait) == false)
            {
                // The threshold is MEDITATIONINSIGHT_RESEARCHTIME × 0.01 in-game hours; with 100
                // that is one hour, so a look from hour 5.0 grants the trait just after 6.0.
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
