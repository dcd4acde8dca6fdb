/*
 * Adapts the generic main-stream conflict analysis to large-scale chunks by routing each abstract
 * hook to large chunk storage or to fields of a large StreamSystem. The overrides only look up,
 * read or write. They return the stored chunk for a coordinate, the stream system draining at a
 * coordinate, a chunk's potential final main-stream path and a stream's ordered main-stream
 * coordinates. They also read and write the conflict dictionary and the stronger-stream chain
 * depth kept on each stream.
 */
using System.Collections.Generic;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Storage;
using Watersheds.WorldGen.Storage.ProtoBufContainers;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.MainStreamValidationStages.Large
{
    public class LargeMainStreamConflictAnalyzer : MainStreamConflictAnalyzer<LargeChunkMapCoordinate, LargeWatershedChunk, StreamSystem<LargeChunkMapCoordinate>, MainStreamChunkCoordinatesContainer<LargeChunkMapCoordinate>>
    {
        public LargeMainStreamConflictAnalyzer(WatershedGeneration watershedGeneration, System.Diagnostics.Stopwatch? stopwatch = null) : base(watershedGeneration, stopwatch)
        {
        }

        protected override FindOrGenerateChunkResult FindOrGenerateChunk(LargeChunkMapCoordinate coordinate, out LargeWatershedChunk? chunk)
        {
            // Only existing chunks are looked up and nothing is generated, so a chunk absent from
            // storage is reported as OutOfBounds, never as Failure.
            chunk = watershedGeneration.chunkStorage.GetLarge((coordinate.X, coordinate.Z));
            if (chunk == null)
            {
                return FindOrGenerateChunkResult.OutOfBounds;
            }
            return FindOrGenerateChunkResult.Found;
        }

        protected override StreamSystem<LargeChunkMapCoordinate>? GetStreamSystem(LargeChunkMapCoordinate drainCoordinate)
        {
            return watershedGeneration.chunkStorage.GetLargeStreamSystem(drainCoordinate);
        }

        protected override ConcurrentHashSet<LargeChunkMapCoordinate>? GetPotentialMainStreamPath(LargeWatershedChunk chunk)
        {
            // Yields null when the chunk has no pathing data, no potential path, or an unset path
            // value, so callers must handle null as well as an empty set.
            return chunk.LargeMainStreamPathingData?.PotentialFinalMainStreamPath?.Value;
        }

        protected override MainStreamChunkCoordinatesContainer<LargeChunkMapCoordinate>? GetMainStreamContainer(StreamSystem<LargeChunkMapCoordinate> stream)
        {
            return stream.MainStreamChunkCoordinatesContainer;
        }

        protected override IReadOnlyList<LargeChunkMapCoordinate>? GetOrderedCoordinates(MainStreamChunkCoordinatesContainer<LargeChunkMapCoordinate> container)
        {
            return container.GetOrderedCoordinates();
        }

        protected override int GetContainerCount(MainStreamChunkCoordinatesContainer<LargeChunkMapCoordinate> container)
        {
            return container.Count;
        }

        protected override Dictionary<StreamSystem<LargeChunkMapCoordinate>, LargeChunkMapCoordinate>? GetConflictingStreams(StreamSystem<LargeChunkMapCoordinate> stream)
        {
            return stream.ConflictingStreams;
        }

        protected override void SetConflictingStreams(StreamSystem<LargeChunkMapCoordinate> stream, Dictionary<StreamSystem<LargeChunkMapCoordinate>, LargeChunkMapCoordinate> conflicts)
        {
            // Replaces the stream's whole conflict dictionary with the one given rather than
            // merging into it.
            stream.ConflictingStreams = conflicts;
        }

        protected override LargeChunkMapCoordinate GetDrainCoordinate(StreamSystem<LargeChunkMapCoordinate> stream)
        {
            return stream.DrainCoordinate;
        }

        protected override double GetTotalFlow(StreamSystem<LargeChunkMapCoordinate> stream)
        {
            return stream.TotalFlow;
        }

        protected override int GetStrongerStreamChainDepth(StreamSystem<LargeChunkMapCoordinate> stream)
        {
            return stream.StrongerStreamChainDepth;
        }

        protected override void SetStrongerStreamChainDepth(StreamSystem<LargeChunkMapCoordinate> stream, int depth)
        {
            // The depth is written onto the stream object itself, so a later
            // GetStrongerStreamChainDepth on the same stream reads this value.
            stream.StrongerStreamChainDepth = depth;
        }
    }
}
