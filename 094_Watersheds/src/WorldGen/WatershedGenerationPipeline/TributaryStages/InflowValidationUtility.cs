using System;
using Watersheds.Config;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.TributaryStages
{
    public static class InflowValidationUtility
    {
        /// <summary>
        /// True when the adjacent chunk may feed a stream into the current chunk from the given
        /// direction; both chunks need a final flow stage.
        /// </summary>
        public static bool IsValidInflowChunk(SmallWatershedChunk adjacentChunk, SmallWatershedChunk currentChunk, int angleTowardsCurrentChunksDirection)
        {
            // Blocking chunks (ocean, large rivers) cannot contribute tributary inflow
            if (adjacentChunk.Type.IsBlockingType()) return false;
            
            // A missing slope sample does not block inflow; only an explicit rough-terrain flag
            // does.
            if (adjacentChunk.SlopeSampleData?.IsTerrainTooRoughForStreams == true) return false;
            
            var adjFlow = adjacentChunk.WaterFlowData?.CurrentLastFlowStage;
            var curFlow = currentChunk.WaterFlowData?.CurrentLastFlowStage;
            
            // A chunk that never produced a flow stage can neither send nor receive.
            if (adjFlow == null || curFlow == null) return false;
            
            // Verify downhill tendency
            // Use a 2-chunk difference to prevent "mutual" flows in the flat/tip regions
            if (adjFlow.Slope.Height <= curFlow.Slope.Height - 2) return false;
            
            return IsInflowValidBasedOnCombinedVectors(adjFlow, curFlow, angleTowardsCurrentChunksDirection);
        }

        /// <summary>
        /// Large-chunk twin of the small check with the same rules and thresholds.
        /// </summary>
        public static bool IsValidInflowChunk(LargeWatershedChunk adjacentChunk, LargeWatershedChunk currentChunk, int angleTowardsCurrentChunksDirection)
        {
            // Blocking chunks (ocean, large rivers) cannot contribute tributary inflow
            if (adjacentChunk.Type.IsBlockingType()) return false;

            if (adjacentChunk.SlopeSampleData?.IsTerrainTooRoughForStreams == true)
                return false;

            var adjFlow = adjacentChunk.WaterFlowData?.CurrentLastFlowStage;
            var curFlow = currentChunk.WaterFlowData?.CurrentLastFlowStage;
            if (adjFlow == null || curFlow == null) return false;

            // Verify downhill tendency
            if (adjFlow.Slope.Height <= curFlow.Slope.Height - 2) return false;

            return IsInflowValidBasedOnCombinedVectors(adjFlow, curFlow, angleTowardsCurrentChunksDirection);
        }

        /// <summary>
        /// Accepts when the adjacent slope, alone and combined with the current chunk's flow,
        /// points within 91 degrees of the direction toward the current chunk.
        /// </summary>
        private static bool IsInflowValidBasedOnCombinedVectors(
            WaterFlowCommon.FlowStage adjacentChunkFinalFlowStage,
            WaterFlowCommon.FlowStage currentChunkFinalFlowStage,
            int angleTowardsCurrentChunksDirection)
        {
            // Low-slope bypass
            if (adjacentChunkFinalFlowStage.Slope.Magnitude < WatershedsConfigAccess.MINIMUM_SLOPE_MAGNITUDE_FOR_DIRECTIONAL_INFLOW)
                return true;

            // A 91-degree limit instead of 90 keeps exactly perpendicular slopes accepted despite
            // rounding.
            if (Mapping.GetDifferenceBetweenDegreeAngles(adjacentChunkFinalFlowStage.Slope.DegreesAngle, angleTowardsCurrentChunksDirection) > 91)
                return false;

            var adjAngle = adjacentChunkFinalFlowStage.Slope.DegreesAngle * Math.PI / 180; // THis is angle towards direction of higher altitude
            var curAngle = currentChunkFinalFlowStage.Slope.DegreesAngle * Math.PI / 180; // Angle towards direction of higher altitude
            
            // Vector X: (sin(angle) * magnitude, -cos(angle) * magnitude) since X is East and North is o angle
            var adjVectorX = Math.Sin(adjAngle) * adjacentChunkFinalFlowStage.Magnitude;
            var adjVectorY = -Math.Cos(adjAngle) * adjacentChunkFinalFlowStage.Magnitude; // Y in Z axe because North is 0 angle and this is in X+-Z graph

            var curVectorX = Math.Sin(curAngle) * currentChunkFinalFlowStage.Magnitude;
            var curVectorY = -Math.Cos(curAngle) * currentChunkFinalFlowStage.Magnitude;

            // Combine vectors
            var combinedVectorX = adjVectorX + curVectorX;
            var combinedVectorY = adjVectorY + curVectorY;

            // Atan2(x, -y) turns the vector back into a 0 to 360 angle measured in the same frame
            // as the inputs; negative results are wrapped by adding 360.
            var combinedAngleDegrees = Math.Atan2(combinedVectorX, -combinedVectorY) * 180 / Math.PI;
            if (combinedAngleDegrees < 0) combinedAngleDegrees += 360;

            var combinedDifference = Mapping.GetDifferenceBetweenDegreeAngles(combinedAngleDegrees, angleTowardsCurrentChunksDirection);

            return combinedDifference <= 91;
        }
    }
}
