/*
 * Grants one of three runestone research traits to a player who keeps looking at the block while
 * meditating, and supplies its tooltip and placement-area colour. OnLoaded chooses the trait from
 * fragments of the block code and resets the timer. OnBeingLookedAt zeroes the timer whenever
 * meditation is off and restarts it on the first tick or from zero. It sends one client particle
 * packet per start and requests the trait after the configured hours. GetHeldItemInfo gates its
 * localized line behind the magic-unlocked attribute, and GetColor returns a fixed value that the
 * colourblind setting switches.
 */
using dravolor.src.system.traits;
using Vintagestory.API.MathTools;
using System.Text;
using Newtonsoft.Json.Linq;
using dravolor.src.system;
using dravolor.src.system.enums;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.block;

#nullable disable

public class BlockRunestoneRM : Block
{
    // Mana Blocks.
    #region Mana Blocks.

    public static string NAME { get; } = "BlockRunestoneRM";

    // ----



    // ----
    #region Meditation Insight Discovery Vars.
    public MagicalTraitsRM MeditationInsightDiscovery;
    /// <summary>
    /// Start of the current meditative look in calendar total hours; 0.0 means none is running.
    /// </summary>
    protected double MeditationInsightResearchTimer { get; set; }
    protected bool MeditationInsightResearchTimerSpawnParticles { get; set; }
    // ----
    #endregion // Meditation Insight Discovery Vars.
    #endregion // Mana Blocks.


    public BlockRunestoneRM() : base()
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

        // The three checks are independent, so a code holding more than one fragment keeps the
        // last match: mastercraft over advanced over basic. A code with none leaves the field
        // null, and OnBeingLookedAt reads it once the player meditates.
        if (Code.Path.Contains("-basic"))
        {
            this.MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchbasicrunestone.ToString());
        }

        if (Code.Path.Contains("-advanced"))
        {
            this.MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchadvancedrunestone.ToString());
        }

        if (Code.Path.Contains("-mastercraft"))
        {
            this.MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchmastercraftrunestone.ToString());
        }

        // ----
        #endregion // Meditation Insight Discovery Vars.
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        string first = inSlot.Itemstack.Collectible.FirstCodePart();
        string second = inSlot.Itemstack.Collectible.FirstCodePart(1);
        string third = inSlot.Itemstack.Collectible.FirstCodePart(2);

        // The server side skips the unlock check, so only the spacer line and the base tooltip are
        // added there.
        if (api.World.Side.IsClient())
        {
            ICoreClientAPI capi = this.api as ICoreClientAPI;
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
            {
                // The key comes from the first two code parts with no suffix, so a code "x-y-z"
                // reads "dravolor:tooltip-block-x-y" whatever its tier.
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + first + "-" + second));
            }
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
        }

        // Added on both sides, whether or not magic is unlocked, as a spacer before the base
        // tooltip.
        dsc.AppendLine(Lang.Get($" "));

        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }




    #region Allow MagicalTraits.
    public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
    {
        // text only, later on server and client based checks.
        if (!byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm"))
        {
            // Zeroing lets a look begun before meditation restart through the zero check once
            // meditation turns on, since firstTick is false by then.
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
                // Sends the effect once per timer start, on the client only; blockSel is checked
                // because its Position is read.
                if (byPlayer.Entity.World.Side.IsClient() && blockSel != null && MeditationInsightResearchTimerSpawnParticles)
                {

                    MeditationInsightResearchTimerSpawnParticles = false;


                    RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, blockSel.Position, 5.0f, EParticleSpellEffects.meditationinsight.ToString());
                }

                // The research time times 0.01 is the wait in game hours. A value of 30 with a
                // start at 12.0 hours grants once TotalHours passes 12.3.
                if (MeditationInsightResearchTimer +
                ((DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME) * 0.01) <
                byPlayer.Entity.World.Calendar.TotalHours)
                {
                    // The timer is not reset, so this repeats each tick until the known-trait
                    // check succeeds.
                    MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true, 0);
                }
            }

        }
    }
    #endregion // Allow MagicalTraits.






    // color for environment effect placement area
    public override int GetColor(ICoreClientAPI capi, BlockPos pos)
    {
        // The value ignores capi and pos; only COLORBLIND_MODE swaps in the alternative.
        int colorViewerEffect = 0x6AA84F;

        if (DravoLor.config.COLORBLIND_MODE)
        {
            colorViewerEffect = 0xFF6F4D;
        }

        return colorViewerEffect;
    }
}
