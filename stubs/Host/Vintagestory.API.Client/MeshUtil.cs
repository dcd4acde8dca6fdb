// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public static class MeshUtil
    {
        /// <summary>Removes the wind-sway bits from every vertex flag.</summary>
        public static void ClearWindFlags(MeshData mesh) => mesh?.ClearWindFlags();
    }
}
