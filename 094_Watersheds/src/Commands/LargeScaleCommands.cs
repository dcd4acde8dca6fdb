/*
 * Implements admin chat commands that inspect the large-scale watershed grid around the player: a
 * text report of the large chunk's slope and drain-pressure data, a listing of the small chunks it
 * covers, and debug bitmaps for each waterflow iteration, each stream-pathing iteration and the
 * final stream path. The text commands ask the shared watershed generation pipeline to bring
 * chunks up to a required stage before reading their data, so calling them can trigger generation.
 * The map commands build one debug map layer per image and draw it centred on the player, with
 * NoiseBase.Debug switched on while drawing and restored to its prior value in a finally block. An
 * ArgumentOutOfRangeException while drawing is reported as too few generated chunks nearby.
 */
using System;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.ServerMods;
using Watersheds.Config;
using Watersheds.DebugMaps;
using Watersheds.WorldGen;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline;

namespace Watersheds.Commands;

/// <summary>
/// Stateless apart from the captured mod; watershedGeneration is the shared pipeline that all
/// commands here query or draw from.
/// </summary>
public class LargeScaleCommands(WatershedsMod watershedsMod)
{
    /// <summary>
    /// Reports the caller's large and small chunk coordinates, then prints slope sample and drain
    /// pressure data from the large chunk after ensuring it has reached the LargeDrainPressure
    /// stage.
    /// </summary>
    public TextCommandResult CmdLargeChunkInfo(TextCommandCallingArgs args)
    {
        bool isAdmin = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege("root");
        if (!isAdmin)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        EntityPos playerPos = args.Caller.Player.Entity.Pos;
        int playerX = (int)playerPos.X;
        int playerZ = (int)playerPos.Z;

        // Get the large chunk containing this position
        SmallChunkMapCoordinate smallChunkCoord = Mapping.WorldToMapChunkCoordinate(playerX, playerZ);
        LargeChunkMapCoordinate largeChunkCoord = smallChunkCoord.ToLargeChunkCoordinate();

        var sb = new StringBuilder();
        sb.AppendLine($"Large Chunk Info at World Position ({playerX}, {playerZ}):");
        sb.AppendLine($"Large Chunk Coordinate: ({largeChunkCoord.X}, {largeChunkCoord.Z})");
        sb.AppendLine($"Small Chunk Coordinate: ({smallChunkCoord.X}, {smallChunkCoord.Z})");
        sb.AppendLine();

        // Try to ensure the chunk exists at least at the DrainPressure level (contains slope and drain data)
        LargeWatershedChunk? largeChunk = watershedsMod.watershedGeneration.EnsureLargeChunkAtStage(
            largeChunkCoord.X,
            largeChunkCoord.Z,
            GenerationStage.LargeDrainPressure);

        if (largeChunk == null)
        {
            sb.AppendLine("ERROR: Large chunk is out of bounds or failed to generate");
            return TextCommandResult.Success(sb.ToString());
        }

        sb.AppendLine($"Large Chunk Status: Found");
        sb.AppendLine($"Last Completed Stage: {largeChunk.LastCompletedStageGroup}");
        sb.AppendLine();

        // Show slope sample data if available
        if (largeChunk.SlopeSampleData != null)
        {
            var slopeData = largeChunk.SlopeSampleData;
            sb.AppendLine($"=== Large Chunk Slope Sample Data ===");
            sb.AppendLine($"Slope Direction: {Mapping.DegreeAngleToOrdinalDirection(slopeData.SlopeSampleFlowStage.Slope.DegreesAngle)}");
            sb.AppendLine($"Slope Angle: {slopeData.SlopeSampleFlowStage.Slope.DegreesAngle:F2}°");
            sb.AppendLine($"Slope Magnitude: {slopeData.SlopeSampleFlowStage.Slope.Magnitude:F2}");
            sb.AppendLine($"Mean Height: {slopeData.SlopeSampleFlowStage.Slope.Height}");
            sb.AppendLine($"Height Range: {slopeData.HeightRange}");
            sb.AppendLine($"Terrain Too Rough: {slopeData.IsTerrainTooRoughForStreams}");
            sb.AppendLine($"Lowest Point: ({slopeData.LowestSampledPointOnChunk.X}, {slopeData.LowestSampledPointOnChunk.Z})");
        }
        else
        {
            sb.AppendLine("No slope sample data (chunk not at SlopeSample stage)");
        }

        sb.AppendLine();

        // Show drain pressure data if available
        if (largeChunk.DrainPressureData != null)
        {
            var drainData = largeChunk.DrainPressureData;
            sb.AppendLine($"=== Large Chunk Drain Pressure Data ===");

            // ClosestDrainChunk is a nullable value, hence the .Value access; null is reported
            // either as no drain nearby or as the chunk being a drain itself.
            if (drainData.ClosestDrainChunk != null)
            {
                sb.AppendLine($"Closest Drain: ({drainData.ClosestDrainChunk.Value.Coordinate.X}, {drainData.ClosestDrainChunk.Value.Coordinate.Z})");
                sb.AppendLine($"Distance to Drain: {drainData.ClosestDrainChunk.Value.DistanceAway} chunks");
            }
            else
            {
                sb.AppendLine($"No nearby drain found (or this IS a drain)");
            }

            // Direction is the angle converted to an ordinal compass label, with the raw angle and
            // magnitude printed after it.
            sb.AppendLine($"Drain Pressure Direction: {Mapping.DegreeAngleToOrdinalDirection(drainData.DrainchunkPressureFlowStage.Slope.DegreesAngle)}");
            sb.AppendLine($"Drain Pressure Angle: {drainData.DrainchunkPressureFlowStage.Slope.DegreesAngle:F2}°");
            sb.AppendLine($"Drain Pressure Magnitude: {drainData.DrainchunkPressureFlowStage.Slope.Magnitude:F2}");
        }
        else
        {
            sb.AppendLine("No drain pressure data (chunk not at DrainPressure stage)");
        }

        return TextCommandResult.Success(sb.ToString());
    }

