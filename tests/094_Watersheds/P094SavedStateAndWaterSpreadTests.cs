/*
 * Checks two pieces of the watersheds mod through a test host started with the small stream model
 * config. One test checks that a large chunk's generation state, with every checked field at zero
 * or false, survives a serialize and deserialize round trip. The other fills a chunk's layer with
 * full water and checks that water handed in from the western neighbour spreads over it, losing
 * one level per block.
 */
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.Common;
using Watersheds;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.Water;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;
using Xunit;

namespace Tests.P094
{
    [Collection("P094")]
    public class P094SavedStateAndWaterSpreadTests
    {
        [Fact]
        public void GenerationStateSavedAtZeroOrFalseLoadsBackAsSaved()
        {
            using var host = TestHost.Start(typeof(WatershedsMod), "094_Watersheds", P094StreamWorldTests.SmallStreamModel);
            // Builds each object through its non-public parameterless constructor, so state types
            // that have no public constructor can still be filled in directly.
            T New<T>() => (T)Activator.CreateInstance(typeof(T), true);

            // A large chunk that finished its first work unit, with a drain stream one chain deep that
            // was overridden by a larger stream, pathing at its first iteration, and tributaries past
            // free side selection.
            var stream = New<StreamSystem<LargeChunkMapCoordinate>>();
            stream.StrongerStreamChainDepth = 0;
            stream.Validation.Status = StreamSystem<LargeChunkMapCoordinate>.ValidToGenerate.OverrideType.ByLargerStream;
            var pathing = New<MainStreamPathingData<LargeChunkMapCoordinate>>();
            pathing.CurrentPathingIterationIndex = 0;
            pathing.DrainChunkStream = stream;
            var chunk = New<LargeWatershedChunk>();
            chunk.SkipToWorkUnit(WorkUnitDefinitions.LARGE_SLOPE_SAMPLE, null);
            chunk.LargeMainStreamPathingData = pathing;
            chunk.TributaryStreamStageData = New<TributaryStreamStageData>();
            chunk.TributaryStreamStageData.UseFreeSideSelection = false;

            // Every field checked below holds zero or false. A round trip through SerializerUtil
            // that put back a constructor default in place of the saved value would fail one of
            // these asserts.
            var loaded = SerializerUtil.Deserialize<LargeWatershedChunk>(SerializerUtil.Serialize(chunk));
            Assert.Equal(0, loaded.CompletedWorkUnit);
            Assert.Equal(0, loaded.LargeMainStreamPathingData.CurrentPathingIterationIndex);
            Assert.False(loaded.TributaryStreamStageData.UseFreeSideSelection);
            Assert.Equal(0, loaded.LargeMainStreamPathingData.DrainChunkStream.StrongerStreamChainDepth);
            Assert.Equal(StreamSystem<LargeChunkMapCoordinate>.ValidToGenerate.OverrideType.ByLargerStream, loaded.LargeMainStreamPathingData.DrainChunkStream.Validation.Status);
        }

        [Fact]
        public void WaterSpreadIntoAChunkFallsOneLevelPerBlockAcrossOpenWater()
        {
            using var host = TestHost.Start(typeof(WatershedsMod), "094_Watersheds", P094StreamWorldTests.SmallStreamModel);
            var world = host.Server.WorldImpl;
            // Registers a block for each flow direction and still water at every level from 1 to
            // 7, so the spreading code can look up a block for any level it writes.
            foreach (var dir in new[] { "n", "e", "s", "w", "still" })
                for (int level = 1; level <= 7; level++)
                    world.AddBlock(new Block { Code = new AssetLocation("game", $"water-{dir}-{level}"), LiquidCode = "water", LiquidLevel = level });
            var full = world.GetBlock(new AssetLocation("game", "water-still-7"));
            // Chunk column 3, 3: full water at Y 99, open air above it.
            var accessor = host.Server.EventImpl.WorldgenBlockAccessor;
            // Eight 32-block chunks cover Y 0 to 255 for column 3, 3, which spans X and Z 96 to
            // 127 in world blocks.
            accessor.Columns[(3, 3)] = new ChunkColumnGenerateRequest { Chunks = Enumerable.Range(0, 8).Select(_ => (IServerChunk)new ServerChunk(32, new MapChunk())).ToArray(), ChunkX = 3, ChunkZ = 3 };
            for (int x = 96; x < 128; x++)
                for (int z = 96; z < 128; z++)
                    accessor.SetBlock(full.BlockId, new BlockPos(x, 99, z), BlockLayersAccess.Fluid);

            // Water deferred by the chunk to the west arrives on this chunk's west edge at level 2 by a
            // detour, then at level 6.
            var spreading = new CrossChunkWaterSpreadingSystem(host.Server);
            // X 96 is 3 * 32, the first block of chunk 3, so the source sits on the chunk's west
            // edge.
            var source = new BlockPos(96, 100, 110);
            spreading.AddPendingSpread(3, 3, new WaterSpreadPosition(source, 2, 3));
            spreading.AddPendingSpread(3, 3, new WaterSpreadPosition(source, 6, 3));
            // Both pending entries were queued for this column and share one source, and they are
            // handled together here. The asserts expect the level 6 pattern, so the earlier level
            // 2 arrival must not cap it.
            spreading.ProcessPendingSpreads(3, 3, accessor);

            for (int x = 96; x < 102; x++)
                for (int z = 105; z <= 115; z++)
                {
                    // X never lies west of the source, so no Abs is needed there. For example,
                    // (99, 112) gives 3 + 2 = 5 and expects level 1, (101, 111) gives 6 and
                    // expects no water, and the source itself keeps level 6.
                    int distance = x - source.X + Math.Abs(z - source.Z);
                    var fluid = accessor.GetBlock(new BlockPos(x, 100, z), BlockLayersAccess.Fluid);
                    Assert.Equal(distance < 6 ? 6 - distance : 0, fluid.LiquidLevel);
                }
        }
    }
}
