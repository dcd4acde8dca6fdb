// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>A mesh; the stand-in renders nothing, so it holds no geometry.</summary>
    public class MeshData
    {
        public MeshData(bool initialiseArrays = true) { }
    }
}
