/*
 * Makes its block draw as another block chosen through SetMimicBlock, keeping that block's code
 * and the owner's player UID in saved attributes. On the client, GenerateMimicMesh turns the code
 * into a cloned mesh that OnTesselation hands to the chunk mesher. A 100 ms tick watches whether
 * the local player is the owner and sneaking, and when that changes it rebuilds the mesh to show
 * the glass's own block instead. PhaseForSeconds sets a timed window read through IsPhased, and
 * ClearMimicBlock drops the disguise.
 */
using dravolor.src.common.block;
using System.Text;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.common.blockentity
{
    public class BlockEntityMimicGlassRM : BlockEntityTransient
    {
        public static string NAME { get; } = "BlockEntityMimicGlassRM";
        protected ICoreClientAPI capi;
        private ModSystemRifts? RiftSystem { get; set; }
        private MeshData? MimicMesh { get; set; }
        public string? MimicBlockCode { get; set; }
        public string? MimicOwnerUID { get; set; }
        public long PhaseEndTime { get; set; }
        /// <summary>
        /// True while the world clock is before PhaseEndTime; false before Api is set and once that
        /// time has passed.
        /// </summary>
        public bool IsPhased => Api != null && Api.World.ElapsedMilliseconds < PhaseEndTime;
        /// <summary>
        /// Holds the last seen owner-sneak state, so the client tick rebuilds only when it changes.
        /// </summary>
        private bool LastOwnerSneaking { get; set; }

        public BlockEntityMimicGlassRM() { }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            capi = api as ICoreClientAPI;

            // Mesh building and the sneak watch happen only on the client; the server just stores
            // the codes.
            if (api is ICoreClientAPI)
            {
                GenerateMimicMesh();
                this.RegisterGameTickListener(this.OnClientTick, 100, 0);
            }
            RiftSystem = api.ModLoader.GetModSystem<ModSystemRifts>();
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);

            // A missing or false magic-unlocked flag appends the locked message and a blank line.
            if (!forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                dsc.AppendLine(Lang.Get(" "));
            }
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

            // Only the code and the owner UID are written; PhaseEndTime stays in memory only.
            tree.SetString("mimicBlockCode", MimicBlockCode);
            tree.SetString("mimicOwnerUID", MimicOwnerUID);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            MimicBlockCode = tree.GetString("mimicBlockCode");
            MimicOwnerUID = tree.GetString("mimicOwnerUID");

            // Clients rebuild the mesh whenever new data arrives. This is how a MarkDirty on the
            // server changes each client's look.
            if (worldForResolving.Side == EnumAppSide.Client)
            {
                GenerateMimicMesh();
            }
        }

        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(byItemStack);
            RiftSystem = this.Api.ModLoader.GetModSystem<ModSystemRifts>();
        }

        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            base.OnBlockBroken();
        }

        public virtual void RenderParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking, SimpleParticleProperties particles)
        {
            manager.Spawn(particles);
        }

        protected virtual void HandleSoundClient(float dt)
        {
        }

        private void OnClientTick(float dt)
        {
            if (capi?.World?.Player == null)
            {
                return;
            }

            // A non-owner never counts as sneaking, so for them the state stays false and the mesh
            // is not rebuilt by this tick.
            bool isOwner = capi.World.Player.PlayerUID == MimicOwnerUID;
            bool sneaking = isOwner && capi.World.Player.Entity.Controls.Sneak;

            // An unchanged state returns early, which keeps the 100 ms tick from redrawing the
            // chunk every time.
            if (sneaking == LastOwnerSneaking)
            {
                return;
            }
            LastOwnerSneaking = sneaking;
            GenerateMimicMesh();
            // MarkDirty(true) asks for a redraw, so OnTesselation picks up the new mesh.
            this.MarkDirty(true);
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            // Returning false leaves the default block mesh in place when there is nothing to
            // mimic; returning true means only the mimic mesh is drawn.
            if (MimicMesh == null)
            {
                return false;
            }
            mesher.AddMeshData(MimicMesh);
            return true;
        }

        private void GenerateMimicMesh()
        {
            if (capi?.World == null || Api == null || Api.Side != EnumAppSide.Client || string.IsNullOrEmpty(MimicBlockCode))
            {
                MimicMesh = null;
                return;
            }

            Block mimicBlock = Api.World.GetBlock(new AssetLocation(MimicBlockCode));
            // An unknown code or block id 0 counts as no mimic, so the block draws its default
            // mesh.
            if (mimicBlock == null || mimicBlock.Id == 0)
            {
                MimicMesh = null;
                return;
            }

            Block renderBlock = mimicBlock;
            var player = capi.World.Player;
            bool sneaking = player != null && player.PlayerUID == MimicOwnerUID && player.Entity.Controls.Sneak;
            if (sneaking)
            {
                // While sneaking, the owner sees the block actually stored at Pos (the glass
                // itself) instead of the mimicked one.
                renderBlock = Api.World.BlockAccessor.GetBlock(Pos);
            }
            // Cloning keeps the render-pass fill below from changing the shared default mesh.
            MimicMesh = capi.TesselatorManager.GetDefaultBlockMesh(renderBlock).Clone();

            if (sneaking)
            {
                // While sneaking, every face gets pass value 3; otherwise each face takes the
                // mimicked block's own render pass.
                MimicMesh.RenderPassesAndExtraBits.Fill((short)3);
            }
            else
            {
                MimicMesh.RenderPassesAndExtraBits.Fill((short)mimicBlock.RenderPass);
            }
        }

        public void SetMimicBlock(Block blockIn, string playerUIDIn)
        {
            // A null block leaves the current mimic untouched.
            if (blockIn == null)
            {
                return;
            }
            // The full code, including its domain, is stored so that the AssetLocation in
            // GenerateMimicMesh can resolve it again.
            MimicBlockCode = blockIn.Code.ToString();
            MimicOwnerUID = playerUIDIn;

            if (Api.Side == EnumAppSide.Client)
            {
                GenerateMimicMesh();
            }

            this.MarkDirty(true);
        }

        public void PhaseForSeconds(float secondsIn)
        {
            // Seconds become a deadline in world milliseconds: at 10000 ms, 2.5 seconds sets the
            // deadline to 12500.
            PhaseEndTime = Api.World.ElapsedMilliseconds + (long)(secondsIn * 1000f);
            this.MarkDirty(true);
        }

        public void ClearMimicBlock()
        {
            MimicBlockCode = null;
            MimicOwnerUID = null;
            // Clearing the mesh too makes OnTesselation fall back to the default look at the next
            // redraw.
            MimicMesh = null;
            this.MarkDirty(true);
        }
    }
}
