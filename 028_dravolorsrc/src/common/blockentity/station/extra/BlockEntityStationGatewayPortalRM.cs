/*
 * Block entity for a gateway portal block that stores the position of its linked oculus anchor and
 * a cooldown flag that is kept in saves. A one-second tick counts the cooldown down. On the client
 * it also sets up particles, a looping translocation sound, and a dedicated renderer for the
 * primary block only. HandleSoundClient ramps the sound's volume and pitch up. Client resources
 * and the caching block accessor are released both when the block is removed and when it unloads;
 * DisposeClientResources nulls what it frees, so calling it twice does no harm.
 */
using dravolor.src.client.renderer.block;
using dravolor.src.common.block;
using dravolor.src.common.block.station.extra;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.blockentity.station.extra
{
    public class BlockEntityStationGatewayPortalRM : BlockEntity
    {
        //.......................................
        // variables
        //.......................................
        #region variables

        public static string NAME { get; } = "BlockEntityStationGatewayPortalRM";

        /// <summary>
        /// Caching accessor owned by this entity. It is disposed in OnBlockRemoved and on
        /// unload.
        /// </summary>
        private ICachingBlockAccessor BlockAccess;
        public ParticleSystemRM ParticlesRM;
        /// <summary>
        /// Exists only on the client and only for "-primary" blocks; otherwise it is null.
        /// </summary>
        private ShapeBlockStationGatewayPortalRendererRM renderer;
        /// <summary>
        /// Link to the oculus anchor, saved and loaded under its own tree key.
        /// </summary>
        public Vec3i OculusAnchorPos { get; set; }

        public bool OnCooldown { get; set; }
        /// <summary>
        /// Counts one-second ticks while OnCooldown is true.
        /// </summary>
        public int OnCooldownTicker { get; set; } = 0;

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

        public ILoadedSound translocatingSound;

        //Needed for smooth temporary volume and pitch increase of the translocate sound
        private float translocVolume = 0.0f;
        private float translocPitch = 0.0f;

        public long lastOwnPlayerCollideMs { get; private set; }
        public long lastEntityCollideMs { get; private set; }

        #endregion

        //.......................................
        // methods
        //.......................................
        #region base methods

        public BlockEntityStationGatewayPortalRM() : base()
        {
            
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            
            if (api.World.Side.IsClient())
            {
                
                ParticlesRM = new ParticleSystemRM();
                ParticlesRM.InitEntityParticles();
            }

            // The counter is reset on every initialisation, so a cooldown restored from a save
            // counts again from zero.
            OnCooldownTicker = 0;

            // Opened on both sides, then disposed in OnBlockRemoved and OnBlockUnloaded.
            this.BlockAccess = api.World.GetCachingBlockAccessor(false, false);
            RegisterGameTickListener(OnGameTick1000, 1000);

            if (api.World.Side == EnumAppSide.Client)
            {
                float meshAngle = Block.Shape.rotateY;

                // Loads a looping sound fixed at the block position with a 6-block range. It is
                // not started here; HandleSoundClient starts it and sets its volume and pitch.
                translocatingSound = (api as ICoreClientAPI).World.LoadSound(new SoundParams()
                {
                    Location = new AssetLocation("game:sounds/effect/translocate-active.ogg"),
                    ShouldLoop = true,
                    Position = Pos.ToVec3f(),
                    RelativePosition = false,
                    DisposeOnFinish = false,
                    Volume = 0.35f,
                    Range = 6.0f

                });

            }


            if (api is ICoreClientAPI)
            {
                // Only primary-variant blocks get a renderer. It is registered at the AfterBlit
                // stage, and DisposeClientResources unregisters it from that stage.
                if (this.Block.Code.Path.Contains("-primary"))
                {
                    renderer = new ShapeBlockStationGatewayPortalRendererRM(api as ICoreClientAPI, Pos);
                    (api as ICoreClientAPI).Event.RegisterRenderer(renderer, EnumRenderStage.AfterBlit, "stationgatewayportalrenderer");
                }

            }
            
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);

            OculusAnchorPos = TreeAttributeUtil.GetVec3i(tree, "blockentity-oculusportal-connectedoculusanchor-blockpos_rm");
            
            // A missing key reads as false, so a save without the flag loads off cooldown.
            OnCooldown = tree.GetBool("oncooldown");

        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

         
            // The anchor and the cooldown flag are written only when an anchor is set, so an
            // unlinked portal saves neither and reloads with the cooldown off.
            if (OculusAnchorPos != null)
            {

                TreeAttributeUtil.SetVec3i(tree, "blockentity-oculusportal-connectedoculusanchor-blockpos_rm", OculusAnchorPos);

                tree.SetBool("oncooldown", OnCooldown);
            }

        }

        public override void OnBlockRemoved()
        {

            if (BlockAccess != null)
            {
                BlockAccess.Dispose();
            }

            // Removal frees the sound and renderer as well as the accessor; unloading does the
            // same.
            DisposeClientResources();

            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {

            base.OnBlockBroken(byPlayer);
        }

        public override void OnBlockUnloaded()
        {           
            BlockAccess?.Dispose();
            DisposeClientResources();

            base.OnBlockUnloaded();

        }

        private void DisposeClientResources()
        {
            // The sound is stopped before disposal, and every field is nulled so a second call
            // skips all of it.
            translocatingSound?.Stop();
            translocatingSound?.Dispose();
            translocatingSound = null;

            if (renderer != null)
            {
                (Api as ICoreClientAPI)?.Event.UnregisterRenderer(renderer, EnumRenderStage.AfterBlit);
                renderer.Dispose();
                renderer = null;
            }
        }

        protected virtual void HandleSoundClient(float dt)
        {

            

            // Each call raises both values by dt/1.5. With dt 0.05 that is about 0.033 per call,
            // so the volume reaches its 0.2 cap on the sixth call and the pitch reaches 2.5 after
            // about 75 calls.
            translocVolume = Math.Min(0.2f, translocVolume + dt / 1.5f);
            translocPitch = Math.Min(translocPitch + dt / 1.5f, 2.5f);

            if (translocatingSound.IsPlaying)
            {

                translocatingSound.SetVolume(translocVolume);
                translocatingSound.SetPitch(translocPitch);

                if (translocVolume <= 0f) translocatingSound.Stop();

            }
            else
            {
                // The volume was just raised above zero, so the first call on a stopped sound
                // starts it.
                if (translocVolume > 0f) translocatingSound.Start();

            }
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            // Returning false keeps the default block mesh.
            return false;
        }

        private void OnGameTick1000(float dt)
        {

            if (OnCooldown)
            {

                // Starting from 0, ticks one to eleven raise the count to 11, and the twelfth tick
                // sees it above 10 and clears the cooldown, so a cooldown lasts about twelve
                // seconds.
                if(OnCooldownTicker > 10)
                {
                    OnCooldown = false;
                    OnCooldownTicker = 0;
                }

                OnCooldownTicker++;

            }

        }

        #endregion

    }
}
