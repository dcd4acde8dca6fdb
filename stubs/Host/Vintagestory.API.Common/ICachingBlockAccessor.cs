// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A block accessor that caches the chunks it read; Begin drops the cache.</summary>
    public interface ICachingBlockAccessor : IBlockAccessor
    {
        void Begin();
    }
}
