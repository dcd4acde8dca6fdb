// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>The block ids of one chunk, indexed by ((y * size) + z) * size + x; fluids in their own layer.</summary>
    public interface IChunkBlocks
    {
        int this[int index3d] { get; set; }
        int GetFluid(int index3d);
        void SetBlockAir(int index3d);
    }
}
