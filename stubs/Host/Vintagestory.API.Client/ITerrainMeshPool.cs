// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public interface ITerrainMeshPool
    {
        void AddMeshData(MeshData data, int lodLevel = 1);
    }
}
