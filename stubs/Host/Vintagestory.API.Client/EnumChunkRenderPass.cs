// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>The pass a face of the chunk mesh is drawn in.</summary>
    public enum EnumChunkRenderPass { Opaque, OpaqueNoCull, BlendNoCull, Transparent, Liquid, TopSoil, Meta }
}
