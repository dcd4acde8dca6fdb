/*
 * Admin chat commands that inspect watershed terrain generation at the column where the calling
 * player stands. Every handler first checks for the admin or root privilege, then casts the
 * player's position to integer world X/Z. Depending on the command, it converts those to a
 * small-chunk or large-chunk coordinate and queries the mod's terrain sampler, slope stages or
 * terrain generator. The result is returned as a text reply. The class keeps only the mod
 * reference, one handler briefly changes a process-wide static noise flag, and the last handler
 * rebuilds a single column's landform blend, stream influence and per-octave noise to report
 * whether the block at the player's Y is solid.
 */
using System;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.ServerMods;
using Watersheds.Config;
using Watersheds.DebugMaps;
using Watersheds.Patches;
using Watersheds.WorldGen;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Terrain;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages;
using Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages.Large;
using Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages.Small;
using WatershedsMod = Watersheds.WatershedsMod;

namespace Watersheds.Commands;

/// <summary>
/// Stateless apart from the mod reference, so one instance can serve all registered commands.
/// </summary>
public class SlopeSampleStageCommands
{
    /// <summary>
    /// Source of the world seed, server API, terrain sampler and terrain generator that the
    /// handlers read on each call.
    /// </summary>
    private readonly WatershedsMod watershedsMod;

    /// <summary>
    /// Stores the mod instance. Nothing is sampled until a command runs.
    /// </summary>
    public SlopeSampleStageCommands(WatershedsMod watershedsMod)
    {
        this.watershedsMod = watershedsMod;
    }

    /// <summary>
    /// Draws a slope debug bitmap named "slopemap" for the area around the player, at the
    /// configured debug resolution.
    /// </summary>
    public TextCommandResult CmdWatershedMap(TextCommandCallingArgs args)
    {
        // A caller without admin or root still gets a Success result. Only the message text tells
        // them the command was refused.
        bool adminPlayer = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege("root");

        if (!adminPlayer)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }


        var playerPosition = args.Caller.Player.Entity.Pos;
        // The (int) cast truncates toward zero, so 12.9 becomes 12.
        var playerWorldX = (int)playerPosition.X;
        var playerWorldZ = (int)playerPosition.Z;

        // A new debug map layer is built on every call from the current world seed, server API and
        // terrain sampler. No layer is kept between calls.
        var debugMap = new MapLayerDebugSmallChunkSlopes(watershedsMod.api.World.Seed, watershedsMod.serverAPI, watershedsMod.terrainSampler);

        // Sets a static flag on NoiseBase while drawing. Its previous value is restored afterwards,
        // so later noise use in the process is not affected.
        var previousNoiseDebug = NoiseBase.Debug;
        NoiseBase.Debug = true;
        try
        {
            // The player's truncated world X/Z are passed as the drawing position. The bitmap's
            // pixel size comes from config rather than from command arguments.
            debugMap.DebugDrawBitmap(
                DebugDrawMode.RGB,
                playerWorldX,
                playerWorldZ,
                WatershedsConfigAccess.DEBUG_MAP_RESOLUTION_IN_PIXELS,
                "slopemap"
            );
        }
        finally
        {
            NoiseBase.Debug = previousNoiseDebug;
        }

