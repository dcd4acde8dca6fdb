using HarmonyLib;
using Vintagestory.API.Server;
using Vintagestory.Server;

namespace Watersheds.Patches;

/// <summary>
/// Postfix on <c>ChunkServerThread.addChunkColumnRequest</c>.
///
/// When a column request was actually enqueued (<c>__result == true</c>) and asks for generation up to the
/// selected world-gen pass, a watershed prefetch is queued for that column so its data is ready before
/// generation reaches it.
/// </summary>
[HarmonyPatch(typeof(ChunkServerThread), "addChunkColumnRequest", new System.Type[] { typeof(ChunkColumnLoadRequest) })]
public static class AddChunkColumnRequestPrefetchPatch
{
    // Runs after the game's own method, so __result tells whether the request was actually
    // enqueued.
    public static void Postfix(Vintagestory.Server.ChunkColumnLoadRequest chunkRequest, bool __result)
    {
        // Bail if the request was rejected — no work to do.
        if (!__result) return;

        if (chunkRequest == null) return;

        // Only requests that ask for full generation get a prefetch; partial-pass requests are
        // skipped.
        if (chunkRequest.GenerateUntilPass != EnumWorldGenPass.Done)
        {
            return;
        }

        // With the watershed model or maps disabled there is no data to prefetch.
        if (WatershedsMod.DISABLE_WATERSHED_MODEL || WatershedsMod.DISABLE_MAPS)
        {
            return;
        }

        // Fire-and-forget; deduplication is left to TryQueuePrefetch.
        WatershedsMod.Instance?.watershedGeneration?.TryQueuePrefetch(chunkRequest.ChunkX, chunkRequest.ChunkZ);
    }
}
