/*
 * Lets a meditating player research xegonite by looking at the block, granting the
 * researchxegonite trait after the configured research time. OnLoaded clears the timer and creates
 * the trait helper. OnBeingLookedAt must see the player's meditation flag on every tick, or the
 * timer resets. The held-item tooltip is left entirely to the base frame block.
 */
using dravolor.src.common.particle;
using dravolor.src.system.enums;
using dravolor.src.system.traits;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.common.block
{
    public class BlockXegoniteRM : BlockMultiblockMagicFrameRM
    {
        public static string NAME { get; } = "BlockXegoniteRM";

        public MagicalTraitsRM MeditationInsightDiscovery;

        protected double MeditationInsightResearchTimer { set; get; }
        protected bool MeditationInsightResearchTimerSpawnParticles { set; get; }
        private readonly Dictionary<string, double> meditationTimersByPlayer = new Dictionary<string, double>();
        private readonly Dictionary<string, bool> meditationParticlesByPlayer = new Dictionary<string, bool>();

        public BlockXegoniteRM() : base()
        {
        }

        public override void OnLoaded(ICoreAPI api)
        {
            //Base
            base.OnLoaded(api);

            MeditationInsightResearchTimer = 0.0;
            MeditationInsightResearchTimerSpawnParticles = false;

            // Bound to the researchxegonite trait; OnBeingLookedAt both checks and grants this
            // trait.
            MeditationInsightDiscovery = new(EMagicalTraits.researchxegonite.ToString());
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            MeditationInsightResearchTimer = meditationTimersByPlayer.TryGetValue(byPlayer.PlayerUID, out double savedTimer) ? savedTimer : 0;
            MeditationInsightResearchTimerSpawnParticles = meditationParticlesByPlayer.TryGetValue(byPlayer.PlayerUID, out bool savedParticles) && savedParticles;
            //Player not in meditation mode.
            if (!byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm", false))
            {
                // Leaving meditation zeroes the timer, so research has to start over.
                MeditationInsightResearchTimer = 0.0;
                MeditationInsightResearchTimerSpawnParticles = false;
                meditationTimersByPlayer.Remove(byPlayer.PlayerUID);
                meditationParticlesByPlayer.Remove(byPlayer.PlayerUID);
                return;
            }

            //We start the research timer.
            if (firstTick)
            {
                // Start time as an absolute calendar hour, compared against TotalHours below.
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            //Just in case.
            if (MeditationInsightResearchTimer == 0.0)
            {
                // Restarts the timer when meditation began after firstTick had already passed,
                // since the reset above left it at zero.
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            //Client side particles.
            ParticleSystem.BlockParticlesForMeditationInsightResearch(api.World, 1, true, -40, blockSel.Position.ToVec3d().AddCopy(0.5f, 0.5f, 0.5f), 0, 180, 180, 120, 0, 50, 50, 135, 1.5f);

            //Calculate time spend in research to gain insight about this magic block.
            if (!MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait))
            {
                // For example, with a config value of 20 the wait is 0.2 in-game hours. The
                // comparison is strict, so the trait is granted on the first tick after that
                // point.
                if (MeditationInsightResearchTimer + (DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01) < byPlayer.Entity.World.Calendar.TotalHours)
                {
                    // Repeats on every later tick until the known-trait check above returns true.
                    MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true);
                }
            }
            meditationTimersByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimer;
            meditationParticlesByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimerSpawnParticles;
        }
    }
}