        // An empty success message is returned. The output is the drawn bitmap.
        return TextCommandResult.Success("");
    }

    /// <summary>
    /// Reports the raw slope vector and roughness for the small chunk containing the player.
    /// </summary>
    public TextCommandResult CmdSmallChunkGenRawSlopeInfo(TextCommandCallingArgs args)
    {
        bool adminPlayer = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege("root");

        if (!adminPlayer)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }


        var playerPosition = args.Caller.Player.Entity.Pos;
        var playerWorldX = (int)playerPosition.X;
        var playerWorldZ = (int)playerPosition.Z;

        // Converts block X/Z into the coordinate of the 32x32 small chunk that contains them, as
        // the reply text states.
        var chunkCoordinate = Mapping.WorldToMapChunkCoordinate(playerWorldX, playerWorldZ);
        // Unlike the large-chunk stage, the small-chunk stage is called without the world seed.
        var slopeResult = SmallSlopeSampleStage.TryGenerateRawChunkSlope(chunkCoordinate, watershedsMod.terrainSampler);

        Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages.Slope slopeInfo = slopeResult!.Value.ChunkSlope;
        // The stage decides roughness itself. The reply shows the RMSE next to the configured
        // small-chunk threshold so the two can be compared by eye.
        var thresholdMessage = slopeResult.Value.IsTerrainRough
            ? "terrain is too rough for a stream path."
            : "terrain is smooth enough for a stream path.";

        // The angle is shown twice, first as an ordinal direction derived from the degrees and
        // then as the raw degree value. The RMSE is rounded to two decimals.
        return TextCommandResult.Success(
            $"Raw slope vector for the small chunk (32x32) at " +
            $"X:{chunkCoordinate.X}, Z:{chunkCoordinate.Z}, {Environment.NewLine}" +
            $"angle: ({Mapping.DegreeAngleToOrdinalDirection(slopeInfo.DegreesAngle)}){slopeInfo.DegreesAngle}, {Environment.NewLine}" +
            $"length: {slopeInfo.Magnitude}, {Environment.NewLine}" +
            $"origin height:{slopeInfo.Height}, {Environment.NewLine}" +
            $"height range: {slopeResult.Value.HeightRange}, {Environment.NewLine}" +
            $"roughness (RMSE): {slopeResult.Value.RoughnessRMSE:F2} (threshold: {WatershedsConfigAccess.SMALL_CHUNK_ROUGHNESS_THRESHOLD}), {Environment.NewLine}" +
            $"{thresholdMessage}");
    }

    /// <summary>
    /// Same report as the small-chunk command, but for the large chunk that contains the player's
    /// small chunk.
    /// </summary>
    public TextCommandResult CmdLargeChunkGenRawSlopeInfo(TextCommandCallingArgs args)
    {
        bool adminPlayer = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege("root");

        if (!adminPlayer)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }


        var playerPosition = args.Caller.Player.Entity.Pos;
        var playerWorldX = (int)playerPosition.X;
        var playerWorldZ = (int)playerPosition.Z;

        // The large coordinate is derived through the small-chunk coordinate rather than straight
        // from block positions.
        var smallChunkWorldMapCoordinate = Mapping.WorldToMapChunkCoordinate(playerWorldX, playerWorldZ);
        var largeChunkCoordinate = smallChunkWorldMapCoordinate.ToLargeChunkCoordinate();
        var seed = watershedsMod.api.World.Seed;
        // This stage also takes the world seed, so its result depends on the seed as well as on
        // the sampled terrain.
        var slopeResult = LargeSlopeSampleStage.TryGenerateRawLargeChunkSlope(largeChunkCoordinate, watershedsMod.terrainSampler, seed);

        Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages.Slope slopeInfo = slopeResult!.Value.ChunkSlope;
        var thresholdMessage = slopeResult.Value.IsTerrainRough
            ? "terrain is too rough for a stream path."
            : "terrain is smooth enough for a stream path.";

        // The large-chunk RMSE is compared against its own configured threshold, separate from the
        // small-chunk one.
        return TextCommandResult.Success(
            $"Raw slope vector for the large chunk (64x64) at " +
            $"X:{largeChunkCoordinate.X}, Z:{largeChunkCoordinate.Z}, {Environment.NewLine}" +
            $"angle: ({Mapping.DegreeAngleToOrdinalDirection(slopeInfo.DegreesAngle)}){slopeInfo.DegreesAngle}, {Environment.NewLine}" +
            $"length: {slopeInfo.Magnitude}, {Environment.NewLine}" +
            $"origin height:{slopeInfo.Height}, {Environment.NewLine}" +
            $"height range: {slopeResult.Value.HeightRange}, {Environment.NewLine}" +
            $"roughness (RMSE): {slopeResult.Value.RoughnessRMSE:F2} (threshold: {WatershedsConfigAccess.LARGE_CHUNK_ROUGHNESS_THRESHOLD}), {Environment.NewLine}" +
            $"{thresholdMessage}");
    }

    /// <summary>
    /// Reports the terrain column height at the player's block before any watershed changes are
    /// applied.
    /// </summary>
    public TextCommandResult CmdPreWatershedsColumnHeight(TextCommandCallingArgs args)
    {
        bool adminPlayer = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege("root");

        if (!adminPlayer)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        var playerPosition = args.Caller.Player.Entity.Pos;
        var playerWorldX = (int)playerPosition.X;
        var playerWorldZ = (int)playerPosition.Z;
        // Column queries work on the exact block coordinate, not on a chunk coordinate.
        WorldMapCoordinate playerWorldMapCoordinate = new WorldMapCoordinate(playerWorldX, playerWorldZ);

        // Asks the terrain generator for the highest block in this column as it would be without
        // watershed changes.
        var highestPreWatershedsBlock = watershedsMod.watershedsGenTerra.GetPreWatershedsBlockColumnHeight(playerWorldMapCoordinate);

        return TextCommandResult.Success($"Highest block pre-watersheds at X:{playerWorldMapCoordinate.X}, Z:{playerWorldMapCoordinate.Z} is Y:{highestPreWatershedsBlock}.");
    }

    /// <summary>
    /// Reports the column height after stream shaping, for comparison with the pre-watersheds
    /// command.
    /// </summary>
    public TextCommandResult CmdPostStreamPreGenBlockLayersColumnHeight(TextCommandCallingArgs args)
    {
        bool adminPlayer = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege("root");

        if (!adminPlayer)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        var playerPosition = args.Caller.Player.Entity.Pos;
        var playerWorldX = (int)playerPosition.X;
        var playerWorldZ = (int)playerPosition.Z;
        WorldMapCoordinate playerWorldMapCoordinate = new WorldMapCoordinate(playerWorldX, playerWorldZ);

        // The watershed generation state is read from the static WatershedsMod.Instance, while the
        // terrain generator comes from the injected mod field.
        var highestPreWatershedsBlock = watershedsMod.watershedsGenTerra.GetPostStreamBlockColumnHeight(playerWorldMapCoordinate, WatershedsMod.Instance.watershedGeneration);

        return TextCommandResult.Success($"Highest post-stream block at X:{playerWorldMapCoordinate.X}, Z:{playerWorldMapCoordinate.Z} is Y:{highestPreWatershedsBlock}.");
    }

    /// <summary>
    /// Lists where the pre-watersheds height samples for the player's small chunk were taken,
    /// relative to the chunk origin.
    /// </summary>
    public TextCommandResult CmdPseudoRandomSampleCheck(TextCommandCallingArgs args)
    {
        bool adminPlayer = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege("root");

        if (!adminPlayer)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        var playerPosition = args.Caller.Player.Entity.Pos;
        var playerWorldX = (int)playerPosition.X;
        var playerWorldZ = (int)playerPosition.Z;

        var smallChunkCoordinate = Mapping.WorldToMapChunkCoordinate(playerWorldX, playerWorldZ);
        // Samples the whole small chunk. Only the sample positions are reported, not the heights.
        var preWatershedsSamples = watershedsMod.terrainSampler.SamplePreWatershedsChunkHeights(smallChunkCoordinate);

        string returnString = "";
        foreach (var kvp in preWatershedsSamples.HeightSamples)
        {
            // Chunk X times 32 is the chunk's first world X. For example, chunk X 3 and sample X
            // 100 give relX 100 - 96 = 4.
            int relativeX = kvp.Key.X - smallChunkCoordinate.X * 32;
            int relativeZ = kvp.Key.Z - smallChunkCoordinate.Z * 32;
            returnString += $"relX:{relativeX} relZ:{relativeZ}";
        }

        return TextCommandResult.Success(returnString);
    }

    /// <summary>
    /// Computes a slope over a square of the size given as the first command argument, at the
    /// player's position.
    /// </summary>
    public TextCommandResult CmdMultiResolutionSlope(TextCommandCallingArgs args)
    {
        bool adminPlayer = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege("root");

        if (!adminPlayer)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        var playerPosition = args.Caller.Player.Entity.Pos;
        var playerWorldX = (int)playerPosition.X;
        var playerWorldZ = (int)playerPosition.Z;

        // The first parsed argument is cast to int before it is checked.
        var resolutionArg = (int)args[0];
        // Enum.IsDefined accepts only integers that match a declared TerrainChunkSize value. Any
        // other number returns an explanatory message instead of computing.
        if (!Enum.IsDefined(typeof(TerrainChunkSize), resolutionArg))
        {
            return TextCommandResult.Success($"Invalid resolution: {resolutionArg}. Valid values: 2, 4, 8, 16, 32, 64.");
        }

        var resolution = (TerrainChunkSize)resolutionArg;
        // The enum's numeric value doubles as the region's edge length in blocks.
        var chunkSize = resolutionArg;
        var seed = watershedsMod.api.World.Seed;

        // The calculator receives the block position and size directly, so regions are not tied to
        // the 32-block small chunks.
        var slopeResult = MultiResolutionSlopeCalculator.CalculateSlope(
            playerWorldX,
            playerWorldZ,
            resolution,
            watershedsMod.terrainSampler,
            seed
        );

        Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages.Slope slopeInfo = slopeResult.Slope;

        // Floor division keeps negative positions in the correct region. With size 16, X -5 gives
        // floor(-0.3125) = -1 and X 20 gives 1.
        int regionX = (int)Math.Floor((double)playerWorldX / chunkSize);
        int regionZ = (int)Math.Floor((double)playerWorldZ / chunkSize);

        // The height reported here is labelled as the median, and the sample count shows how many
        // points fed the slope.
        return TextCommandResult.Success(
            $"Multi-resolution slope ({chunkSize}x{chunkSize}) at " +
            $"region X:{regionX}, Z:{regionZ}, {Environment.NewLine}" +
            $"angle: ({Mapping.DegreeAngleToOrdinalDirection(slopeInfo.DegreesAngle)}){slopeInfo.DegreesAngle:F2}, {Environment.NewLine}" +
            $"magnitude: {slopeInfo.Magnitude:F4}, {Environment.NewLine}" +
            $"median height: {slopeInfo.Height}, {Environment.NewLine}" +
            $"height range: {slopeResult.HeightRange}, {Environment.NewLine}" +
            $"samples: {slopeResult.SampleCount}");
    }

    /// <summary>
    /// Rebuilds the full generation inputs for the player's column and reports heights, river and
    /// stream influence, landform blend, distortion and per-octave noise at the player's Y.
    /// </summary>
    public TextCommandResult CmdBlockColumnTerrainHeightInfo(TextCommandCallingArgs args)
    {
        bool adminPlayer = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege("root");

        if (!adminPlayer)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        var playerPosition = args.Caller.Player.Entity.Pos;
        var playerWorldX = (int)playerPosition.X;
        var playerWorldZ = (int)playerPosition.Z;
        var playerY = (int)playerPosition.Y;

        var worldMapCoordinate = new WorldMapCoordinate(playerWorldX, playerWorldZ);
        var smallChunkCoordinate = Mapping.WorldToMapChunkCoordinate(playerWorldX, playerWorldZ);
        // Block offset inside the 32-block chunk. For example, X 100 gives 100 % 32 = 4.
        var blockInChunk = new MapCoordinate(playerWorldX % 32, playerWorldZ % 32);

        var terra = watershedsMod.watershedsGenTerra;
        var wgen = WatershedsMod.Instance.watershedGeneration;

        // Set to true when either the small chunk or its large chunk has streams recorded.
        // Otherwise it stays false.
        bool chunkInfluencedByStreams = false;
        // smallChunk is used later even when the lookup did not return Found, so the stream
        // influence call must handle that case.
        if (wgen.TryFindChunkWithCoordinates(smallChunkCoordinate, out var smallChunk) == TryFindChunkResult.Found)
        {
            if (smallChunk?.StreamsInfluencingThisChunk.Value != null)
            {
                chunkInfluencedByStreams = true;
            }
        }

        var largeChunkCoordinate = smallChunkCoordinate.ToLargeChunkCoordinate();
        // Large chunks are looked up by coordinate tuple. The null-conditional lets a missing
        // large chunk leave the flag unchanged.
        var largeChunk = wgen.chunkStorage.GetLarge((largeChunkCoordinate.X, largeChunkCoordinate.Z));
        if (largeChunk?.LargeStreamsInfluencingThisChunk.Value != null)
        {
            chunkInfluencedByStreams = true;
        }

        // Computes stream influence, height displacement and the bed, bank and valley blend
        // factors for this one column. These same values feed the noise calculation below.
        var (streamInfluence, heightDisplacementFromStream, streamWidthFactor, bedAlpha, bankAlpha, valleyAlpha, awayFromStreamWidthFactor) =
            TerrainGenerationLib.CalculateStreamInfluenceForCoordinate(
                worldMapCoordinate, chunkInfluencedByStreams, smallChunk,
                wgen, largeChunk, null, 9);

        // Builds the per-chunk context holding landform lerp map, region positions and corner
        // values. The same context supplies both the noise data and the landform lookup below.
        var generationContext = TerrainGenerationLib.CreateTerrainGenerationContext(
            smallChunkCoordinate, terra.RegionChunkSize, terra.RegionSize,
            terra.LandformMapByRegion, terra.RegionMapSize, terra.landforms,
            terra.NumberOfOctaves, 32, true);

        // Produces this column's distortion factors and its noise object. The noise object is
        // reused below to test solidity at the player's Y.
        var (noiseSample, terrainDistortion, heightDistortionFactor, oceanDistortionFactor, columnNoise, blockOceanDistortionFactor)
            = TerrainGenerationLib.GenerateTerrainNoiseDataForColumn(
                blockInChunk,
                worldMapCoordinate,
                generationContext,
                terra,
                streamInfluence,
                heightDisplacementFromStream,
                0);

        // Both heights come from the terrain generator, so the reported difference is the change
        // produced by stream shaping.
        var preWatershedsHeight = terra.GetPreWatershedsBlockColumnHeight(worldMapCoordinate);
        var postStreamHeight = terra.GetPostStreamBlockColumnHeight(worldMapCoordinate, wgen);

        bool isRiversLoaded = WatershedsMod.IsRiversLoaded;
        // River data is only queried when the Rivers mod is loaded. Otherwise neutral values are
        // used, so that section of the report still prints.
        RiverTerrainInfluence riverInfluence = isRiversLoaded
            ? RiversCompatibility.GetRiverTerrainInfluenceAtWorldPosition(playerWorldX, playerWorldZ)
            : RiverTerrainInfluence.None;

        // Indexes the landform lerp map at the column's region-map position: the chunk's start
        // position plus the block offset scaled by pixel size and block delta.
        var landformLerpMap = generationContext.LandLerpMap[
            generationContext.RegionMapChunkStartCoordinate.X + blockInChunk.X * generationContext.ChunkPixelSize * generationContext.ChunkBlockDelta,
            generationContext.RegionMapChunkStartCoordinate.Z + blockInChunk.Z * generationContext.ChunkPixelSize * generationContext.ChunkBlockDelta];

        // Resolves the player's Y, shifted by the height distortion, into an index and lerp factor
        // once. The loop below then reads every landform's threshold table with that same pair.
        TerrainGenerationLib.StartSampleDisplacedYThreshold(
            playerY + heightDistortionFactor,
            terra.MapSizeY - 2,
            out var terrainYIndex,
            out var terrainYLerpFactor);

        // Weighted sum of each blended landform's threshold at this Y. For example, weights 0.75
        // and 0.25 with thresholds 0.4 and 0.8 give 0.3 + 0.2 = 0.5.
        double thresholdAtPlayerY = 0;
        for (int i = 0; i < landformLerpMap.Length; i++)
        {
            var weight = landformLerpMap[i].Weight;
            // Landforms with zero weight are skipped because they would add nothing to the sum.
            if (weight != 0)
            {
                var landformIndex = landformLerpMap[i].Index;
                float[] terrainYThresholds = terra.landforms.LandFormsByIndex[landformIndex].TerrainYThresholds;

                float displacedThreshold = TerrainGenerationLib.ContinueSampleDisplacedYThreshold(
                    terrainYIndex, terrainYLerpFactor, terrainYThresholds);

                thresholdAtPlayerY += displacedThreshold * weight;
            }
        }

        // Maps the blended threshold back through the inverse noise curve and negates it. The
        // result can then be compared with the column's noise value.
        var curvedThresholdAtPlayerY = -WatershedsNormalizedSimplexFractalNoise.NoiseValueCurveInverse(thresholdAtPlayerY);
        // Evaluates the column noise at the player's Y against that threshold, including stream
        // influence. It returns the final sign, solidity and one detail record per octave.
        var noiseSignResult = columnNoise.NoiseSignWithDiagnostics(
            playerY,
            curvedThresholdAtPlayerY,
            streamInfluence,
            0);

        // Same region-map position used for the lerp map lookup, recomputed here for display.
        var regionMapRelativePositionX = generationContext.RegionMapChunkStartCoordinate.X +
                                          blockInChunk.X * generationContext.ChunkPixelSize * generationContext.ChunkBlockDelta;
        var regionMapRelativePositionZ = generationContext.RegionMapChunkStartCoordinate.Z +
                                          blockInChunk.Z * generationContext.ChunkPixelSize * generationContext.ChunkBlockDelta;

        // All sections are appended to one StringBuilder and returned as a single multi-line
        // reply.
        var result = new StringBuilder();
        result.AppendLine($"=== Terrain Height Info at X:{playerWorldX}, Z:{playerWorldZ} ===");
        result.AppendLine();

        result.AppendLine("--- Heights ---");
        result.AppendLine($"Pre-Watersheds Height: {preWatershedsHeight}");
        result.AppendLine($"Post-Stream Height: {postStreamHeight}");
        // A negative difference means the stream shaping lowered the column.
        result.AppendLine($"Height Difference: {postStreamHeight - preWatershedsHeight}");
        result.AppendLine($"Player Y: {playerY}");
        result.AppendLine();

        result.AppendLine("--- River Influence ---");
        result.AppendLine($"Is Rivers Loaded: {isRiversLoaded}");
        result.AppendLine($"River Lerp: {riverInfluence.RiverLerp:F4}");
        result.AppendLine($"Is Inside Channel: {riverInfluence.IsInsideChannel}");
        result.AppendLine($"Bank Factor: {riverInfluence.BankFactor:F4}");
        result.AppendLine();

        result.AppendLine("--- Region & Landform Info ---");
        result.AppendLine($"Region: X:{generationContext.RegionCoordinate.X}, Z:{generationContext.RegionCoordinate.Z}");
        result.AppendLine($"Chunk in Region: X:{generationContext.ChunkInRegionCoordinate.X}, Z:{generationContext.ChunkInRegionCoordinate.Z}");
        result.AppendLine($"Block in Chunk: X:{blockInChunk.X}, Z:{blockInChunk.Z}");
        result.AppendLine($"Landform Map Sample Position: X:{regionMapRelativePositionX:F4}, Z:{regionMapRelativePositionZ:F4}");
        result.AppendLine($"Landform Weights:");
        for (int i = 0; i < landformLerpMap.Length; i++)
        {
            var weight = landformLerpMap[i].Weight;
            // Weights up to 0.001 are hidden from the listing, although every nonzero weight was
            // included in the threshold sum above.
            if (weight > 0.001f)
            {
                var idx = landformLerpMap[i].Index;
                var landform = terra.landforms.LandFormsByIndex[idx];
                // The landform is cast to WorldPropertyVariant to reach its Code.Path, which is
                // printed as the landform's name.
                var landformCode = ((WorldPropertyVariant)landform).Code.Path;
                result.AppendLine($"  {landformCode}: {weight:F4} (index {idx})");
            }
        }
        result.AppendLine();

        result.AppendLine("--- Region Map Corner Values (at chunk corners) ---");
        result.AppendLine($"Upheaval: UL={generationContext.UpheavalMapCorners.UpLeft}, UR={generationContext.UpheavalMapCorners.UpRight}, BL={generationContext.UpheavalMapCorners.BotLeft}, BR={generationContext.UpheavalMapCorners.BotRight}");
        result.AppendLine($"Ocean: UL={generationContext.OceanMapCorners.UpLeft}, UR={generationContext.OceanMapCorners.UpRight}, BL={generationContext.OceanMapCorners.BotLeft}, BR={generationContext.OceanMapCorners.BotRight}");
        var climateMapCorners = generationContext.ClimateMapCorners;
        // The climate line is omitted when all four corner values are zero.
        if (climateMapCorners.UpLeft != 0 || climateMapCorners.UpRight != 0 || climateMapCorners.BotLeft != 0 || climateMapCorners.BotRight != 0)
        {
            result.AppendLine($"Climate: UL={climateMapCorners.UpLeft}, UR={climateMapCorners.UpRight}, BL={climateMapCorners.BotLeft}, BR={climateMapCorners.BotRight}");
        }
        result.AppendLine();

        result.AppendLine("--- Stream Influence ---");
        result.AppendLine($"Stream Influence: {streamInfluence:F4}");
        result.AppendLine($"Height Displacement from Stream: {heightDisplacementFromStream:F4}");
        result.AppendLine($"Stream Width Factor: {streamWidthFactor:F4}");
        result.AppendLine($"Bed Alpha: {bedAlpha:F4}");
        result.AppendLine($"Bank Alpha: {bankAlpha:F4}");
        result.AppendLine($"Valley Alpha: {valleyAlpha:F4}");
        result.AppendLine($"Is Chunk Influenced by Stream: {chunkInfluencedByStreams}");
        result.AppendLine();

        result.AppendLine("--- Config ---");
        result.AppendLine($"STREAM_MOUND_SUPPRESSION_STRENGTH: {WatershedsConfigAccess.STREAM_MOUND_SUPPRESSION_STRENGTH}");
        result.AppendLine($"STREAM_MOUND_SUPPRESSION_FADE_END: {WatershedsConfigAccess.STREAM_MOUND_SUPPRESSION_FADE_END}");
        // This line is fixed text rather than a config value.
        result.AppendLine($"STREAM_OCTAVE_SUPPRESSION_FADE_CURVE: Exponential (hardcoded)");
        result.AppendLine();

        result.AppendLine("--- Terrain Distortion ---");
        result.AppendLine($"Height Distortion: {heightDistortionFactor:F4}");
        result.AppendLine($"Terrain Distortion X: {terrainDistortion.X:F4}, Z: {terrainDistortion.Z:F4}");
        result.AppendLine($"Ocean Distortion: {oceanDistortionFactor:F4}");
        result.AppendLine();

        result.AppendLine($"--- Noise at Y={playerY} ---");
        result.AppendLine($"Threshold at Y: {thresholdAtPlayerY:F6}");
        result.AppendLine($"Inverse Curved Threshold: {curvedThresholdAtPlayerY:F6}");
        result.AppendLine($"Final NoiseSign: {noiseSignResult.FinalNoiseSign:F6}");
        result.AppendLine($"Is Solid: {noiseSignResult.IsSolid}");
        result.AppendLine();
        result.AppendLine($"--- Octave Breakdown (at Y={playerY}) ---");

        // One block of lines per octave detail returned by the noise evaluation above.
        for (int i = 0; i < noiseSignResult.OctaveDetails.Length; i++)
        {
            var detail = noiseSignResult.OctaveDetails[i];
            result.AppendLine($"  Octave {detail.OctaveIndex}:");
            // A raw value of exactly zero is labelled negative/valley, because only values above
            // zero count as positive.
            result.AppendLine($"    Raw Noise: {detail.RawNoiseValue:F6} ({(detail.RawNoiseValue > 0 ? "positive/mound" : "negative/valley")})");
            result.AppendLine($"    Amplitude: {detail.Amplitude:F6}");
            // The fade-in factor is also shown as a percentage, so 0.25 prints as 25.00%.
            result.AppendLine($"    Fade-In Factor: {detail.FadeInFactor:F6} ({detail.FadeInFactor * 100:F2}% suppression strength)");
            result.AppendLine($"    Effective Amplitude: {detail.EffectiveAmplitude:F6}");
            result.AppendLine($"    Suppression Factor: {detail.SuppressionFactor:F6}");
            result.AppendLine($"    Threshold: {detail.Threshold:F6}");
            result.AppendLine($"    Carving Applied: {detail.CarvingApplied}");
            result.AppendLine($"    Contribution: {detail.Contribution:F6}");
            result.AppendLine($"    Accumulated Before: {detail.AccumulatedValueBefore:F6}");
            result.AppendLine($"    Early Exit Would Trigger: {detail.EarlyExitTriggered}");
        }

        // The reply is always Success. Information about failures appears only inside the text.
        return TextCommandResult.Success(result.ToString());
    }
}
