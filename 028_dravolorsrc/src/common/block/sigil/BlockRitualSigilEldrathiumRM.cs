/*
 * Runs a ritual sigil block that grants a magical trait to a player who meditates while looking at
 * it for long enough. Looking at it while the meditation watched attribute is false resets a start
 * time. While the player is meditating, the first look records the current in-game hour, particles
 * spawn on each call, and the trait is added once the configured research time has passed, unless
 * the player already knows it. The timer and particle flag are properties of the block object, so
 * they are not kept per placed sigil or per player. The particle system and base setup come from
 * BlockRitualSigilRM.
 */
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using dravolor.src.system.enums;
using dravolor.src.system.traits;

namespace dravolor.src.common.block.sigil
{
    /// <summary>
    /// Represents the block representing the Ritual of Eldrathium Sigil.
    /// </summary>
    public class BlockRitualSigilEldrathiumRM : BlockRitualSigilRM
    {
        /// <summary>
        /// Represents the name of the BlockRitualSigilEldrathiumRM class.
        /// </summary>
        public static string NAME { get; } = "BlockRitualSigilEldrathiumRM";

        /// <summary>
        /// Gets or sets the value of MeditationInsightResearchTimer.
        /// </summary>
        /// <returns>The value of MeditationInsightResearchTimer as a double.</returns>
        protected double MeditationInsightResearchTimer { get; set; }

        /// <summary>
        /// Indicates whether to spawn particles for meditation insight research timer.
        /// </summary>
        protected bool MeditationInsightResearchTimerSpawnParticles { get; set; }
        private readonly Dictionary<string, double> meditationTimersByPlayer = new Dictionary<string, double>();
        private readonly Dictionary<string, bool> meditationParticlesByPlayer = new Dictionary<string, bool>();

        /// <summary>
        /// Represents a block that has the shape of a Ritual of Eldrathium Sigil.
        /// </summary>
        public BlockRitualSigilEldrathiumRM()
        {
        }

        /// <summary>
        /// Called when the game has loaded.
        /// </summary>
        /// <param name="api">The ICoreAPI instance.</param>
        public override void OnLoaded(ICoreAPI api)
        {
            // The base class loads first. Then the inherited particle system is initialised, the
            // trait to research is set and the timer set to 0, a value that later means research
            // has not started.
            base.OnLoaded(api);
            this.ParticleSystem.InitEntityParticles();
            MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researcheldrathium.ToString());

            this.MeditationInsightResearchTimer = 0;
            this.MeditationInsightResearchTimerSpawnParticles = false;
        }

        /// <summary>
        /// Retrieves and displays information about the item held in the specified slot.
        /// </summary>
        /// <param name="inSlot">The slot containing the held item.</param>
        /// <param name="dsc">The StringBuilder to store the information.</param>
        /// <param name="world">The world accessor.</param>
        /// <param name="withDebugInfo">Specifies whether to include debug information.</param>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// Called when a player interacts with a block.
        /// </summary>
        /// <param name="world">The world accessor.</param>
        /// <param name="byPlayer">The player who triggered the interaction.</param>
        /// <param name="blockSel">The block selection.</param>
        /// <returns>True if the interaction was successful, otherwise false.</returns>
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        /// <summary>
        /// Method that is called when a player looks at the block.
        /// </summary>
        /// <param name="byPlayer">The player who is looking at the block.</param>
        /// <param name="blockSel">The block selection.</param>
        /// <param name="firstTick">Specifies whether it is the first tick.</param>
        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            this.MeditationInsightResearchTimer = this.meditationTimersByPlayer.TryGetValue(byPlayer.PlayerUID, out double savedTimer) ? savedTimer : 0;
            this.MeditationInsightResearchTimerSpawnParticles = this.meditationParticlesByPlayer.TryGetValue(byPlayer.PlayerUID, out bool savedParticles) && savedParticles;
            // A player who is not meditating clears the timer, so any research progress is lost
            // and the count starts over on the next meditating look.
            if (!byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm", false))
            {
                this.MeditationInsightResearchTimer = 0;
                this.MeditationInsightResearchTimerSpawnParticles = false;
                this.meditationTimersByPlayer.Remove(byPlayer.PlayerUID);
                this.meditationParticlesByPlayer.Remove(byPlayer.PlayerUID);
                return;
            }

            // A first-tick look, or a timer still at 0, records the current total in-game hours as
            // the start. Both checks write the same values.
            if (firstTick) {
                this.MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                this.MeditationInsightResearchTimerSpawnParticles = true;
            }

            if (this.MeditationInsightResearchTimer == 0)
            {
                this.MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                this.MeditationInsightResearchTimerSpawnParticles = true;
            }
            this.meditationTimersByPlayer[byPlayer.PlayerUID] = this.MeditationInsightResearchTimer;
            this.meditationParticlesByPlayer[byPlayer.PlayerUID] = this.MeditationInsightResearchTimerSpawnParticles;

            // Particles spawn at the centre of the looked-at block on every call while the player
            // is meditating, even when the trait is already known.
            this.ParticleSystem.BlockParticlesForMeditationInsightResearch(api.World, 1, true, -40f, blockSel.Position.ToVec3d().AddCopy(0.5f, 0.5f, 0.5f), 0, 180, 180, 120, 0, 50, 50, 135, 1.5f);

            // Player already knows the trait and the corresponding entry in the workbench recipe
            if (MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait))
            {
                // Once the trait is known the method stops here, so the timer only matters to
                // players still learning it.
                return;
            }

            // The config value is multiplied by 0.01 to give in-game hours. A setting of 50 needs
            // more than 0.5 hours, so a start at 100.0 total hours grants the trait once
            // TotalHours passes 100.5.
            if (this.MeditationInsightResearchTimer + (DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01) < byPlayer.Entity.World.Calendar.TotalHours)
            {
                MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true, 0);
            }
        }

        /// <summary>
        /// Determines whether the block should receive client particle ticks.
        /// </summary>
        /// <param name="world">The world accessor.</param>
        /// <param name="player">The player to update particles for.</param>
        /// <param name="pos">The position of the block.</param>
        /// <param name="isWindAffected">Whether the particles are affected by wind.</param>
        /// <returns>True if the block should receive client particle ticks, false otherwise.</returns>
        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            // Unlike the other blocks, the base class is not consulted at all: particle ticks are
            // always requested and are not wind affected.
            isWindAffected = false;
            return true;
        }

        /// <summary>
        /// Called when an async client particle tick occurs.
        /// </summary>
        /// <param name="manager">The async particle manager.</param>
        /// <param name="pos">The block position.</param>
        /// <param name="windAffectednessAtPos">The wind affectedness at the block position.</param>
        /// <param name="secondsTicking">The number of seconds ticking.</param>
        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
    }
}
