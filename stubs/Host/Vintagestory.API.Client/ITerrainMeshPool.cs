// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public interface ITerrainMeshPool
    {
        void AddMeshData(MeshData data, int lodLevel = 1);
        /// <summary>Adds the mesh transformed by the 4x4 matrix.</summary>
        void AddMeshData(MeshData data, float[] tfMatrix, int lodLevel = 1) => AddMeshData(data?.Clone().MatrixTransform(tfMatrix), lodLevel);
    }
}
