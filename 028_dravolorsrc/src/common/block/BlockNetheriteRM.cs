/*
 * Lets a meditating player research netherite by looking at the block, and grants the
 * researchnetherite trait once enough in-game time has passed. OnLoaded clears the timer and
 * builds the trait helper. OnBeingLookedAt runs on each tick the block is targeted. It restarts
 * the timer on the first tick, spawns particles and compares elapsed calendar hours with the
 * configured research time. The timer is a field on the block object, so it is not kept per
 * position or per player.
 */
using dravolor.src.common.particle;
using dravolor.src.system.enums;
using dravolor.src.system.traits;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.block
{
    public class BlockNetheriteRM : BlockMultiblockMagicFrameRM
    {
        /// <summary>
        /// Trait helper created in OnLoaded; its Trait is checked and granted in OnBeingLookedAt.
        /// </summary>
        public MagicalTraitsRM MeditationInsightDiscovery;

        protected double MeditationInsightResearchTimer { set; get; }
        protected bool MeditationInsightResearchTimerSpawnParticles { set; get; }
        private readonly Dictionary<string, double> meditationTimersByPlayer = new Dictionary<string, double>();
        private readonly Dictionary<string, bool> meditationParticlesByPlayer = new Dictionary<string, bool>();
        public static string NAME { get; } = "BlockNetheriteRM";

        public BlockNetheriteRM() : base()
        {
        }

        public override void OnLoaded(ICoreAPI api)
        {
            //Base
            base.OnLoaded(api);

            MeditationInsightResearchTimer = 0.0;
            MeditationInsightResearchTimerSpawnParticles = false;

            MeditationInsightDiscovery = new(EMagicalTraits.researchnetherite.ToString());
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
                // Leaving meditation zeroes the timer, so research starts again from the beginning
                // instead of resuming.
                MeditationInsightResearchTimer = 0.0;
                MeditationInsightResearchTimerSpawnParticles = false;
                meditationTimersByPlayer.Remove(byPlayer.PlayerUID);
                meditationParticlesByPlayer.Remove(byPlayer.PlayerUID);
                return;
            }

            //We start the research timer.
            if (firstTick)
            {
                // Stores the absolute calendar hour at which research began, not an elapsed
                // duration.
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            //Just in case.
            if (MeditationInsightResearchTimer == 0.0)
            {
                // A zero timer here means the reset above ran while the block was already
                // targeted, as when meditation begins mid-look and firstTick has already passed,
                // so the timer restarts now.
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            //Client side particles.
            ParticleSystem.BlockParticlesForMeditationInsightResearch(api.World, 1, true, -40, blockSel.Position.ToVec3d().AddCopy(0.5f, 0.5f, 0.5f), 0, 180, 180, 120, 0, 50, 50, 135, 1.5f);

            //Calculate time spend in research to gain insight about this magic block.
            if (!MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait))
            {
                // The config value is scaled by 0.01 into in-game hours. For example, a value of
                // 50 gives 0.5, so a timer started at hour 100.0 grants the trait once TotalHours
                // passes 100.5. Until then, each tick only spawns particles.
                if (MeditationInsightResearchTimer + (DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01) < byPlayer.Entity.World.Calendar.TotalHours)
                {
                    // Runs on every tick past the threshold until the known-trait check above
                    // returns true.
                    MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true);
                }
            }
            meditationTimersByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimer;
            meditationParticlesByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimerSpawnParticles;
        }
    }
}
