/*
 * Keeps the state of an ancient artifact block and changes it by swapping the block's variant
 * code. When the inert variant is used with a rusty gear in hand, one gear is consumed on the
 * server and the block becomes its permanent variant. On the client, a check every 3 seconds may
 * revert an unstable variant to a stored earlier block by packet once no rift from the rift system
 * is near. A 500 ms client tick starts the looping spin animation once. The stored domain and path
 * of that earlier block are saved and loaded through the tree attributes.
 */
using dravolor.src.system;
using dravolor.src.system.enums;
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;


namespace dravolor.src.common.blockentity
{
    public class BlockEntityStationAncientArtifactRM : BlockEntityTransient
    {
        public static string NAME { get; } = "BlockEntityStationAncientArtifactRM";

        /// <summary>
        /// Set only on the client; on the server the cast in Initialize leaves it null.
        /// </summary>
        protected ICoreClientAPI capi;

        /// <summary>
        /// Disposed on removal and unload; the null-conditional calls let both run when no sound
        /// was ever loaded.
        /// </summary>
        public ILoadedSound translocatingSound;

        private ModSystemRifts RiftSystem
        {
            get; set;
        }

        // Returns null if the block shape has no animatable behavior.
        private BlockEntityAnimationUtil animUtil => GetBehavior<BEBehaviorAnimatable>()?.animUtil;

        /// <summary>
        /// Domain of the block the unstable form reverts to; it comes from saved attributes and
        /// gets a colon appended for the revert packet.
        /// </summary>
        private string OldBlockDomain
        {
            get; set;
        }

        /// <summary>
        /// Path of that block; a null or empty value is replaced by replacewithair just before the
        /// revert packet is sent.
        /// </summary>
        private string OldBlockPath
        {
            get; set;
        }

        public long lastOwnPlayerCollideMs { get; private set; }

        public long lastEntityCollideMs { get; private set; }

        private long listenerid1 { get; set; } // tick listener ClientSide.

        public BlockEntityStationAncientArtifactRM() : base()
        {

        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            capi = api as ICoreClientAPI;

            if (api is ICoreClientAPI)
            {
                // Registered only on the client, so the reversion check and its packets always
                // start from the client side, every 3000 ms.
                RegisterGameTickListener(this.CheckResetElementalRustCrystalBackToStone, 3000);
            }

            RiftSystem = api.ModLoader.GetModSystem<ModSystemRifts>();

            if (api.World.Side.IsClient())
            {
                // The shape's Y rotation goes to the animator so the animated model faces the same
                // way as the placed block; without an animatable behavior the call is skipped.
                float rot = Block.Shape.rotateY;
                animUtil?.InitializeAnimator("ancientartifact", null, null, new Vec3f(0, rot, 0));
                // The id is kept so OnClientGameTick can unregister itself after the spin has
                // started.
                listenerid1 = RegisterGameTickListener(OnClientGameTick, 500);
            }
        }

        /// <summary>
        /// Left empty without calling base, so this block entity adds no text to the block's info.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {

        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

            // Written and read back under the same keys so the revert target survives save and
            // load.
            tree.SetString("blockentity-riftbloom-oldblockdomain_rm", OldBlockDomain);
            tree.SetString("blockentity-riftbloom-oldblockpath_rm", OldBlockPath);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);

