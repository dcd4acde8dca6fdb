// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>The block ids of one chunk, indexed by ((y * size) + z) * size + x; fluids in their own layer.</summary>
    public interface IChunkBlocks
    {
        int this[int index3d] { get; set; }
        int GetFluid(int index3d);
        void SetBlockAir(int index3d);
        int GetBlockIdUnsafe(int index3d) => this[index3d];
        void SetBlockUnsafe(int index3d, int value) => this[index3d] = value;
        void SetFluid(int index3d, int value) { }
        /// <summary>Fills whole horizontal layers from y: sizeX by sizeZ columns each.</summary>
        void SetBlockBulk(int index3d, int sizeX, int sizeZ, int value) { for (int i = 0; i < sizeX * sizeZ; i++) this[index3d + i] = value; }
    }
}