    /// <summary>
    /// Lists each small chunk inside the caller's large chunk with its slope direction, height
    /// range and type, generating each up to SmallSlopeSample first.
    /// </summary>
    public TextCommandResult CmdLargeChunkContainedSmallChunks(TextCommandCallingArgs args)
    {
        bool isAdmin = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege("root");
        if (!isAdmin)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        EntityPos playerPos = args.Caller.Player.Entity.Pos;
        int playerX = (int)playerPos.X;
        int playerZ = (int)playerPos.Z;

        // Get the large chunk containing this position
        SmallChunkMapCoordinate smallChunkCoord = Mapping.WorldToMapChunkCoordinate(playerX, playerZ);
        LargeChunkMapCoordinate largeChunkCoord = smallChunkCoord.ToLargeChunkCoordinate();

        var sb = new StringBuilder();
        // The header always says 4, while the loop below iterates over however many coordinates
        // GetContainedSmallChunks returns.
        sb.AppendLine($"Large Chunk ({largeChunkCoord.X}, {largeChunkCoord.Z}) contains 4 small chunks:");
        sb.AppendLine();

        // Get the 4 small chunks contained within this large chunk
        SmallChunkMapCoordinate[] containedSmallChunks = largeChunkCoord.GetContainedSmallChunks();

        for (int i = 0; i < containedSmallChunks.Length; i++)
        {
            var smallChunkCoordInner = containedSmallChunks[i];
            // The label depends only on the array index, so it is correct only if
            // GetContainedSmallChunks returns NW, NE, SW, SE in that order; any index past 3
            // prints "Unknown".
            string position = i switch
            {
                0 => "Northwest",
                1 => "Northeast",
                2 => "Southwest",
                3 => "Southeast",
                _ => "Unknown"
            };

            sb.AppendLine($"{position}: ({smallChunkCoordInner.X}, {smallChunkCoordInner.Z})");

            // Try to access the small chunk at slope sample stage to get slope information
            SmallWatershedChunk? smallChunk = watershedsMod.watershedGeneration.EnsureSmallChunkAtStage(
                smallChunkCoordInner.X,
                smallChunkCoordInner.Z,
                GenerationStage.SmallSlopeSample
            );

            if (smallChunk is not null)
            {
                // Look for slope sample data (available at SmallSlopeSample stage)
                if (smallChunk.SlopeSampleData is not null)
                {
                    sb.AppendLine($"  Slope: {Mapping.DegreeAngleToOrdinalDirection(smallChunk.SlopeSampleData.SlopeSampleFlowStage.Slope.DegreesAngle)} " +
                                  $"({smallChunk.SlopeSampleData.SlopeSampleFlowStage.Slope.DegreesAngle:F1}°)");
                    sb.AppendLine($"  Height Range: {smallChunk.SlopeSampleData.HeightRange}");
                    sb.AppendLine($"  Type: {smallChunk.Type}");
                }
            }
            else
            {
                sb.AppendLine("  Status: Not generated");
            }

            sb.AppendLine();
        }

        return TextCommandResult.Success(sb.ToString());
    }

