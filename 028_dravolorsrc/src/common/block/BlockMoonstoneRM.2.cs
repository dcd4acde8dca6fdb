/*
 * Grants a research trait to a player who keeps looking at this block while meditating. OnLoaded
 * clears the timer and the particle flag, then builds the MagicalTraitsRM for the moonstone trait.
 * OnBeingLookedAt runs on each look tick and resets both members whenever the meditation attribute
 * is false. Otherwise it starts the timer from the calendar's total hours, sends one particle
 * packet on the client and asks for the trait once enough hours have passed. The timer and the
 * flag are members of this Block object, not of a position or a player.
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

namespace dravolor.src.common.block;

#nullable disable

public class BlockMoonstoneRM : Block
{
    // Mana Blocks.
    #region Mana Blocks.

    public static string NAME { get; } = "BlockMoonstoneRM";

    // ----



    // ----
    #region Meditation Insight Discovery Vars.
    public MagicalTraitsRM MeditationInsightDiscovery;
    /// <summary>
    /// Calendar total hours at which the current meditative look began; 0.0 means no timer is
    /// running, and OnBeingLookedAt restarts it when it sees that value.
    /// </summary>
    protected double MeditationInsightResearchTimer { get; set; }
    /// <summary>
    /// Set when the timer starts and cleared after the first client-side packet, so each timer
    /// start sends the effect at most once.
    /// </summary>
    protected bool MeditationInsightResearchTimerSpawnParticles { get; set; }
    // ----
    #endregion // Meditation Insight Discovery Vars.
    #endregion // Mana Blocks.

    public BlockMoonstoneRM() : base()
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
        this.MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchmoonstone.ToString());
        // ----
        #endregion // Meditation Insight Discovery Vars.
    }



    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        string first = inSlot.Itemstack.Collectible.FirstCodePart();
        string second = inSlot.Itemstack.Collectible.FirstCodePart(1);

        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }



    #region Allow MagicalTraits.
    public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
    {
        // text only, later on server and client based checks.
        if (!byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm"))
        {
            // Zeroing here matters for a look that began before meditation. Once meditation turns
            // on, firstTick is already false, so only the zero check below restarts the timer.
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

            // The particles and the grant are skipped once this check reports the trait as known;
            // the timer start above still runs.
            if (!MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait))
            {
                if (byPlayer.Entity.World.Side.IsClient() && blockSel != null && MeditationInsightResearchTimerSpawnParticles)
                {

                    MeditationInsightResearchTimerSpawnParticles = false;


                    RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, blockSel.Position, 5.0f, EParticleSpellEffects.meditationinsight.ToString());
                }

                // The research time is scaled by 0.01 into game hours. With
                // MEDITATIONINSIGHT_RESEARCHTIME at 50 and a start at 100.0 hours, the grant fires
                // once TotalHours exceeds 100.5; exactly 100.5 does not yet count.
                if (MeditationInsightResearchTimer +
                ((DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME) * 0.01) <
                byPlayer.Entity.World.Calendar.TotalHours)
                {
                    // Nothing here resets the timer, so this call repeats on every later tick
                    // until the check above reports the trait as known.
                    MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true, 0);
                }
            }

        }
    }
    #endregion // Allow MagicalTraits.
}
