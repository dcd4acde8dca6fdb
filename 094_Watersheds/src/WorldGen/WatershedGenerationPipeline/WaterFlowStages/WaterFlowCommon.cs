/*
 * Holds the types and helpers that the small and large flow paths share. It loads the four
 * cardinal neighbours and defines the serialisable FlowStage record that each iteration stores,
 * plus the result codes of an iteration. It also sets the rule for which neighbour work unit a
 * flow iteration waits on and checks whether a chunk has reached a given stage index.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using ProtoBuf;
using Vintagestory.API.Common;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Storage;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages
{
    public static class WaterFlowCommon
    {
        /// <summary>The two flow stages every chunk holds before the flow iterations (which start at 2).</summary>
        public enum FlowingIndex { TerrainSampled = 0, DrainPressure = 1 }


        /// <summary>
        /// Angles start at West = 0 and go in 90-degree steps through North, East and South; any
        /// other enum value throws ArgumentException.
        /// </summary>
        public static double GetAngleForDirection(CardinalDirection direction)
        {
            return direction switch
            {
                CardinalDirection.WEST => 0,
                CardinalDirection.NORTH => 90,
                CardinalDirection.EAST => 180,
                CardinalDirection.SOUTH => 270,
                _ => throw new ArgumentException($"Invalid cardinal direction: {direction}")
            };
        }

        public static CardinalNeighbors<SmallWatershedChunk> LoadSmallNeighbors(SmallChunkMapCoordinate coordinate, WatershedChunkStorage storage)
        {

            return new CardinalNeighbors<SmallWatershedChunk>
            {
                North = storage.GetSmall((coordinate.X, coordinate.Z - 1)),
                East = storage.GetSmall((coordinate.X + 1, coordinate.Z)),
                South = storage.GetSmall((coordinate.X, coordinate.Z + 1)),
                West = storage.GetSmall((coordinate.X - 1, coordinate.Z))
            };
        }

        public static CardinalNeighbors<LargeWatershedChunk> LoadLargeNeighbors(LargeChunkMapCoordinate coordinate, WatershedChunkStorage storage)
        {
            return new CardinalNeighbors<LargeWatershedChunk>
            {
                North = storage.GetLarge((coordinate.X, coordinate.Z - 1)),
                East = storage.GetLarge((coordinate.X + 1, coordinate.Z)),
                South = storage.GetLarge((coordinate.X, coordinate.Z + 1)),
                West = storage.GetLarge((coordinate.X - 1, coordinate.Z))
            };
        }

        public enum IterateFlowResult
        {
            FlowIterated,
            Failure,
            OutOfBounds,
            IsDrain
        }


        // Extended stage type for the water flow algorithm that contains the calculated slope at this point
        [ProtoContract]
        public record FlowStage
        {
            /// <summary>
            /// Parameterless constructor that protobuf-net can use when reading stored stages;
            /// field 1 then replaces the stamped Version with the stored value.
            /// </summary>
            internal FlowStage()
            {
                Version = 5; //CURRENT VERSION, update if FlowStage structure changes. Next time add 1 do Version from past time Version.
            }

            /// <summary>
            /// The ProtoMember numbers identify fields in stored data, so changing them breaks the
            /// reading of stages saved earlier.
            /// </summary>
            [ProtoMember(1)]
            public int Version { get; set; }
            [ProtoMember(2)]
            public Slope Slope { get; init; }
            [ProtoMember(3)]
            public int Stage { get; init; }
            [ProtoMember(4)]
            public double Magnitude { get; init; }

            public FlowStage(Slope slope, int stage, double magnitude)
            {
                Version = 5; //CURRENT VERSION, update if FlowStage structure changes. Next time add 1 do Version from past time Version.
                Slope = slope;
                Stage = stage;
                Magnitude = magnitude;
            }
        }

        public class CardinalNeighbors<TChunk> where TChunk : WatershedChunk
        {
            public TChunk North { get; init; }
            public TChunk East { get; init; }
            public TChunk South { get; init; }
            public TChunk West { get; init; }

            /// <summary>
            /// Any value outside the four cardinal directions throws.
            /// </summary>
            public TChunk GetNeighbor(CardinalDirection direction)
            {
                return direction switch
                {
                    CardinalDirection.NORTH => North,
                    CardinalDirection.EAST => East,
                    CardinalDirection.SOUTH => South,
                    CardinalDirection.WEST => West,
                    _ => throw new ArgumentException($"Invalid direction: {direction}")
                };
            }
        }

        public static class WaterFlowExecutorHelper
        {
            /// <summary>
            /// The first flow work unit waits on the neighbours' drain-pressure unit, and any later
            /// unit waits on the one just before it; for example, base + 3 waits on base + 2.
            /// </summary>
            public static int GetRequiredNeighborWorkUnit(int targetWorkUnit, int baseWorkUnit, int drainPressureWorkUnit)
            {
                return targetWorkUnit == baseWorkUnit
                    ? drainPressureWorkUnit
                    : targetWorkUnit - 1;
            }
        }

        public static bool HasIterationCompleted<TChunk>(TChunk chunk, int flowStageIndexGoal) where TChunk : WatershedChunk
        {
            ArgumentNullException.ThrowIfNull(chunk, nameof(chunk));
            // A chunk with no flow data counts as not completed rather than throwing.
            if (chunk.WaterFlowData == null) return false;
            // Reaching or passing the index counts: a chunk at iteration 5 counts as having
            // completed every goal from 0 to 5.
            return chunk.WaterFlowData.CurrentFlowStageIterationIndex >= flowStageIndexGoal;
        }
    }
}
