/*
 * Drives an animated artifact block whose state is carried in its block code path. Right-clicking
 * the inert variant with a rusty gear consumes the gear on the server and swaps the block to its
 * permanent variant. On the client, a 3-second tick checks unstable variants. When no rift is
 * near, that tick occasionally sends a packet asking for the block to be replaced with the block
 * code saved in the tree attributes. A separate client tick starts the spin animation once and
 * then removes itself.
 */
using System;
using System.Linq;
using System.Text;
using dravolor.src.common.extensions;
using dravolor.src.system;
using dravolor.src.system.enums;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.blockentity
{
    public class BlockEntityStationAncientArtifactRM : BlockEntityTransient
    {


        protected ICoreClientAPI capi;

        public ILoadedSound translocatingSound;

        private ModSystemRifts RiftSystem { get; set; }
        /// <summary>
        /// Domain and path of the block to restore when an unstable variant reverts. Both are
        /// written and read under the keys used in ToTreeAttributes and FromTreeAttributes.
        /// </summary>
        private string OldBlockDomain { get; set; }
        private string OldBlockPath { get; set; }


        public static string NAME { get; } = "BlockEntityStationAncientArtifactRM";

        public long lastOwnPlayerCollideMs { get; private set; }
        public long lastEntityCollideMs { get; private set; }
        /// <summary>
        /// Evaluates to null when the block has no animatable behavior, which is why every use goes
        /// through a null check.
        /// </summary>
        private BlockEntityAnimationUtil animUtil => GetBehavior<BEBehaviorAnimatable>()?.animUtil;
        /// <summary>
        /// Id of the OnClientGameTick listener, kept so that tick can unregister itself once the
        /// animation has started.
        /// </summary>
        private long listenerid1 { get; set; }


        public BlockEntityStationAncientArtifactRM()
        {
        }
        public override void Initialize(ICoreAPI api)
        {

            base.Initialize(api);

            capi = api as ICoreClientAPI;

            if (api is ICoreClientAPI client)
            {

                // Registered only on the client, so the revert check runs client-side every 3000
                // ms and affects the world only through the packets it sends.
                RegisterGameTickListener(CheckResetElementalRustCrystalBackToStone, 3000);
            }
            this.RiftSystem = api.ModLoader.GetModSystem<ModSystemRifts>(true);

            if (api.World.Side.IsClient())
            {
                // The shape's Y rotation is handed to the animator so the animation turns with the
                // rotated shape.
                float degrees = Block.Shape.rotateY;
                animUtil?.InitializeAnimator("ancientartifact", null, null, new Vec3f(0f, degrees, 0f));
                listenerid1 = RegisterGameTickListener(OnClientGameTick, 500);
            }

        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
        }
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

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
            ItemSlot activeSlot = byPlayer.InventoryManager.ActiveHotbarSlot;

            // Only the inert variant accepts the gear; any other variant, an empty hand or any
            // other item falls through to return false.
            if (Block.Code.Path.Contains("-inert-"))
            {
                if (!activeSlot.Empty)
                {

                    if (activeSlot.Itemstack.Collectible.Code.Equals(new AssetLocation("game:gear-rusty")))
                    {

                        // Only the server removes the item. The client only plays feedback, and
                        // both sides perform the block swap below.
                        if (Api.Side == EnumAppSide.Server)
                        {
                            activeSlot.TakeOut(1);
                            activeSlot.MarkDirty();
                        }
                        if (Api is ICoreClientAPI client)
                        {
                            RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, Pos, 2f, "meditationinsight1");

                            client.World.Player.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
                        }

                        // CodeWithPart replaces the hyphen-separated segment at index 1 of the
                        // code path, so the inert segment becomes permanent and the other segments
                        // are kept.
                        Vintagestory.API.Common.Block newBlock = Api.World.GetBlock(Block.CodeWithPart("permanent", 1));
                        Api.World.BlockAccessor.SetBlock(newBlock.Id, this.Pos);
                        Api.World.BlockAccessor.MarkBlockDirty(this.Pos, null);
                        MarkDirty(true, null);
                        return true;

                    }
                }
            }
            return false;
        }

        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(byItemStack);

            RiftSystem = Api.ModLoader.GetModSystem<ModSystemRifts>(true);

        }
        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
            this.translocatingSound?.Dispose();
        }
        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            base.OnBlockBroken(null);

        }
        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
            this.translocatingSound?.Dispose();
        }

        protected virtual void HandleSoundClient(float dt)
        {

        }

        public virtual void RenderParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking, SimpleParticleProperties particles)
        {

            manager.Spawn(particles);

        }

        /// <summary>
        /// Returning true tells the tesselator that this block entity handled its own mesh. The
        /// default block mesh is therefore not added, and the animated shape is what is shown.
        /// </summary>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            return true;
        }

        private void CheckResetElementalRustCrystalBackToStone(float dt)
        {

            // Every variant other than an unstable one returns here, so only unstable variants can
            // revert.
            if (!Block.Code.Path.Contains("-unstable-"))
            {
                return;
            }


            RiftSystem = Api.ModLoader.GetModSystem<ModSystemRifts>(true);

            if (RiftSystem == null)
            {
                return;
            }

            // Any rift closer to this block than its size plus 3 keeps the block as it is. For
            // example, a rift of size 5 protects blocks less than 8 units away.
            for (int i = 0; i < RiftSystem.nearestRifts.Length; i++)
            {
                if (RiftSystem.nearestRifts[i].Position.DistanceTo(Pos.ToVec3d()) < RiftSystem.nearestRifts[i].Size + 3)
                {

                    return;


                }

            }

            Random r = new Random();
            int x = r.Next(0, 100);
            // Next(0, 100) yields 0 to 99 and only 0 to 10 go on, so about 11 in every 100 ticks
            // that pass the rift check lead to a revert.
            if (x > 10)
            {
                return;
            }

            // An empty or missing saved path is replaced with the path replacewithair before it is
            // sent.
            if (OldBlockPath == null || OldBlockPath == "")
            {
                OldBlockPath = "replacewithair";
            }

            RMHelpers.SendPacketSpellEffectBlockPos(this.capi.World, Pos, 2f, EParticleSpellEffects.rust.ToString());
            // The target code is the saved domain, a colon and the path, sent together with the
            // block's coordinates.
            RMHelpers.SendPacketRiftBlockChangeToFlower(this.Api.World, OldBlockDomain + ":", OldBlockPath, Pos.X, Pos.Y, Pos.Z);

        }

        private void OnClientGameTick(float dt)
        {
            // Only proceed if this block entity has the required data loaded
            if (Block != null && animUtil != null && Api?.World != null)
            {
                // The animation is started only when spin is not already active, so repeated ticks
                // do not restart it.
                if (!animUtil.activeAnimationsByAnimCode.ContainsKey("spin"))
                {
                    animUtil.StartAnimation(new AnimationMetaData()
                    {
                        Animation = "spin",
                        Code = "spin",
                        AnimationSpeed = 0.25f,
                        EaseInSpeed = 100f,
                        EaseOutSpeed = 100f,
                        Weight = 1f,
                        BlendMode = EnumAnimationBlendMode.AddAverage
                    });
                }
                // Unregistering after the first tick that finds the block, animator and world
                // ready makes this a one-shot start. Until then the listener retries every 500 ms.
                UnregisterGameTickListener(listenerid1);

            }

        }
    }
}
