/*
 * Collects stream bank blocks column by column during terrain generation. They are handed out one
 * at a time through a thread-safe first-in, first-out queue.
 */
using System.Collections.Concurrent;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Watersheds.WorldGen.Terrain;

namespace Watersheds.WorldGen.Water;

public class StreamBankBlockTracker
{
    private readonly ConcurrentQueue<StreamBankBlockInfo> streamBankBlocks = new ConcurrentQueue<StreamBankBlockInfo>();

    public void AddStreamBankBlocksFromColumn(WatershedsGenTerra.BlockColumnWaterInfo waterInfo, int surfaceHeight)
    {
        // Columns with no bank weight add nothing.
        if (waterInfo.StreamSample.bankAlpha <= 0.0f) return;

        float bankAlpha = waterInfo.StreamSample.bankAlpha;
        // The depth grows from 1 to 5 blocks with bankAlpha and rounds up. For example, alpha 0.5
        // gives 3, and alpha 0.1 gives 1.4, which rounds to 2.
        int carveDepth = (int)Math.Ceiling(GameMath.Lerp(
            1f,
            5f,
            bankAlpha));

        // Enqueues that many blocks from the surface downward, each with its world and in-chunk
        // position, and stops before y reaches 0.
        for (int y = surfaceHeight; y > surfaceHeight - carveDepth && y > 0; y--)
            streamBankBlocks.Enqueue(new StreamBankBlockInfo(
                new BlockPos(
                    waterInfo.WorldCoordinate.X,
                    y,
                    waterInfo.WorldCoordinate.Z),
                new BlockPos(
                    waterInfo.BlockColumnInChunkCoordinate.X,
                    y,
                    waterInfo.BlockColumnInChunkCoordinate.Z),
                bankAlpha,
                waterInfo.StreamSample.streamMouthFade));
    }

    public bool TryGetNextStreamBankBlock(out StreamBankBlockInfo blockInfo)
    {
        return streamBankBlocks.TryDequeue(out blockInfo);
    }
}
