/*
 * Grants the research trait to a player who meditates while looking at this block. OnLoaded
 * prepares the trait object and clears the timer, and OnBeingLookedAt runs every frame of looking.
 * A player who is not meditating resets the timer, while a meditating player starts it, in in-game
 * hours, on the first tick or whenever it is zero. Particles spawn each frame, and the trait is
 * added once the elapsed hours pass the configured research time while the player does not know it
 * yet. The timer lives on the block object and is kept per player, so every placement of this
 * block shares one value for each player looking at one.
 */
using dravolor.src.common.entity;
using dravolor.src.system;
using dravolor.src.system.traits;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.block
{
    //init class
    public class BlockAbysiumRM : BlockMultiblockMagicFrameRM
    {
        public static string NAME { get; } = "BlockAbysiumRM";
        /// <summary>
        /// Wraps the researchabysium trait; created in OnLoaded and used both to test whether the
        /// player knows the trait and to add it.
        /// </summary>
        public MagicalTraitsRM MeditationInsightDiscovery;

        //timer for revealing concepts!
        protected double MeditationInsightResearchTimer { get; set; }
        /// <summary>
        /// Set true whenever the timer starts and false on reset; nothing in this class reads it.
        /// </summary>
        protected bool MeditationInsightResearchTimerSpawnParticles { get; set; }
        private readonly Dictionary<string, double> meditationTimersByPlayer = new Dictionary<string, double>();
        private readonly Dictionary<string, bool> meditationParticlesByPlayer = new Dictionary<string, bool>();

        //constructor
        public BlockAbysiumRM() : base() { }

        // Called when the block system has finished loading (note: has nothing to do with assets, the method name is deceptively
        //               titled)

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            // Zero marks a timer that has not started; OnBeingLookedAt restarts any timer that is
            // still zero.
            MeditationInsightResearchTimer = 0f;
            MeditationInsightResearchTimerSpawnParticles = false;

            // The trait is named by converting the enum value to its string.
            MeditationInsightDiscovery = new MagicalTraitsRM(dravolor.src.system.enums.EMagicalTraits.researchabysium.ToString());
        }

        //given from HeldINfo behavior of collecitbles
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// Called every frame while the player is looking at this block
        /// </summary>
        /// <param name="byPlayer"></param>
        /// <param name="blockSel"></param>
        /// <param name="firstTick">True the first time a player looks at a block (or looks at a different block then previously)</param>
        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            MeditationInsightResearchTimer = meditationTimersByPlayer.TryGetValue(byPlayer.PlayerUID, out double savedTimer) ? savedTimer : 0;
            MeditationInsightResearchTimerSpawnParticles = meditationParticlesByPlayer.TryGetValue(byPlayer.PlayerUID, out bool savedParticles) && savedParticles;
            //NOT meditating? reset!
            if (byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm", false) == false)
            {
                // Any frame without the meditation flag clears the timer, so looking away from
                // meditation restarts the research from scratch.
                MeditationInsightResearchTimer = 0f;
                MeditationInsightResearchTimerSpawnParticles = false;
                meditationTimersByPlayer.Remove(byPlayer.PlayerUID);
                meditationParticlesByPlayer.Remove(byPlayer.PlayerUID);

                return;
            }

            //MEDITATING?
            //force a reset
            if (firstTick)
            {
                // Looking at a new block, or looking again after looking away, restarts the count
                // from the current in-game hour.
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            //initial loading protection
            if (MeditationInsightResearchTimer == 0)
            {
                // Covers a timer still at zero after loading or after a reset, when the first look
                // tick was missed.
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            //particles?
            base.ParticleSystem.BlockParticlesForMeditationInsightResearch(api.World, 1, true, -40, blockSel.Position.ToVec3d().AddCopy(0.5f, 0.5f, 0.5f), 0, 180, 180, 120, 0, 50, 50, 135,
                1.5f);

            //"Has the total hours elapsed, since the current block was looked at for the first time in its tick series, been enough to discover the stuff?"
            if (!MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait))
            {
                // The configured time is multiplied by 0.01 to give hours; for example, with a
                // setting of 100 and a start at hour 10.0, the trait is added once TotalHours
                // passes 11.0.
                if (MeditationInsightResearchTimer + (DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01) < byPlayer.Entity.World.Calendar.TotalHours)
                {
                    // Adds the trait to the player; the known check above then stops further calls
                    // for this player.
                    MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true);
                }
            }
            meditationTimersByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimer;
            meditationParticlesByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimerSpawnParticles;
        }
    }
}
