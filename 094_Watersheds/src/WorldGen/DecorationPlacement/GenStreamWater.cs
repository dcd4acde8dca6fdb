/*
 * Records the stream water positions of each newly generated chunk column in mod data so that
 * GenStreamFish can read them back. During the vegetation pass it brings the small watershed chunk
 * to SmallFinalPreparation and drains its stream water tracker. It keeps only positions whose
 * block is still liquid and serializes them as a StreamWaterChunkData under the
 * "watersheds:streamwater" key of the column's first chunk.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.ServerMods;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.Water;
namespace Watersheds.WorldGen.DecorationPlacement
{
    public class GenStreamWater : ModStdWorldGen
    {
        private ICoreServerAPI api = null!;
        private IWorldGenBlockAccessor blockAccessor = null!;

        public override double ExecuteOrder()
        {
            // 0.55 places this before the bed layer (0.61) and fish (0.67) systems in mod-system
            // order.
            return 0.55;
        }

        public override bool ShouldLoad(EnumAppSide side)
        {
            return side == EnumAppSide.Server;
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            this.api = api;
            if (WatershedsMod.DISABLE_WATERSHED_MODEL)
                return;

            if (TerraGenConfig.DoDecorationPass)
            {
                // No initialisation work is needed here; only the column and accessor handlers
                // matter.
                api.Event.InitWorldGenerator(() => { }, "standard");
                api.Event.ChunkColumnGeneration(this.OnChunkColumnGen, EnumWorldGenPass.Vegetation, "standard");
                api.Event.GetWorldgenBlockAccessor(chunkProvider =>
                {
                    blockAccessor = chunkProvider.GetBlockAccessor(true);
                });
            }
        }

        private void OnChunkColumnGen(IChunkColumnGenerateRequest request)
        {
            // Check if the mod is available
            var watershedMod = WatershedsMod.Instance;
            if (watershedMod is null)
            {
                return;
            }

            int requestChunkX = request.ChunkX;
            int requestChunkZ = request.ChunkZ;
            
            SmallWatershedChunk? worldGenChunkData = watershedMod.watershedGeneration.EnsureSmallChunkAtStage(requestChunkX, requestChunkZ, GenerationStage.SmallFinalPreparation);

            // Missing or empty watershed data writes no mod data, and GenStreamFish then spawns no
            // fish for the column.
            if (worldGenChunkData == null || worldGenChunkData.streamWaterPositionTracker.IsEmpty)
            {
                return;
            }

            blockAccessor.BeginColumn();

            var entries = new List<StreamWaterEntry>(32);
            while (worldGenChunkData.streamWaterPositionTracker.TryGetNext(out StreamWaterBlockInfo result))
            {
                int worldX = requestChunkX * 32 + result.LocalPositionInChunk.X;
                // Tracker Y is local to its vertical chunk, so the world Y is ChunkY * 32 plus the
                // local Y; X and Z stay chunk-local in the stored entry.
                int worldY = result.ChunkY * 32 + result.LocalPositionInChunk.Y;
                int worldZ = requestChunkZ * 32 + result.LocalPositionInChunk.Z;

                // Re-check actual block at time of chunk save - stream motion may have
                // removed water since the position was recorded.
                Block block = blockAccessor.GetBlock(new BlockPos(worldX, worldY, worldZ), 2);
                // Positions whose block, read at layer 2, is missing or not liquid are dropped.
                if (block is null) continue;
                if (!block.IsLiquid()) continue;

                // Local X and Z fit in a byte (0-31); the push vector is narrowed to floats and
                // stored with the width factor that GenStreamFish uses for spawn chance.
                entries.Add(new StreamWaterEntry((byte)result.LocalPositionInChunk.X, worldY, (byte)result.LocalPositionInChunk.Z, (float)result.PushVector.X, (float)result.PushVector.Y, (float)result.PushVector.Z, result.WidthFactor));
            }

            if (entries.Count > 0)
            {
                var dataToSave = new StreamWaterChunkData(entries);
                // Stored on Chunks[0], the same chunk and key that GenStreamFish reads.
                request.Chunks[0].SetModdata("watersheds:streamwater", SerializerUtil.Serialize(dataToSave));
            }
        }
    }
}
