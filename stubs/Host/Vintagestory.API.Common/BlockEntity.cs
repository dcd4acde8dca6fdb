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
        /// <summary>The block at this position was swapped for another block that keeps this entity.</summary>
        public virtual void OnExchanged(Block block) { Block = block; }
        public virtual void OnBlockUnloaded() { foreach (var b in Behaviors) b.OnBlockUnloaded(); }
        public virtual void OnReceivedClientPacket(IPlayer fromPlayer, int packetid, byte[] data) { }
        public virtual void OnReceivedServerPacket(int packetid, byte[] data) { }
        public virtual void MarkDirty(bool redrawOnClient = false, IPlayer skipPlayer = null) { }
        /// <summary>Placed as part of a schematic (world generation or import).</summary>
        public virtual void OnPlacementBySchematic(Vintagestory.API.Server.ICoreServerAPI api, IBlockAccessor blockAccessor, BlockPos pos, System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, int>> replaceBlocks, int centerrockblockid, Block layerBlock, bool resolveImports) { }
        /// <summary>The block entity was brought back by an undo of the world edit history.</summary>
        public virtual void HistoryStateRestore() { }
        /// <summary>Before export to a schematic: records the codes of the block and item ids the block entity keeps.</summary>
        public virtual void OnStoreCollectibleMappings(System.Collections.Generic.Dictionary<int, AssetLocation> blockIdMapping, System.Collections.Generic.Dictionary<int, AssetLocation> itemIdMapping) { }
        /// <summary>After import from a schematic: maps the kept ids through their codes to this world's ids.</summary>
        public virtual void OnLoadCollectibleMappings(IWorldAccessor worldForNewMappings, System.Collections.Generic.Dictionary<int, AssetLocation> oldBlockIdMapping, System.Collections.Generic.Dictionary<int, AssetLocation> oldItemIdMapping, int schematicSeed, bool resolveImports) { }

        /// <summary>After a state received on the client: the block is drawn anew.</summary>
        protected virtual void RedrawAfterReceivingTreeAttributes(IWorldAccessor worldForResolving)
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

        /// <summary>Makes the behaviours the block names for its block entity (before Initialize).</summary>
        public virtual void CreateBehaviors(Block block, IWorldAccessor worldForResolve)
        {
            Block = block;
            foreach (var bt in block?.BlockEntityBehaviors ?? new BlockEntityBehaviorType[0])
            {
                if (!worldForResolve.ClassRegistry.BlockEntityBehaviorClassToTypeMapping.TryGetValue(bt.Name, out var type)) continue;
                var behavior = (BlockEntityBehavior)System.Activator.CreateInstance(type, this);
                behavior.properties = bt.properties;
                Behaviors.Add(behavior);
            }
        }

        /// <summary>The first behaviour of the given type, or null.</summary>
        public BlockEntityBehavior GetBehavior(System.Type type)
        {
            foreach (var b in Behaviors) if (type.IsInstanceOfType(b)) return b;
            return null;
        }

        public T GetBehavior<T>() where T : class
        {
            foreach (var b in Behaviors) if (b is T t) return t;
            return null;
        }
    }
}
