using dravolor.src.common.particle;
using dravolor.src.system.traits;
using System;
using System.Linq;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block.station
{
    /// <summary>
    /// generic block class for all station based blocks
    /// </summary>
    public class BlockStationGenericRM : Block
    {
        //=========================================================================

        //fields

        //---------------------------- generic block fields ---------------------------

        /// <summary>
        /// the current client api instance
        /// </summary>
        public ICoreClientAPI capi;

        /// <summary>
        /// the block particle system for the pedestals
        /// </summary>
        public ParticleSystemRM ParticlesRM;

        /// <summary>
        /// the same particle system, under the name the station blocks use
        /// </summary>
        public ParticleSystemRM ParticleSystem => ParticlesRM;

        //---------------------------- generic custom block fields ------------------------

        /// <summary>
        /// determines if this block is an provider of essence
        /// </summary>
        public bool IsEssenceProvider { get; set; }

        /// <summary>
        /// a timer for research
        /// </summary>
        protected double MeditationInsightResearchTimer { get; set; }

        /// <summary>
        /// a timer for particle spawning
        /// </summary>
        protected bool MeditationInsightResearchTimerSpawnParticles { get; set; }
        protected readonly Dictionary<string, double> meditationTimersByPlayer = new Dictionary<string, double>();
        protected readonly Dictionary<string, bool> meditationParticlesByPlayer = new Dictionary<string, bool>();

        /// <summary>
        /// name of attribute that indicates that magic is unlocked
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

        //=========================================================================
        //fields
        public static string NAME { get; } = "BlockStationGenericRM";

        //=========================================================================
        //constructor
        /// <summary>
        /// constructor
        /// </summary>
        public BlockStationGenericRM() : base() 
        {

        }

        //=========================================================================
        //event handlers

        /// <summary>
        /// event called when block is loaded
        /// </summary>
        /// <param name="api"></param>
        public override void OnLoaded(ICoreAPI api)
        {
            // Runs on both sides, so capi is null on the server and any use of it has to be client
            // only.
            base.OnLoaded(api);

            //the client api
            this.capi = api as ICoreClientAPI;

            //properties
            this.IsEssenceProvider = false;

            //fields
            MeditationInsightResearchTimer = 0.0;
            // These research fields sit on the shared block, not on an entity, so every placed
            // copy of a type uses the same values; OnBeingLookedAt keeps them per player.
            MeditationInsightResearchTimerSpawnParticles = false;

            //init particles
            ParticlesRM = new ParticleSystemRM();
            // One particle system is built per block type when it loads.
            ParticlesRM.InitEntityParticles();
        }


        /// <summary>
        /// event called when the players mouse hovers over the block
        /// </summary>
        /// <param name="inSlot"></param>
        /// <param name="dsc"></param>
        /// <param name="world"></param>
        /// <param name="withDebugInfo"></param>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // Item stacks have no Block, so the burned note is only added for block stacks.
            if (inSlot.Itemstack.Block != null)
            {
                // Any code containing "-burned" counts as burned, wherever that part appears.
                if (inSlot.Itemstack.Block.Code.Path.Contains("-burned"))
                {
                    dsc.AppendLine(Lang.Get($"dravolor:tooltip-block-burned"));
                    dsc.AppendLine(Lang.Get(""));
                }
            }
            // Base runs after the burned note so the engine's info comes below it.
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
    }
}
