/*
 * Block entity for a thaumic foundry portal block that belongs to a foundry core at a saved
 * position and passes work on to it. Hovering over the portal shows the core's own block info, and
 * removing the portal makes the core drop its synthesis inventory. A 500 ms server tick deletes
 * any portal that has no core position. On the client it sets up particles and an animator turned
 * with the block shape, and the default mesh is replaced whenever the animatable behavior is
 * present.
 */
using System.Collections.Generic;
using System.Text;
using dravolor.src.common.block;
using dravolor.src.common.block.station.extra;
using dravolor.src.common.item.station.extra;
using dravolor.src.common.particle;
using dravolor.src.registry.blockentity;
using dravolor.src.registry.blockentity.station.extra;
using dravolor.src.system;
using dravolor.src.system.interfaces;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.blockentity.station.extra
{
    public class BlockEntityStationThaumicFoundryPortalRM : BlockEntity
    {
        //.......................................
        // variables
        //.......................................
        #region variables

        public static string NAME { get; } = "BlockEntityStationThaumicFoundryPortalRM";

        /// <summary>
        /// Resolved through the animatable behavior on each access; it is null when the block lacks
        /// that behavior, and OnTesselation relies on that.
        /// </summary>
        public BlockEntityAnimationUtil animUtil
        {
            get { return GetBehavior<BEBehaviorAnimatable>()?.animUtil; }
        }

        /// <summary>
        /// Opened in Initialize and disposed on both removal and unload.
        /// </summary>
        private ICachingBlockAccessor BlockAccess;
        public ParticleSystemRM ParticlesRM;
        /// <summary>
        /// Position of the owning core. It drives hover text, inventory dropping on removal, and
        /// the self-removal check in the tick.
        /// </summary>
        public Vec3i ThaumicFoundryCorePos { get; set; }


        protected string ThaumicFoundryStoredManaCurrentTextOnly { get; } = "blockentity-thaumicfoundry-storedmanacurrent_rm";
        protected string ThaumicFoundryStoredManaMaxTextOnly { get; } = "blockentity-thaumicfoundry-storedmanamax_rm";
        protected string ThaumicFoundryPoweredOnTextOnly { get; } = "blockentity-thaumicfoundry-poweredon_rm";
        protected string ThaumicFoundryInputItemCostTextOnly { get; } = "blockentity-thaumicfoundry-inputitemcost_rm";
        protected string ThaumicFoundryInputItemProcessingTimeTextOnly { get; } = "blockentity-thaumicfoundry-inputitemprocessingtime_rm";
        protected string ThaumicFoundryInputItemProcessCounterTextOnly { get; } = "blockentity-thaumicfoundry-inputitemprocesscounter_rm";
        protected string ThaumicFoundrySelectedTierToCraftTextOnly { get; } = "blockentity-thaumicfoundry-selectedtiertocraft_rm";
        protected string ThaumicFoundryProcessingTimeCurrentTextOnly { get; } = "blockentity-thaumicfoundry-processingtime-current_rm";
        protected string ThaumicFoundryProcessingTimeMaxTextOnly { get; } = "blockentity-thaumicfoundry-processingtime-max_rm";

        protected string CurrentManaTextOnly { get; } = "entitybehavior-resource-currentmana_rm";

        /// <summary>
        /// Keyed by string and filled with a new empty dictionary when the entity is constructed.
        /// </summary>
        public IDictionary<string, ThaumicFoundryRecipes> ThaumicFoundryRecipes = new Dictionary<string, ThaumicFoundryRecipes>();

        public long lastOwnPlayerCollideMs { get; private set; }
        public long lastEntityCollideMs { get; private set; }

        #endregion

        //.......................................
        // methods
        //.......................................
        #region base methods

        public BlockEntityStationThaumicFoundryPortalRM() : base()
        {
            
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            
            if (api.World.Side.IsClient())
            {
                
                // Particles exist only on the client; on the server this field stays null.
                ParticlesRM = new ParticleSystemRM();
                ParticlesRM.InitEntityParticles();
            }
           

            this.BlockAccess = api.World.GetCachingBlockAccessor(false, false);


            if (api.World.Side.IsClient())
            {
                float meshAngle = Block.Shape.rotateY;

                // The animator is turned with the shape's rotateY, like the duplication array.
                animUtil?.InitializeAnimator("thaumicfoundryportal", null, null, new Vec3f(0, meshAngle, 0));

                AnimationActivate();

            }

            // Registered on both sides, but the tick only acts on the server.
            RegisterGameTickListener(On500msGameTick, 500);

        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            // With no core position the hover text stays empty.
            if (ThaumicFoundryCorePos != null)
            {
                // The lookup uses the hovering player's world. If something other than a core
                // block entity is at that position, the cast gives null and nothing is appended.
                BlockEntityStationThaumicFoundryCoreRM blockEntityToAdd = forPlayer.Entity.World.BlockAccessor.GetBlockEntity(ThaumicFoundryCorePos.AsBlockPos) as BlockEntityStationThaumicFoundryCoreRM;

                if (blockEntityToAdd != null)
                {
                    // The core writes its own info into the same builder, so the portal shows
                    // exactly what the core would.
                    blockEntityToAdd.GetBlockInfo(forPlayer, dsc);
                }
            }
            
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);

            // The core position is loaded from its own key, separate from the oculus portal's
            // anchor key.
            ThaumicFoundryCorePos = TreeAttributeUtil.GetVec3i(tree, "blockentity-thaumicfoundry-connectedthaumicfoundrycore-blockpos_rm");

        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

         
            // The position is written only when known, so a portal without a core saves only the
            // base data.
            if (ThaumicFoundryCorePos != null)
            {

                TreeAttributeUtil.SetVec3i(tree, "blockentity-thaumicfoundry-connectedthaumicfoundrycore-blockpos_rm", ThaumicFoundryCorePos);

            }

        }

        public override void OnBlockRemoved()
        {
            //Drop out the contents of the Synthesis Inventory
            if (ThaumicFoundryCorePos != null)
            {
                // The core is found at the saved position, and its synthesis inventory is dropped
                // only if a core block entity is actually there.
                BlockEntityStationThaumicFoundryCoreRM coreBlockEntity = this.Api.World.BlockAccessor.GetBlockEntity(ThaumicFoundryCorePos.AsBlockPos) as BlockEntityStationThaumicFoundryCoreRM;

                if (coreBlockEntity != null)
                {
                    coreBlockEntity.DropAllSynthesisInventoryContents(true);
                }

            }

            AnimationDeactivate();

            if (BlockAccess != null)
            {
                BlockAccess.Dispose();
            }


            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            AnimationDeactivate();

            base.OnBlockBroken();
        }

        public override void OnBlockUnloaded()
        {           
            // Unloading releases the accessor but leaves the core's inventory untouched, unlike
            // removal.
            this.BlockAccess?.Dispose();
            base.OnBlockUnloaded();

        }

        
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            // With the animatable behavior present, returning true leaves out the default mesh;
            // without it the block is drawn normally.
            if(animUtil != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void OnClientGameTick(float dt)
        {


        }

        private void On500msGameTick(float dt)
        {
            // Without a core position the server removes the block, which runs OnBlockRemoved once
            // and tears down this entity.
            if(this.ThaumicFoundryCorePos == null && Api.Side == EnumAppSide.Server)
            {
                // Block id 0 replaces this block with air, which runs OnBlockRemoved on the
                // server.
                Api.World.BlockAccessor.SetBlock(0, Pos);
            }

        }

        //Animation functions

        public void AnimationActivate()
        {

        }

        public void AnimationDeactivate()
        {

        }

        #endregion

    }
}
