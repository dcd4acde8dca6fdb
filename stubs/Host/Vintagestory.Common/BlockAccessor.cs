// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.Common
{
    /// <summary>An in-memory world: block ids and block entities by position (unset positions hold air, id 0).</summary>
    public class BlockAccessor : IBlockAccessor, ICachingBlockAccessor
    {
        /// <summary>The stand-in keeps no chunk cache.</summary>
        public void Begin() { }

        protected readonly WorldImpl world;
        public readonly Dictionary<BlockPos, int> BlockIds = new Dictionary<BlockPos, int>();
        public readonly Dictionary<BlockPos, int> FluidIds = new Dictionary<BlockPos, int>();
        public readonly Dictionary<BlockPos, BlockEntity> BlockEntities = new Dictionary<BlockPos, BlockEntity>();

        public BlockAccessor(WorldImpl world) { this.world = world; }

        public int MapSizeX => 1024000;
        public int MapSizeY => 256;
        public int MapSizeZ => 1024000;
        public bool IsValidPos(BlockPos pos) => pos.X >= 0 && pos.Z >= 0 && pos.Y >= 0 && pos.X < MapSizeX && pos.Z < MapSizeZ && pos.Y < MapSizeY;

        /// <summary>The default read: the solid block, or the fluid where the solid layer is empty.</summary>
        public Block GetBlock(BlockPos pos) { int id = GetBlockId(pos); return id == 0 ? GetBlock(pos, BlockLayersAccess.Fluid) : world.GetBlock(id) ?? world.GetBlock(0); }
        public Block GetBlockBelow(BlockPos pos, int distance = 1) => GetBlock(pos.DownCopy(distance));
        /// <summary>The stand-in keeps no light levels.</summary>
        public void MarkAbsorptionChanged(int oldAbsorption, int newAbsorption, BlockPos pos) { }
        public virtual Block GetBlock(BlockPos pos, int layer)
        {
            bool hasFluid = FluidIds.TryGetValue(pos, out var f);
            if (layer == BlockLayersAccess.Fluid) return hasFluid ? world.GetBlock(f) : world.GetBlock(0);
            // FluidOrSolid: the fluid where there is one, else the solid block.
            if (layer == BlockLayersAccess.FluidOrSolid && hasFluid) return world.GetBlock(f);
            return layer == BlockLayersAccess.Solid ? world.GetBlock(GetBlockId(pos)) ?? world.GetBlock(0) : GetBlock(pos);
        }
        public Block GetBlock(int x, int y, int z) => GetBlock(new BlockPos(x, y, z));
        public Block GetBlock(int blockId) => world.GetBlock(blockId);
        public Block GetBlock(AssetLocation code) => world.GetBlock(code);
        public virtual int GetBlockId(BlockPos pos) => BlockIds.TryGetValue(pos, out var id) ? id : 0;

        /// <summary>The sunlight of a block open to the sky.</summary>
        public const int SunBrightness = 24;
        /// <summary>Sunlight levels set by the host or a test; other positions get SunBrightness under open sky, else 0: an opaque block above, or a solid opaque one in place, lets no sunlight through.</summary>
        public readonly Dictionary<BlockPos, int> SunLight = new Dictionary<BlockPos, int>();
        /// <summary>Block light levels set by the host or a test (lamps); 0 elsewhere.</summary>
        public readonly Dictionary<BlockPos, int> BlockLight = new Dictionary<BlockPos, int>();

        public int GetLightLevel(int x, int y, int z, EnumLightLevelType type) => GetLightLevel(new BlockPos(x, y, z), type);
        public Vec4f GetLightRGBs(int x, int y, int z) { float l = GetLightLevel(x, y, z, EnumLightLevelType.MaxLight) / 32f; return new Vec4f(l, l, l, l); }
        public int GetLightLevel(BlockPos pos, EnumLightLevelType type)
        {
            int block = BlockLight.TryGetValue(pos, out var b) ? b : 0;
            if (type == EnumLightLevelType.OnlyBlockLight) return block;
            if (type == EnumLightLevelType.Sunbrightness) return SunBrightness;
            int sun;
            if (!SunLight.TryGetValue(pos, out sun))
            {
                sun = Opaque(pos) && (GetBlock(pos)?.MatterState ?? EnumMatterState.Solid) == EnumMatterState.Solid ? 0 : SunBrightness;
                for (int y = pos.Y + 1; sun > 0 && y < MapSizeY; y++) if (Opaque(new BlockPos(pos.X, y, pos.Z))) sun = 0;
            }
            return type == EnumLightLevelType.OnlySunLight ? sun : Math.Max(sun, block);
        }
        bool Opaque(BlockPos pos) => BlockIds.TryGetValue(pos, out var id) && (world.GetBlock(id)?.SideOpaque[BlockFacing.UP.Index] ?? true);

        /// <summary>The chunks handed out by GetChunkAtBlockPos, by chunk x, y, z.</summary>
        public readonly Dictionary<(int, int, int), ServerChunk> Chunks = new Dictionary<(int, int, int), ServerChunk>();

        /// <summary>The chunk holding pos while its column is loaded in the server's world manager; else null (always on the client).</summary>
        public IWorldChunk GetChunkAtBlockPos(BlockPos pos)
        {
            int size = Vintagestory.API.Config.GlobalConstants.ChunkSize;
            var map = (world.Api as ServerCoreAPI)?.WorldManagerImpl.GetMapChunk(pos.X >> 5, pos.Z >> 5);
            if (map == null || pos.Y < 0 || pos.Y >= MapSizeY) return null;
            var key = (pos.X >> 5, pos.Y >> 5, pos.Z >> 5);
            if (!Chunks.TryGetValue(key, out var chunk)) Chunks[key] = chunk = new ServerChunk(size, map);
            return chunk;
        }

        /// <summary>The chunk at chunk coordinates, with the block entities that stand in it.</summary>
        public virtual IWorldChunk GetChunk(int chunkX, int chunkY, int chunkZ)
        {
            int size = Vintagestory.API.Config.GlobalConstants.ChunkSize;
            var chunk = new ServerChunk(size, null);
            foreach (var be in BlockEntities)
                if (be.Key.X / size == chunkX && be.Key.Y / size == chunkY && be.Key.Z / size == chunkZ) chunk.BlockEntities[be.Key] = be.Value;
            return chunk;
        }

        public virtual void SetBlock(int blockId, BlockPos pos) => SetBlock(blockId, pos, (ItemStack)null);

        public void SetBlock(int blockId, BlockPos pos, ItemStack byItemstack)
        {
            var key = pos.Copy();
            var old = GetBlock(key);
            bool changed = old?.BlockId != blockId;
            if (blockId == 0) BlockIds.Remove(key); else BlockIds[key] = blockId;
            // A replaced or broken block hears of it once it is gone (its block entity still there), then the new one is placed.
            if (changed && old != null && old.BlockId != 0) old.OnBlockRemoved(world, key.Copy());
            if (old?.EntityClass != null && BlockEntities.ContainsKey(key)) RemoveBlockEntity(key);
            var block = world.GetBlock(blockId);
            if (changed && blockId != 0) block?.OnBlockPlaced(world, key.Copy(), byItemstack);
            else if (block?.EntityClass != null) SpawnBlockEntity(block.EntityClass, key, byItemstack);
            (world.Api as ClientCoreAPI)?.EventImpl.TriggerBlockChanged(key.Copy(), old);
        }

        public virtual void SetBlock(int blockId, BlockPos pos, int layer)
        {
            if (layer == BlockLayersAccess.Fluid) { if (blockId == 0) FluidIds.Remove(pos.Copy()); else FluidIds[pos.Copy()] = blockId; }
            else SetBlock(blockId, pos);
        }

        /// <summary>Swaps the block in place: its block entity stays and now belongs to the new block.</summary>
        public void ExchangeBlock(int blockId, BlockPos pos)
        {
            if (blockId == 0) BlockIds.Remove(pos.Copy()); else BlockIds[pos.Copy()] = blockId;
            if (BlockEntities.TryGetValue(pos, out var be)) be.Block = world.GetBlock(blockId);
        }

        public bool BreakBlock(BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            Block block = GetBlock(pos);
            if (block == null || block.BlockId == 0) return false;
            block.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
            return true;
        }

        public ItemStack[] GetBlockDropsWithToolTier(IPlayer byPlayer, int toolTier, BlockPos pos, float dropQuantityMultiplier)
        {
            Block block = GetBlock(pos);
            if (block == null || block.BlockId == 0 || block.RequiredMiningTier > toolTier) return new ItemStack[0];
            return block.GetDrops(world, pos, byPlayer, dropQuantityMultiplier) ?? new ItemStack[0];
        }

        public BlockEntity GetBlockEntity(BlockPos position) => position != null && BlockEntities.TryGetValue(position, out var be) ? be : null;
        public T GetBlockEntity<T>(BlockPos position) where T : BlockEntity => GetBlockEntity(position) as T;

        public void SpawnBlockEntity(string classname, BlockPos position, ItemStack byItemStack = null)
        {
            var be = world.ClassRegistry.CreateBlockEntity(classname);
            if (be == null) return;
            var key = position.Copy();
            be.Pos = key.Copy();
            be.CreateBehaviors(GetBlock(key), world);
            BlockEntities[key] = be;
            be.Initialize(world.Api);
            be.OnBlockPlaced(byItemStack);
        }

        /// <summary>Places a block entity made elsewhere at its own position.</summary>
        public void SpawnBlockEntity(BlockEntity be)
        {
            if (be?.Pos == null) return;
            BlockEntities[be.Pos.Copy()] = be;
        }

        public void RemoveBlockEntity(BlockPos position)
        {
            if (!BlockEntities.TryGetValue(position, out var be)) return;
            BlockEntities.Remove(position);
            be.OnBlockRemoved();
        }

        public void MarkBlockDirty(BlockPos pos, IPlayer skipPlayer = null) { }
        public void MarkBlockEntityDirty(BlockPos pos) { }
        public void MarkBlockModified(BlockPos pos, bool doRelight = true) { }

        public void TriggerNeighbourBlockUpdate(BlockPos pos)
        {
            foreach (var face in BlockFacing.ALLFACES)
            {
                var npos = pos.AddCopy(face);
                GetBlock(npos).OnNeighbourBlockChange(world, npos, pos);
            }
        }

        public int GetRainMapHeightAt(int posX, int posZ)
        {
            var ys = BlockIds.Keys.Where(p => p.X == posX && p.Z == posZ).Select(p => p.Y);
            return ys.Any() ? ys.Max() : 0;
        }

        public int GetTerrainMapheightAt(BlockPos pos) => GetRainMapHeightAt(pos.X, pos.Z);

        public int GetRainMapHeightAt(BlockPos pos) => GetRainMapHeightAt(pos.X, pos.Z);

        /// <summary>The horizontal distance to the nearest column, within the search widths, where rain reaches pos's height (or a layer above or below); 99 when there is none.</summary>
        public int GetDistanceToRainFall(BlockPos pos, int horziontalSearchWidth = 4, int verticalSearchWidth = 1)
        {
            for (int d = 0; d <= horziontalSearchWidth; d++)
                for (int dx = -d; dx <= d; dx++)
                    for (int dz = -d; dz <= d; dz++)
                        if (Math.Max(Math.Abs(dx), Math.Abs(dz)) == d && GetRainMapHeightAt(pos.X + dx, pos.Z + dz) <= pos.Y + verticalSearchWidth) return d;
            return 99;
        }

        /// <summary>The weather everywhere in this world; tests and the host set it.</summary>
        public ClimateCondition Climate = new ClimateCondition { Temperature = 15, Rainfall = 0 };
        public Vec3d WindSpeed = new Vec3d();

        public ClimateCondition GetClimateAt(BlockPos pos, EnumGetClimateMode mode = EnumGetClimateMode.NowValues, double totalDays = 0) => Climate.Clone();
        public Vec3d GetWindSpeedAt(BlockPos pos) => WindSpeed.Clone();

        public void WalkBlocks(BlockPos minPos, BlockPos maxPos, Action<Block, int, int, int> onBlock, bool centerOrder = false)
        {
            // The corners may come in any order: the walk covers the box between them.
            for (int x = Math.Min(minPos.X, maxPos.X); x <= Math.Max(minPos.X, maxPos.X); x++)
                for (int y = Math.Min(minPos.Y, maxPos.Y); y <= Math.Max(minPos.Y, maxPos.Y); y++)
                    for (int z = Math.Min(minPos.Z, maxPos.Z); z <= Math.Max(minPos.Z, maxPos.Z); z++)
                        onBlock(GetBlock(x, y, z), x, y, z);
        }
    }
}
