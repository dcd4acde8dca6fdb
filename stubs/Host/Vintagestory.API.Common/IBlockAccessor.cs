// Stand-in for the host game's API.
using System;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public interface IBlockAccessor
    {
        /// <summary>The solid block at the position (the stand-in has one layer, so the block there).</summary>
        Block GetMostSolidBlock(BlockPos pos) => GetBlock(pos);
        int MapSizeX { get; }
        int MapSizeY { get; }
        int MapSizeZ { get; }
        bool IsValidPos(BlockPos pos);
        Block GetBlock(BlockPos pos);
        /// <summary>The block the given distance below the position.</summary>
        Block GetBlockBelow(BlockPos pos, int distance = 1);
        /// <summary>Tells the lighting that the block's light absorption changed.</summary>
        void MarkAbsorptionChanged(int oldAbsorption, int newAbsorption, BlockPos pos);
        Block GetBlock(BlockPos pos, int layer);
        Block GetBlock(int x, int y, int z);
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
        void BreakBlock(BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1);
        BlockEntity GetBlockEntity(BlockPos position);
        T GetBlockEntity<T>(BlockPos position) where T : BlockEntity;
        void SpawnBlockEntity(string classname, BlockPos position, ItemStack byItemStack = null);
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
