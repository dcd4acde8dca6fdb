// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>One chunk of a column: its blocks and the column's map chunk.</summary>
    public interface IWorldChunk
    {
        IMapChunk MapChunk { get; }
        IChunkBlocks Data { get; }
        void MarkModified();
    }
}
