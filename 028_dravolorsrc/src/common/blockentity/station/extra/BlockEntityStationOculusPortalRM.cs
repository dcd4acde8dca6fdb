/*
 * Block entity for an oculus portal block whose main job is to store the position of the oculus
 * anchor it is linked to. When it initialises, the client creates an entity particle system and
 * both sides open a caching block accessor, which is disposed when the block is removed. The
 * anchor is written to the save only when it is set, and the block is drawn with its default mesh.
 */
using System.Collections.Generic;
using System.Text;
using dravolor.src.common.block;
using dravolor.src.common.block.station.extra;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.interfaces;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.blockentity.station.extra
{
    public class BlockEntityStationOculusPortalRM : BlockEntity
    {
        //.......................................
        // variables
        //.......................................
        #region variables

        public static string NAME { get; } = "BlockEntityStationOculusPortalRM";
        
        /// <summary>
        /// Opened in Initialize on both sides and disposed in OnBlockRemoved.
        /// </summary>
        private ICachingBlockAccessor BlockAccess;
        /// <summary>
        /// Created only on the client, so it stays null on the server.
        /// </summary>
        public ParticleSystemRM ParticlesRM;
        /// <summary>
        /// The linked anchor's position, kept across saves under the connected-oculus-anchor key.
        /// </summary>
        public Vec3i OculusAnchorPos { get; set; }

        protected string OculusStoredManaCurrentTextOnly { get; } = "blockentity-oculus-storedmanacurrent_rm";
        protected string OculusStoredManaMaxTextOnly { get; } = "blockentity-oculus-storedmanamax_rm";
        protected string OculusPoweredOnTextOnly { get; } = "blockentity-oculus-poweredon_rm";
        protected string OculusInputItemCostTextOnly { get; } = "blockentity-oculus-inputitemcost_rm";
        protected string OculusInputItemProcessingTimeTextOnly { get; } = "blockentity-oculus-inputitemprocessingtime_rm";
        protected string OculusInputItemProcessCounterTextOnly { get; } = "blockentity-oculus-inputitemprocesscounter_rm";
        protected string OculusSelectedTierToCraftTextOnly { get; } = "blockentity-oculus-selectedtiertocraft_rm";
        protected string OculusProcessingTimeCurrentTextOnly { get; } = "blockentity-oculus-processingtime-current_rm";
        protected string OculusProcessingTimeMaxTextOnly { get; } = "blockentity-oculus-processingtime-max_rm";

        protected string CurrentManaTextOnly { get; } = "entitybehavior-resource-currentmana_rm";

        public IDictionary<string, OculusRecipes> OculusRecipes = new Dictionary<string, OculusRecipes>();

        public long lastOwnPlayerCollideMs { get; private set; }
        public long lastEntityCollideMs { get; private set; }

        #endregion

        //.......................................
        // methods
        //.......................................
        #region base methods

        public BlockEntityStationOculusPortalRM() : base()
        {
            
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            
            if (api.World.Side.IsClient())
            {
                
                // The particle system is set up for entity particles right after it is created.
                ParticlesRM = new ParticleSystemRM();
                ParticlesRM.InitEntityParticles();
            }

            // The caching accessor is opened after the base initialisation, once the world is
            // reachable through api.
            this.BlockAccess = api.World.GetCachingBlockAccessor(false, false);
            
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);

            // Read on every load, including client sync packets, so the client also knows the
            // anchor.
            OculusAnchorPos = TreeAttributeUtil.GetVec3i(tree, "blockentity-oculusportal-connectedoculusanchor-blockpos_rm");

        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

         
            // An unset anchor writes nothing, so an unlinked portal saves only the base data.
            if (OculusAnchorPos != null)
            {

                TreeAttributeUtil.SetVec3i(tree, "blockentity-oculusportal-connectedoculusanchor-blockpos_rm", OculusAnchorPos);

            }

        }

        public override void OnBlockRemoved()
        {

            if (BlockAccess != null)
            {
                // The accessor is disposed before the base removal, and only if Initialize created
                // it.
                BlockAccess.Dispose();
            }


            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {

            // Breaking adds nothing here; base.OnBlockBroken handles the break.
            base.OnBlockBroken();
        }

        public override void OnBlockUnloaded()
        {           
            
            // Unloading defers entirely to the base class.
            base.OnBlockUnloaded();

        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            // Returning false keeps the default block mesh for this block.
            return false;
        }
        #endregion

    }
}