            OldBlockDomain = tree.GetString("blockentity-riftbloom-oldblockdomain_rm");
            OldBlockPath = tree.GetString("blockentity-riftbloom-oldblockpath_rm");
        }

        public bool OnInteract(IPlayer byPlayer)
        {
            ItemSlot handSlot = byPlayer.InventoryManager.ActiveHotbarSlot;

            // Only the inert variant reacts, and the empty check comes first so Itemstack is never
            // read from an empty slot; every other case returns false.
            if (Block.Code.Path.Contains("-inert-") && !handSlot.Empty)
            {
                if (handSlot.Itemstack.Collectible.Code.Equals(new AssetLocation("game:gear-rusty")))
                {
                    //Server Side Verification
                    if (Api.Side is EnumAppSide.Server)
                    {
                        handSlot.TakeOut(1);
                        handSlot.MarkDirty();
                    }

                    ICoreClientAPI capi = Api as ICoreClientAPI;
                    if (capi != null)
                    {              
                        RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, Pos, 2f, "meditationinsight1");
                        capi.World.Player.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
                    }

                    // CodeWithPart replaces the dash-separated path segment at index 1, turning
                    // inert into permanent; the new code no longer contains -inert-, so later
                    // interactions return false.
                    Block itemblock = Api.World.GetBlock(Block.CodeWithPart("permanent", 1));
                    Api.World.BlockAccessor.SetBlock(itemblock.Id, Pos);
                    Api.World.BlockAccessor.MarkBlockDirty(Pos);

                    MarkDirty(true);
                    return true;
                }

            }

            return false;
        }

        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(byItemStack);
            RiftSystem = Api.ModLoader.GetModSystem<ModSystemRifts>();
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
            translocatingSound?.Dispose();
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            base.OnBlockBroken();
        }

        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
            translocatingSound?.Dispose();
        }

        protected virtual void HandleSoundClient(float dt)
        {
            
        }

        public virtual void RenderParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking, SimpleParticleProperties particles)
        {
            manager.Spawn(particles);
        }

        /// <summary>
        /// Returning true makes the tesselator skip the default block mesh, so only the animated
        /// shape is drawn.
        /// </summary>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            return true;
        }

        #region Game Tick Methods

        /// <summary>
        /// Runs every 3 seconds on the client and only acts on an unstable variant.
        /// </summary>
        private void CheckResetElementalRustCrystalBackToStone(float dt)
        {
            if (!Block.Code.Path.Contains("-unstable-")) return;
            // Looked up again on every check; without the rift system nothing happens.
            RiftSystem = Api.ModLoader.GetModSystem<ModSystemRifts>();
            if (RiftSystem == null) return;

            // Any listed rift within its Size plus 3 blocks of the block corner keeps the unstable
            // form. For example, a rift of Size 2 at distance 4.5 gives 4.5 < 5, and the method
            // returns.
            for (int i = 0; i < RiftSystem.nearestRifts.Length; i++)
            {
                if (RiftSystem.nearestRifts[i].Position.DistanceTo(Pos.ToVec3d()) < (RiftSystem.nearestRifts[i].Size + 3f)) return;
            }

            Random r = new Random();
            // Next(0, 100) yields 0 to 99, and the test admits 0 to 10, so each check with no rift
            // near has an 11 in 100 chance to revert.
            int outcome = r.Next(0, 100);
            if (outcome <= 10)
            {
                if (OldBlockPath == null || OldBlockPath == "") OldBlockPath = "replacewithair";

                // Send blast of rust.
                RMHelpers.SendPacketSpellEffectBlockPos(capi.World, Pos, 2f, EParticleSpellEffects.rust.ToString());
                // The block is not changed here; the change to the stored domain and path is
                // requested by packet.
                RMHelpers.SendPacketRiftBlockChangeToFlower(Api.World, OldBlockDomain + ":", OldBlockPath, Pos.X, Pos.Y, Pos.Z);
            }
        }

        /// <summary>
        /// Retries every 500 ms until the block and animator exist, then starts the spin once and
        /// removes its own listener.
        /// </summary>
        private void OnClientGameTick(float dt)
        {
            
            if (Block == null || animUtil == null) return;
            if(Api?.World == null)
            {
                return;
            }
            // The key check keeps an already running spin from being restarted.
            if (!animUtil.activeAnimationsByAnimCode.ContainsKey("spin"))
            {

                animUtil.StartAnimation(new AnimationMetaData()
                {
                    Animation = "spin",
                    Code = "spin",
                    AnimationSpeed = 0.25f,
                    EaseInSpeed = 100,
                    EaseOutSpeed = 100,
                    Weight = 1,
                    BlendMode = EnumAnimationBlendMode.AddAverage
                });
            }
            UnregisterGameTickListener(listenerid1);
        }

        #endregion

    }

}
