/*
 * Makes runestones researchable by meditating players and hides their tooltip until magic is
 * unlocked. OnLoaded initialises the block's own particle system and picks the research trait to
 * grant from the basic, advanced or mastercraft marker in the block code. OnBeingLookedAt runs on
 * each tick the block is targeted. It keeps a start time on the block object and grants the trait
 * after the configured number of in-game hours. GetColor switches to a second fixed colour when
 * colour-blind mode is on.
 */
using dravolor.src.common.particle;
using dravolor.src.system.enums;
using dravolor.src.system.traits;
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.common.block
{
    public class BlockRunestoneRM : Vintagestory.API.Common.Block
    {
        public static string NAME { get; } = "BlockRunestoneRM";

        /// <summary>
        /// Stays null if the code path contains none of the three tier markers checked in OnLoaded.
        /// </summary>
        public MagicalTraitsRM MeditationInsightDiscovery;

        protected double MeditationInsightResearchTimer { set; get; }
        protected bool MeditationInsightResearchTimerSpawnParticles { set; get; }
        private readonly Dictionary<string, double> meditationTimersByPlayer = new Dictionary<string, double>();
        private readonly Dictionary<string, bool> meditationParticlesByPlayer = new Dictionary<string, bool>();

        /// <summary>
        /// One particle system per block object, created with the field and initialised in OnLoaded
        /// before any look event can use it.
        /// </summary>
        private readonly ParticleSystemRM ParticleSystem = new();

        public BlockRunestoneRM() : base()
        {

        }

        public override void OnLoaded(ICoreAPI api)
        {
            //Base
            base.OnLoaded(api);

            //Particle System
            ParticleSystem.InitEntityParticles();

            MeditationInsightResearchTimer = 0.0;
            MeditationInsightResearchTimerSpawnParticles = false;
            // These checks run in order without else, so if a path contained several markers the
            // last match would win: mastercraft over advanced over basic.
            if(Code.Path.Contains("-basic"))
            {
                MeditationInsightDiscovery = new(EMagicalTraits.researchbasicrunestone.ToString());
            }
            if (Code.Path.Contains("-advanced"))
            {
                MeditationInsightDiscovery = new(EMagicalTraits.researchadvancedrunestone.ToString());
            }
            if (Code.Path.Contains("-mastercraft"))
            {
                MeditationInsightDiscovery = new(EMagicalTraits.researchmastercraftrunestone.ToString());
            }
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string first = inSlot.Itemstack.Collectible.FirstCodePart();
            string second = inSlot.Itemstack.Collectible.FirstCodePart(1);
            string third = inSlot.Itemstack.Collectible.FirstCodePart(2);
            // Client-side lock check. A locked player gets the refusal line, a blank line and the
            // base info, and the method then returns early.
            if (world.Side.IsClient())
            {
                ICoreClientAPI capi = api as ICoreClientAPI;
                if (!capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));
                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                    return;
                }
            }
            // On the server neither this branch nor the one above runs, so only the blank line and
            // the base info are added. On the client the key uses the first two code parts, so
            // tiers that share those parts share one description.
            if (api.World.Side.IsClient())
            {
                ICoreClientAPI capi = api as ICoreClientAPI;
                if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") 
                    && capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + first + "-" + second));
                }
                else
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                }
            }
            // The blank line separates the description from the base info that follows.
            dsc.AppendLine(Lang.Get(" "));

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            MeditationInsightResearchTimer = meditationTimersByPlayer.TryGetValue(byPlayer.PlayerUID, out double savedTimer) ? savedTimer : 0;
            MeditationInsightResearchTimerSpawnParticles = meditationParticlesByPlayer.TryGetValue(byPlayer.PlayerUID, out bool savedParticles) && savedParticles;
            //Player not in meditation mode.
            if (!byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm", false))
            {
                // Leaving meditation zeroes the timer, so an interrupted study has to begin again.
                MeditationInsightResearchTimer = 0.0;
                MeditationInsightResearchTimerSpawnParticles = false;
                meditationTimersByPlayer.Remove(byPlayer.PlayerUID);
                meditationParticlesByPlayer.Remove(byPlayer.PlayerUID);
                return;
            }

            //We start the research timer.
            if (firstTick)
            {
                // Records the calendar hour at which this look began, as the reference point for
                // the threshold below.
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            //Just in case.
            if (MeditationInsightResearchTimer == 0.0)
            {
                // Catches the case where meditation starts after the look began: firstTick has
                // already passed and the reset above left the timer at zero.
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            //Client side particles.
            ParticleSystem.BlockParticlesForMeditationInsightResearch(api.World, 1, true, -40, blockSel.Position.ToVec3d().AddCopy(0.5f,0.5f,0.5f), 0, 180, 180, 120, 0, 50, 50, 135, 1.5f);

            //Calculate time spend in research to gain insight about this magic block.
            if (!MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait))
            {
                // The research time is config value times 0.01 in-game hours. A value of 100 means
                // one hour, so a start at hour 12.0 grants the trait on the first tick after 13.0,
                // because the comparison is strict.
                if (MeditationInsightResearchTimer + (DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01) < byPlayer.Entity.World.Calendar.TotalHours)
                {
                    // Repeats on every tick past the threshold until the known-trait check above
                    // returns true.
                    MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true);
                }
            }
            meditationTimersByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimer;
            meditationParticlesByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimerSpawnParticles;
        }

        public override int GetColor(ICoreClientAPI capi, BlockPos pos)
        {
            // Fixed packed colour returned for every position; pos is not consulted.
            int color = 6989903;
            // Colour-blind mode replaces the whole value instead of adjusting it.
            if (DravoLor.config.COLORBLIND_MODE)
            {
                color = 16740173;
            }
            return color;
        }

    }
}
