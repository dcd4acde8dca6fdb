// Stand-in for the host game's API.
using System.Text;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public abstract class BlockEntity
    {
        public ICoreAPI Api;
        public BlockPos Pos;
        public Block Block;
        public System.Collections.Generic.List<BlockEntityBehavior> Behaviors = new System.Collections.Generic.List<BlockEntityBehavior>();
        protected System.Collections.Generic.List<long> TickHandlers = new System.Collections.Generic.List<long>();

        public virtual void Initialize(ICoreAPI api)
        {
            Api = api;
            foreach (var b in Behaviors) b.Initialize(api, b.properties);
        }

        public virtual long RegisterGameTickListener(System.Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0)
        {
            long id = Api.Event.RegisterGameTickListener(onGameTick, millisecondInterval, initialDelayOffsetMs);
            TickHandlers.Add(id);
            return id;
        }

        public virtual void UnregisterGameTickListener(long listenerId) { Api.Event.UnregisterGameTickListener(listenerId); TickHandlers.Remove(listenerId); }
        public virtual long RegisterDelayedCallback(System.Action<float> onDelayedCallbackTick, int millisecondInterval) => Api.Event.RegisterCallback(onDelayedCallbackTick, millisecondInterval);

        public virtual void OnBlockPlaced(ItemStack byItemStack = null) { foreach (var b in Behaviors) b.OnBlockPlaced(byItemStack); }
        public virtual void OnBlockRemoved()
        {
            foreach (var id in TickHandlers) Api?.Event.UnregisterGameTickListener(id);
            foreach (var b in Behaviors) b.OnBlockRemoved();
        }
        public virtual void OnBlockBroken(IPlayer byPlayer = null) { foreach (var b in Behaviors) b.OnBlockBroken(byPlayer); }
        public virtual void OnBlockUnloaded() { foreach (var b in Behaviors) b.OnBlockUnloaded(); }
        public virtual void OnReceivedClientPacket(IPlayer fromPlayer, int packetid, byte[] data) { }
        public virtual void OnReceivedServerPacket(int packetid, byte[] data) { }
        public virtual void MarkDirty(bool redrawOnClient = false, IPlayer skipPlayer = null) { }

        /// <summary>After a state received on the client: the block is drawn anew.</summary>
        protected void RedrawAfterReceivingTreeAttributes(IWorldAccessor worldForResolving)
        {
            if (worldForResolving?.Side == EnumAppSide.Client && Pos != null) worldForResolving.BlockAccessor?.MarkBlockDirty(Pos);
        }

        public virtual void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            Pos = new BlockPos(tree.GetInt("posx"), tree.GetInt("posy"), tree.GetInt("posz"));
            foreach (var b in Behaviors) b.FromTreeAttributes(tree, worldAccessForResolve);
        }

        public virtual void ToTreeAttributes(ITreeAttribute tree)
        {
            tree.SetInt("posx", Pos.X); tree.SetInt("posy", Pos.Y); tree.SetInt("posz", Pos.Z);
            foreach (var b in Behaviors) b.ToTreeAttributes(tree);
        }

        /// <summary>Adds this block's mesh to the chunk mesh; false lets the block's default mesh be drawn as well.</summary>
        public virtual bool OnTesselation(Vintagestory.API.Client.ITerrainMeshPool mesher, Vintagestory.API.Client.ITesselatorAPI tessThreadTesselator) => false;
        public virtual void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc) { foreach (var b in Behaviors) b.GetBlockInfo(forPlayer, dsc); }

        public T GetBehavior<T>() where T : class
        {
            foreach (var b in Behaviors) if (b is T t) return t;
            return null;
        }
    }
}
