/*
 * Makes Astralith a multiblock magic frame block whose trait a meditating player can research by
 * gazing at it. OnLoaded resets the look state and builds the trait helper, which OnBeingLookedAt
 * relies on. On every look tick the method keeps a timer in game hours. While the trait is unknown
 * it fires a single particle packet on the client per look and grants the trait after the
 * configured research time.
 */
using System.Text;
using dravolor.src.common.blockentity;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.traits;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block;

/// <summary>
/// Block of Astralith.
/// </summary>
public class BlockAstralithRM : BlockMultiblockMagicFrameRM
{
    public static string NAME { get; } = "BlockAstralithRM";
    /// <summary>
    /// Built in OnLoaded around the research-Astralith trait name; OnBeingLookedAt checks and
    /// grants its Trait.
    /// </summary>
    public MagicalTraitsRM MeditationInsightDiscovery;

    /// <summary>
    /// Start hour of the current look, or zero when none is timed; kept on the block object, so it
    /// is shared by every placed block of this type.
    /// </summary>
    protected double MeditationInsightResearchTimer { get; set; }
    protected bool MeditationInsightResearchTimerSpawnParticles { get; set; }

    public BlockAstralithRM() { }

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);

        MeditationInsightResearchTimer = 0;
        MeditationInsightResearchTimerSpawnParticles = false;
        MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchastralith.ToString());
    }

    public override void GetHeldItemInfo(
        ItemSlot inSlot,
        StringBuilder dsc,
        IWorldAccessor world,
        bool withDebugInfo
    )
    {
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
    
    public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
    {
        // Without active meditation the look state is wiped, so research must begin again from the
        // next look.
        if (!byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm"))
        {
            MeditationInsightResearchTimer = 0;
            MeditationInsightResearchTimerSpawnParticles = false;
            return;
        }

        if (firstTick)
        {
            MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
            MeditationInsightResearchTimerSpawnParticles = true;
        }

        // Covers meditation that begins while the player is already looking: firstTick is false,
        // yet the timer was zeroed.
        if (MeditationInsightResearchTimer == 0)
        {
            MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
            MeditationInsightResearchTimerSpawnParticles = true;
        }

        // Particles and research happen only while the player lacks the trait; once it is known,
        // looking has no further effect.
        if (!MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait))
        {
            if (byPlayer.Entity.World.Side.IsClient() && blockSel is not null && MeditationInsightResearchTimerSpawnParticles)
            {
                MeditationInsightResearchTimerSpawnParticles = false;
                RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, blockSel.Position, 5f, EParticleSpellEffects.meditationinsight.ToString());
            }

            // Needs more than MEDITATIONINSIGHT_RESEARCHTIME × 0.01 hours to pass, e.g. a setting
            // of 50 means over half a game hour.
            if (MeditationInsightResearchTimer + (DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01) < byPlayer.Entity.World.Calendar.TotalHours)
            {
                MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true);
            }
        }
    }
}
