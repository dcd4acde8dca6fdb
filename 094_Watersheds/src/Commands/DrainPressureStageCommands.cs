/*
 * Provides an admin chat command that reports drain-pressure results for the map chunk under the
 * calling player. The player's block position is converted to map chunk coordinates, and that
 * chunk is fetched from the mod's watershed chunk storage. A drain-type chunk reports itself.
 * Another chunk reports its nearest known drain, the distance and how far the search reached. When
 * a drain pressure flow stage exists, its slope angle is shown next to the terrain sample slope.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages;
using Watersheds.WorldGen.WatershedGenerationPipeline.DrainPressureStages;

namespace Watersheds.Commands;

public class DrainPressureStageCommands
{
    /// <summary>
    /// Kept so the command can reach the watershed generation's chunk storage each time it runs.
    /// </summary>
    private WatershedsMod watershedsMod;

    public DrainPressureStageCommands(WatershedsMod watershedsMod)
    {
        this.watershedsMod = watershedsMod;
    }

    public TextCommandResult CmdChunkDisplayDrainInfo(TextCommandCallingArgs args)
    {
        var caller = args.Caller;
        // Either privilege is enough. A refusal is returned as Success, so the caller gets a plain
        // message rather than an error.
        bool isAdmin = caller.Player.HasPrivilege("admin") || caller.Player.HasPrivilege("root");
        if (!isAdmin)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        EntityPos playerPos = args.Caller.Player.Entity.Pos;
        // The casts drop the fractional part of the entity position to get block coordinates.
        int mapBlockX = (int)playerPos.X;
        int mapBlockZ = (int)playerPos.Z;

        var mapChunkPos = Watersheds.WorldGen.Mapping.WorldToMapChunkCoordinate(mapBlockX, mapBlockZ);

        var chunk = watershedsMod.watershedGeneration.chunkStorage.GetSmall((mapChunkPos.X, mapChunkPos.Z));
        // Null when storage has no entry for these map chunk coordinates.
        if (chunk == null)
        {
            return TextCommandResult.Success($"No chunk found at X:{mapChunkPos.X},Z:{mapChunkPos.Z}.");
        }

        string builder = "";
        string validationStringBuilder = "";

        if (chunk.Type.IsDrainType())
        {
            builder += $"\n Closest drain chunk is itself.";
        }
        else if (chunk.DrainPressureData != null && chunk.DrainPressureData.ClosestDrainChunk.HasValue)
        {
            var closestDrain = chunk.DrainPressureData.ClosestDrainChunk.Value;
            builder += $"\n Closest known drain chunk is:" +
                $" X:{closestDrain.Coordinate.X}," +
                $" Z:{closestDrain.Coordinate.Z} {closestDrain.DistanceAway} chunks away," +
                $" with drainchunks searched for up to {chunk.DrainPressureData.ChunkDistanceSearchedForNearbyDrain} chunks away.";

            // The terrain slope and the drain pressure slope are both given in degrees so they can
            // be compared side by side.
            if (chunk.DrainPressureData.DrainchunkPressureFlowStage != null)
            {
                validationStringBuilder = $"\n Slope generation angle is: {chunk.TerrainSampleStage.Slope.DegreesAngle}" + 
                    $"\n Drain pressure angle is: {chunk.DrainPressureData.DrainchunkPressureFlowStage.Slope.DegreesAngle}";
            }
        }

        return TextCommandResult.Success($"Drain information for chunk: X{mapChunkPos.X}, Z:{mapChunkPos.Z}{builder}{validationStringBuilder}");
    }
}
