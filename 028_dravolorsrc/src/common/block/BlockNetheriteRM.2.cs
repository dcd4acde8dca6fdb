/*
 * Times how long a meditating player keeps looking at this block and grants the netherite research
 * trait after a configured number of game hours. It derives from BlockMultiblockMagicFrameRM,
 * whose loading runs before OnLoaded resets the timer and builds the trait object. OnBeingLookedAt
 * drops the timer to zero whenever the meditation attribute is false and restarts it on the first
 * look tick or from zero. It sends one particle packet per start on the client and asks for the
 * trait once the time has passed. The timer and the flag live on this Block object, not per
 * position or player.
 */
using System.Text;
using Newtonsoft.Json.Linq;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.traits;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.block;

#nullable disable

public class BlockNetheriteRM : BlockMultiblockMagicFrameRM
{
    // Mana Blocks.
    #region Mana Blocks.

    public static string NAME { get; } = "BlockNetheriteRM";

    // ----

    // ----
    #region Meditation Insight Discovery Vars.
    public MagicalTraitsRM MeditationInsightDiscovery;
    /// <summary>
    /// Start time in calendar total hours; 0.0 marks that no timer is running.
    /// </summary>
    protected double MeditationInsightResearchTimer { get; set; }
    protected bool MeditationInsightResearchTimerSpawnParticles { get; set; }
    // ----
    #endregion // Meditation Insight Discovery Vars.
    #endregion // Mana Blocks.


    public BlockNetheriteRM() : base()
    {
    }


    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);

        // ----
        #region Meditation Insight Discovery Vars.
        MeditationInsightResearchTimer = 0.0;
        // is used for client.
        MeditationInsightResearchTimerSpawnParticles = false;
        // Must be set before any look tick, since OnBeingLookedAt reads its Trait on every tick
        // while the player meditates.
        this.MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchnetherite.ToString());
        // ----
        #endregion // Meditation Insight Discovery Vars.
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }




    #region Allow MagicalTraits.
    public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
    {
        // text only, later on server and client based checks.
        if (!byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm"))
        {
            // A look that started before meditation restarts through the zero check below, because
            // firstTick is false by the time meditation turns on.
            MeditationInsightResearchTimer = 0.0;
            // is used for client.
            MeditationInsightResearchTimerSpawnParticles = false;
            return;
        }

        {
            // set the timer in first loop tick.
            if (firstTick)
            {
                // Initialize the meditation insight research timer to the current total game hours.
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                // ----
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            // is trigger on start or if set to 0, effectively the same.
            if (MeditationInsightResearchTimer == 0.0)
            {
                // Initialize the meditation insight research timer to the current total game hours.
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                // ----
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            if (!MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait))
            {
                // Only the client sends the effect packet, and only on the first tick after a
                // timer start; blockSel is checked because its Position is read.
                if (byPlayer.Entity.World.Side.IsClient() && blockSel != null && MeditationInsightResearchTimerSpawnParticles)
                {

                    MeditationInsightResearchTimerSpawnParticles = false;


                    RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, blockSel.Position, 5.0f, EParticleSpellEffects.meditationinsight.ToString());
                }

                // Example: a start at 20.0 hours with a research time of 100 gives a threshold of
                // 21.0 hours, and the grant fires only when TotalHours is above it.
                if (MeditationInsightResearchTimer +
                ((DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME) * 0.01) <
                byPlayer.Entity.World.Calendar.TotalHours)
                {
                    // No reset follows, so this repeats each tick until the known-trait check
                    // succeeds.
                    MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true, 0);
                }
            }

        }
    }
    #endregion // Allow MagicalTraits.
}
