// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>One chunk of a column: its blocks and the column's map chunk.</summary>
    public interface IWorldChunk
    {
        IMapChunk MapChunk { get; }
        IChunkBlocks Data { get; }
        void MarkModified();
        /// <summary>The block entity at the position, if the chunk holds one.</summary>
        BlockEntity GetLocalBlockEntityAtBlockPos(Vintagestory.API.MathTools.BlockPos pos);
        /// <summary>Whether the chunk was unloaded.</summary>
        bool Disposed { get; }
        void SetModdata(string key, byte[] data) { }
        byte[] GetModdata(string key) => null;
        System.Collections.Generic.Dictionary<Vintagestory.API.MathTools.BlockPos, BlockEntity> BlockEntities { get; }
    }
}
