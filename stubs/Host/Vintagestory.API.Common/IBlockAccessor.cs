// Stand-in for the host game's API.
using System;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public interface IBlockAccessor
    {
        /// <summary>The solid block at the position (the stand-in has one layer, so the block there).</summary>
        Block GetMostSolidBlock(BlockPos pos) => GetBlock(pos);
        /// <summary>Breaks the decor on that side of the block; the stand-in keeps no decor, so there is none to break.</summary>
        bool BreakDecor(BlockPos pos, BlockFacing side = null) => false;
        int MapSizeX { get; }
        int MapSizeY { get; }
        int MapSizeZ { get; }
        bool IsValidPos(BlockPos pos);
        Block GetBlock(BlockPos pos);
        /// <summary>The block dy above pos.</summary>
        Block GetBlockAbove(BlockPos pos, int dy = 1) => GetBlock(pos.UpCopy(dy));
        /// <summary>The block the given distance below the position.</summary>
        Block GetBlockBelow(BlockPos pos, int distance = 1);
        /// <summary>Tells the lighting that the block's light absorption changed.</summary>
        void MarkAbsorptionChanged(int oldAbsorption, int newAbsorption, BlockPos pos);
        Block GetBlock(BlockPos pos, int layer);
        Block GetBlock(int x, int y, int z);
        Block GetBlock(int x, int y, int z, int layer) => GetBlock(new BlockPos(x, y, z), layer);
        /// <summary>The block as stored, without resolving layers.</summary>
        Block GetBlockRaw(int x, int y, int z, int layer = BlockLayersAccess.Default) => GetBlock(new BlockPos(x, y, z), layer);
        /// <summary>Whether the block there is solid on the given side.</summary>
        bool IsSideSolid(int x, int y, int z, BlockFacing facing) => GetBlock(x, y, z).SideSolid[facing.Index];
        /// <summary>The width and length of a map region in blocks.</summary>
        int RegionSize => 512;
        Block GetBlock(int blockId);
        Block GetBlock(AssetLocation code);
        int GetBlockId(BlockPos pos);
        int GetLightLevel(BlockPos pos, EnumLightLevelType type);
        int GetLightLevel(int x, int y, int z, EnumLightLevelType type);
        /// <summary>Block and sun light at the position as rgb plus sun brightness, each 0..1.</summary>
        Vintagestory.API.MathTools.Vec4f GetLightRGBs(int x, int y, int z);
        IWorldChunk GetChunkAtBlockPos(BlockPos pos);
        IWorldChunk GetChunk(int chunkX, int chunkY, int chunkZ);
        void SetBlock(int blockId, BlockPos pos);
        void SetBlock(int blockId, BlockPos pos, ItemStack byItemstack);
        void SetBlock(int blockId, BlockPos pos, int layer);
        void ExchangeBlock(int blockId, BlockPos pos);
        /// <summary>Takes away the light a block gave off (the stand-in keeps no light map).</summary>
        void RemoveBlockLight(byte[] oldLightHsv, BlockPos pos) { }
        /// <summary>Breaks the block as a player would (its drops fall); false when the position held air.</summary>
        bool BreakBlock(BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1);
        /// <summary>The drops of the block at pos for a tool of the given mining tier: none when the block needs a higher tier.</summary>
        ItemStack[] GetBlockDropsWithToolTier(IPlayer byPlayer, int toolTier, BlockPos pos, float dropQuantityMultiplier);
        BlockEntity GetBlockEntity(BlockPos position);
        T GetBlockEntity<T>(BlockPos position) where T : BlockEntity;
        void SpawnBlockEntity(string classname, BlockPos position, ItemStack byItemStack = null);
        /// <summary>Places a block entity made elsewhere at its own position.</summary>
        void SpawnBlockEntity(BlockEntity be) { }
        void RemoveBlockEntity(BlockPos position);
        void MarkBlockDirty(BlockPos pos, IPlayer skipPlayer = null);
        void MarkBlockEntityDirty(BlockPos pos);
        void MarkBlockModified(BlockPos pos, bool doRelight = true);
        void TriggerNeighbourBlockUpdate(BlockPos pos);
        int GetRainMapHeightAt(int posX, int posZ);
        int GetRainMapHeightAt(BlockPos pos);
        int GetDistanceToRainFall(BlockPos pos, int horziontalSearchWidth = 4, int verticalSearchWidth = 1);
        ClimateCondition GetClimateAt(BlockPos pos, EnumGetClimateMode mode = EnumGetClimateMode.NowValues, double totalDays = 0);
        Vec3d GetWindSpeedAt(BlockPos pos);
        int GetTerrainMapheightAt(BlockPos pos);
        void WalkBlocks(BlockPos minPos, BlockPos maxPos, Action<Block, int, int, int> onBlock, bool centerOrder = false);
    }
}
