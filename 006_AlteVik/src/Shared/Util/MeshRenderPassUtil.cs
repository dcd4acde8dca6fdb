/*
 * Rewrites a mesh's per-face render passes so that faces on the liquid pass use the transparent
 * pass, while any flag bits above the pass value are kept.
 */
using Vintagestory.API.Client;

namespace AlteVik.Shared.Util;

public static class MeshRenderPassUtil
{
    /// <summary>
    /// The low ten bits hold the render pass. Higher bits carry extra flags that must survive the
    /// rewrite.
    /// </summary>
    private const short RenderPassMask = 0b11_1111_1111;

    public static void NormalizeLiquidPassToTransparent(MeshData? mesh)
    {
        var passes = mesh?.RenderPassesAndExtraBits;
        if (passes == null)
        {
            return;
        }

        const short liquidPass = (short)EnumChunkRenderPass.Liquid;
        const short transparentPass = (short)EnumChunkRenderPass.Transparent;

        // Only the first RenderPassCount entries are in use, so any entries beyond that are left
        // alone.
        for (var i = 0; i < mesh!.RenderPassCount; i++)
        {
            var pass = passes[i];
            if ((pass & RenderPassMask) != liquidPass)
            {
                continue;
            }

            var extraBits = (short)(pass & ~RenderPassMask);
            passes[i] = (short)(extraBits | transparentPass);
        }
    }
}
