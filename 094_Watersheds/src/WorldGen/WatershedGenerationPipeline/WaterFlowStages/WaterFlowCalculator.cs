using System;
using Vintagestory.API.Server;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages
{
    public static class WaterFlowCalculator
    {
        const double FULL_CIRCLE = 360.0;
        const double HALF_CIRCLE = 180.0;
        const double QUARTER_CIRCLE = 90.0;

        /// <summary>
        /// Calculates the cardinal inflow from all four neighboring flow stages
        /// Uses linear interpolation based on angular proximity
        /// </summary>
        /// <typeparam name="TChunk">Small or large watershed chunk type</typeparam>
        /// <param name="neighbors">The cardinal neighbor chunks</param>
        /// <param name="flowStageIndex">Index of flow stage to fetch from neighbor chunks</param>
        /// <returns>Record containing inflow magnitudes from each cardinal direction</returns>
        public static CardinalInflow CalculateCardinalInflow<TChunk>(WaterFlowCommon.CardinalNeighbors<TChunk> neighbors, int flowStageIndex) where TChunk : WatershedChunk
        {
            // neighbors.North is to the north of our chunk (so with slope pointing south, its water will flow to us)
            // neighbors.East is to the east of our chunk (so with slope pointing west, its water will flow to us), etc.
            double inflowFromNorth = CalculateInflowFromNeighbor(neighbors.North, flowStageIndex, Coordinates.CardinalDirection.SOUTH);
            double inflowFromEast = CalculateInflowFromNeighbor(neighbors.East, flowStageIndex, Coordinates.CardinalDirection.WEST);
            double inflowFromSouth = CalculateInflowFromNeighbor(neighbors.South, flowStageIndex, Coordinates.CardinalDirection.NORTH);
            double inflowFromWest = CalculateInflowFromNeighbor(neighbors.West, flowStageIndex, Coordinates.CardinalDirection.EAST);

            // Named arguments keep the four directions matched, since the record lists them in a
            // different order from these locals.
            return new CardinalInflow(
                InflowFromSouth: inflowFromSouth,
                InflowFromWest: inflowFromWest,
                InflowFromNorth: inflowFromNorth,
                InflowFromEast: inflowFromEast
            );
        }

        /// <summary>
        /// Calculate the water flow magnitude that the chunk sample in the given direction would provide
        /// to our central sample, taking into account an angular offset. Not all of the neighbor
        /// chunk's flow will reach our chunk: the farther the neighbor is from our flow direction,
        /// the less water it will have for us.
        /// </summary>
        /// <param name="adjacentChunk">A chunk neighboring our chunk in the cardinal direction</param>
        /// <param name="flowStageIndex">The index of the flow stage, from the neighbor, that we should draw from</param>
        /// <param name="directionTowardsUs">The direction in which the adjacent chunk's water must flow to reach us</param>
        /// <returns>The amount of water flow</returns>
        public static double CalculateInflowFromNeighbor<TChunk>(TChunk adjacentChunk, int flowStageIndex, Coordinates.CardinalDirection directionTowardsUs) where TChunk : WatershedChunk
        {
            // A missing neighbour, for example at the edge of loaded data, gives no inflow instead
            // of throwing.
            var flowData = adjacentChunk?.WaterFlowData;
            if (flowData == null)
                return 0.0;

            // Cut off flow at drain chunk boundaries - stop water at ocean/river/basin chunks
            if (IsDrainChunk(adjacentChunk))
                return 0.0;

            if (!adjacentChunk.WaterFlowData.TryGetFlowStage(flowStageIndex, out var flowStage))
                return 0.0;

            // Calculate angle difference between the slope direction and the direction towards us, giving us the original flow's offset
            double slopeAngle = flowStage.Slope.DegreesAngle;
            double neighborDirectionAngle = WaterFlowCommon.GetAngleForDirection(directionTowardsUs);
            // Angles are taken in degrees, and the shortest way round the circle is used, so 350
            // and 10 are 20 apart.
            double angleDifferenceDegrees = GetAngleDifference(slopeAngle, neighborDirectionAngle);

            // We only consider the axial drain if the angle difference from the drain is within 90 degrees (i.e. the resultant of a component of the dropoff faces us
            if (angleDifferenceDegrees > QUARTER_CIRCLE)
                return 0.0;

            // Use linear interpolation for flow redistribution: reward maximally when the angles match, reward not at all when they are 90 degrees apart
            double angleCoefficient = CalculateLinearInflowCoefficient(angleDifferenceDegrees);

            // If the original slope runs along the direction of the drain, we gain the full original magnitude. Otherwise, we only gain a fraction of it.
            return Math.Max(0.0, flowStage.Magnitude * angleCoefficient);
        }

        /// <summary>
        /// Calculates a weighting coefficient for cardinal inflow using linear distribution.
        /// The most modest possible return value is 0, indicating no inflow at a difference of QUARTER_CIRCLE degrees.
        /// The most generous possible value is 1.0, indicating a maximal inflow if the two given angles are identical.
        /// </summary>
        /// <param name="angleDifference">Difference between the neighbor's slope, and the direction towards us (will be in the range (0.0, 90.0))</param>
        /// <returns>Coefficient from 0.0 to 1.0, weighting the inflow towards us</returns>
        private static double CalculateLinearInflowCoefficient(double angleDifference)
        {
            // Linear decay from 1.0 at 0° to 0.0 at 90°
            // coefficient = 1 - 2 × angleDifference / 180d

            return 1.0 - 2.0 * angleDifference / HALF_CIRCLE;
        }

        /// <summary>
        /// Calculates the angle difference between two angles, avoiding bi-directionality
        /// </summary>
        /// <param name="angle1">First angle in degrees</param>
        /// <param name="angle2">Second angle in degrees</param>
        /// <returns>The angle difference in degrees (0-180)</returns>
        private static double GetAngleDifference(double angle1, double angle2)
        {
            // Assumes both angles are in 0..360; with inputs outside that range the fold below
            // does not give the shortest difference.
            double difference = Math.Abs(angle1 - angle2);

            // Handle cases where the shortest path crosses the 0/360 boundary
            // E.g.: 350 down to 40 degrees is 50 degrees, not 310 degrees
            if (difference > HALF_CIRCLE)
            {
                difference = FULL_CIRCLE - difference;
            }

            return difference;
        }

        /// <summary>
        /// Check if a chunk is a drain chunk (river, basin, ocean, inland water)
        /// </summary>
        private static bool IsDrainChunk<TChunk>(TChunk chunk) where TChunk : WatershedChunk
        {
            // Any other chunk subtype is never treated as a drain, so its flow is always passed
            // on.
            return chunk switch
            {
                SmallWatershedChunk small => small.Type.IsDrainType(),
                LargeWatershedChunk large => large.Type.IsDrainType(),
                _ => false
            };
        }

        /// <summary>
        /// Creates the next flow stage from the previous one, adding the inflow from the four cardinal neighbors.
        /// </summary>
        /// <param name="previousFlowStage">Flow stage to model the new one after</param>
        /// <param name="iterationIndex">The iteration index for the new flow stage</param>
        /// <param name="cardinalInflow">The inflow from each of the four neighboring flow stages</param>
        /// <returns>The new FlowStage.</returns>
        public static WaterFlowCommon.FlowStage CreateNewFlowStage(WaterFlowCommon.FlowStage previousFlowStage, int iterationIndex, CardinalInflow cardinalInflow)
        {
            ArgumentNullException.ThrowIfNull(previousFlowStage, nameof(previousFlowStage));
            ArgumentNullException.ThrowIfNull(cardinalInflow, nameof(cardinalInflow));
            if (iterationIndex < 0)
                throw new ArgumentOutOfRangeException(nameof(iterationIndex), "Iteration index must be non-negative");

            // The new stage keeps the previous stage's slope (the neighbors' slope angles are not carried over),
            // so make a copy of it rather than sharing the instance.
            var slopeCopy = new Slope(previousFlowStage.Slope.Magnitude, previousFlowStage.Slope.DegreesAngle, previousFlowStage.Slope.Height);

            // Inflows are only added together, never taken away from the neighbour's own stage, so
            // magnitudes grow with each stage.
            double inflowMagnitude = cardinalInflow.InflowFromSouth +
                                     cardinalInflow.InflowFromWest +
                                     cardinalInflow.InflowFromNorth +
                                     cardinalInflow.InflowFromEast;

            double adjustedFlowStageMagnitude = previousFlowStage.Magnitude + inflowMagnitude;

            // The new stage keeps its own slope direction, whichever way the inflow came from.
            return new WaterFlowCommon.FlowStage(slopeCopy, iterationIndex, adjustedFlowStageMagnitude);
        }

        public record CardinalInflow(double InflowFromSouth, double InflowFromWest, double InflowFromNorth, double InflowFromEast);
    }
}
