// Stand-in for the host game's API.
using System.Text;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public abstract class BlockEntityBehavior
    {
        public BlockEntity Blockentity;
        public ICoreAPI Api;
        public JsonObject properties;

        protected BlockEntityBehavior(BlockEntity blockentity) { Blockentity = blockentity; }

        public BlockPos Pos => Blockentity.Pos;
        public Block Block => Blockentity.Block;

        public virtual void Initialize(ICoreAPI api, JsonObject properties) { Api = api; this.properties = properties; }
        public virtual void OnBlockPlaced(ItemStack byItemStack = null) { }
        public virtual void OnBlockRemoved() { }
        public virtual void OnBlockBroken(IPlayer byPlayer = null) { }
        public virtual void OnBlockUnloaded() { }
        public virtual void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve) { }
        public virtual void ToTreeAttributes(ITreeAttribute tree) { }
        public virtual void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc) { }
        /// <summary>Client: adds the behaviour's meshes to the block's; true when it replaces the block's own mesh.</summary>
        public virtual bool OnTesselation(Vintagestory.API.Client.ITerrainMeshPool mesher, Vintagestory.API.Client.ITesselatorAPI tessThreadTesselator) => false;
    }
}