    /// <summary>
    /// Draws one bitmap per large-scale waterflow iteration, named LargeFlowMapOnIteration followed
    /// by the index, centred on the player's world position rather than a snapped chunk centre.
    /// </summary>
    public TextCommandResult CmdLargeChunkFlowIterationMaps(TextCommandCallingArgs args)
    {
        bool isAdmin = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege("root");
        if (!isAdmin)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        EntityPos playerPos = args.Caller.Player.Entity.Pos;
        int playerX = (int)playerPos.X;
        int playerZ = (int)playerPos.Z;

        // Captured before the try so the finally can restore it whether the loop completes,
        // returns the error, or throws something else.
        var previousNoiseDebug = NoiseBase.Debug;
        try
        {
            // Generate debug maps for each flow iteration
            for (int flowIterationIndex = 0; flowIterationIndex <= WatershedsConfigAccess.FINAL_WATERFLOW_STAGE_INDEX; flowIterationIndex++)
            {
                var debugMapLayer = new MapLayerDebugLargeChunkFlowIteration(
                    watershedsMod.api.World.Seed,
                    watershedsMod.serverAPI,
                    watershedsMod.watershedGeneration,
                    flowIterationIndex);

                // Set inside the loop so every layer draws with the flag on; it is restored only
                // once, after the whole loop.
                NoiseBase.Debug = true;
                debugMapLayer.DebugDrawBitmap(
                    DebugDrawMode.RGB,
                    playerX,
                    playerZ,
                    WatershedsConfigAccess.DEBUG_MAP_RESOLUTION_IN_PIXELS,
                    $"LargeFlowMapOnIteration{flowIterationIndex}");
            }
        }
        catch (ArgumentOutOfRangeException)
        {
            // The finally block still runs before this result is handed back, so the debug flag is
            // restored on the error path too.
            return TextCommandResult.Error(
                "WatershedsMod: Not enough large chunks generated around the player for the waterflow iteration debug maps to be created. " +
                "Move around to generate enough chunks in the area for the maps.", "");
        }
        finally
        {
            NoiseBase.Debug = previousNoiseDebug;
        }

        return TextCommandResult.Success("Large-scale flow iteration maps generated.");
    }

    /// <summary>
    /// Draws one bitmap per main stream pathing iteration, named LargeStreamPathingIteration
    /// followed by the index.
    /// </summary>
    public TextCommandResult CmdLargeChunkStreamPathingIterationMaps(TextCommandCallingArgs args)
    {
        bool isAdmin = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege("root");
        if (!isAdmin)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        EntityPos playerPos = args.Caller.Player.Entity.Pos;
        int playerX = (int)playerPos.X;
        int playerZ = (int)playerPos.Z;

        var previousNoiseDebug = NoiseBase.Debug;
        try
        {
            // Generate debug maps for each stream path iteration
            for (int iterationIndex = 0; iterationIndex < WatershedsConfigAccess.MAIN_STREAM_PATH_ITERATION_DISTANCE; iterationIndex++)
            {
                // The final argument false selects the per-iteration view for the given index.
                var debugMapLayer = new MapLayerDebugLargeChunkStreamPathingIteration(
                    watershedsMod.api.World.Seed,
                    watershedsMod.serverAPI,
                    watershedsMod.watershedGeneration,
                    iterationIndex,
                    false);

                NoiseBase.Debug = true;
                debugMapLayer.DebugDrawBitmap(
                    DebugDrawMode.RGB,
                    playerX,
                    playerZ,
                    WatershedsConfigAccess.DEBUG_MAP_RESOLUTION_IN_PIXELS,
                    $"LargeStreamPathingIteration{iterationIndex}");
            }
        }
        catch (ArgumentOutOfRangeException)
        {
            return TextCommandResult.Error(
                "WatershedsMod: Not enough large chunks generated around the player for the stream pathing iteration debug maps to be created. " +
                "Move around to generate enough chunks in the area for the maps.", "");
        }
        finally
        {
            NoiseBase.Debug = previousNoiseDebug;
        }

        return TextCommandResult.Success("Large-scale stream pathing iteration maps generated.");
    }

    /// <summary>
    /// Draws a single bitmap of the final stream paths, named LargeStreamPathingFinal, using the
    /// same layer type as the iteration maps.
    /// </summary>
    public TextCommandResult CmdLargeChunkStreamPathingFinalMap(TextCommandCallingArgs args)
    {
        bool isAdmin = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege("root");
        if (!isAdmin)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        EntityPos playerPos = args.Caller.Player.Entity.Pos;
        int playerX = (int)playerPos.X;
        int playerZ = (int)playerPos.Z;

        var previousNoiseDebug = NoiseBase.Debug;
        try
        {
            // Generate final stream path map (iteration index 0, final stream path shown)
            var debugMapLayer = new MapLayerDebugLargeChunkStreamPathingIteration(
                watershedsMod.api.World.Seed,
                watershedsMod.serverAPI,
                watershedsMod.watershedGeneration,
                0,
                true); // True for the final map instead of a per-iteration one

            NoiseBase.Debug = true;
            debugMapLayer.DebugDrawBitmap(
                DebugDrawMode.RGB,
                playerX,
                playerZ,
                WatershedsConfigAccess.DEBUG_MAP_RESOLUTION_IN_PIXELS,
                "LargeStreamPathingFinal");
        }
        catch (ArgumentOutOfRangeException)
        {
            // Same out-of-range handling as the iteration commands, worded for a single map.
            return TextCommandResult.Error(
                "WatershedsMod: Not enough large chunks generated around the player for the final stream path debug map to be created. " +
                "Move around to generate enough chunks in the area for the map.", "");
        }
        finally
        {
            NoiseBase.Debug = previousNoiseDebug;
        }

        return TextCommandResult.Success("Large-scale final stream path map generated.");
    }
}
