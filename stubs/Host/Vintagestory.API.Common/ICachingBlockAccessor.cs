// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A block accessor that caches the chunks it read; Begin drops the cache.</summary>
    public interface ICachingBlockAccessor : IBlockAccessor
    {
        void Begin();
        /// <summary>Whether the block gets power from a neighbour; the stand-in world has no power network.</summary>
        bool IsBlockIndirectlyPowered(Vintagestory.API.MathTools.BlockPos pos) => false;
        /// <summary>Releases the cache; the stand-in keeps none.</summary>
        void Dispose() { }
    }
}
