/*
 * Grants the xegonite research trait to a player who keeps looking at this block while meditating.
 * It derives from BlockMultiblockMagicFrameRM, whose loading runs before OnLoaded zeroes the
 * timer, clears the particle flag and builds the trait object. On each look tick, OnBeingLookedAt
 * resets the timer if the meditation attribute is false. Otherwise it starts the timer on the
 * first tick or from zero, sends one particle packet per start on the client and requests the
 * trait once the configured hours pass. The timer and the flag belong to this Block object, not to
 * a position or player.
 */
using System.Text;
using Newtonsoft.Json.Linq;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.traits;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.block;

#nullable disable

public class BlockXegoniteRM : BlockMultiblockMagicFrameRM
{
    // Mana Blocks.
    #region Mana Blocks.

    public static string NAME { get; } = "BlockXegoniteRM";

    // ----




    // ----
    #region Meditation Insight Discovery Vars.
    public MagicalTraitsRM MeditationInsightDiscovery;
    /// <summary>
    /// Calendar total hours at which the timer started; 0.0 means none is running, which the zero
    /// check in OnBeingLookedAt treats as a restart.
    /// </summary>
    protected double MeditationInsightResearchTimer { get; set; }
    protected bool MeditationInsightResearchTimerSpawnParticles { get; set; }
    // ----
    #endregion // Meditation Insight Discovery Vars.
    #endregion // Mana Blocks.

    public BlockXegoniteRM() : base()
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

        // Must exist before any look tick, because OnBeingLookedAt reads its Trait each tick while
        // the player meditates.
        this.MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchxegonite.ToString());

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
            // Zeroing here lets a look that began before meditation restart its timer through the
            // zero check once meditation turns on, as firstTick is then false.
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
                // The packet goes out only from the client and only on the first tick after a
                // start; blockSel is checked because its Position is read.
                if (byPlayer.Entity.World.Side.IsClient() && blockSel != null && MeditationInsightResearchTimerSpawnParticles)
                {

                    MeditationInsightResearchTimerSpawnParticles = false;


                    RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, blockSel.Position, 5.0f, EParticleSpellEffects.meditationinsight.ToString());
                }

                // Example: a start at 5.0 hours with a research time of 200 waits 2.0 game hours,
                // so the grant fires once TotalHours exceeds 7.0.
                if (MeditationInsightResearchTimer +
                ((DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME) * 0.01) <
                byPlayer.Entity.World.Calendar.TotalHours)
                {
                    // Nothing resets the timer afterwards, so this call repeats each tick until
                    // the known-trait check succeeds.
                    MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true, 0);
                }
            }

        }
    }
    #endregion // Allow MagicalTraits.
}
