/*
 * Implements three admin chat commands that render erosion debug maps around the player, plus a
 * ridge-sample command that prints the erosion filter's per-octave internals at the player's
 * column. The map commands all funnel into GenerateErosionMap, differing only in the
 * ErosionDebugMode and output file name. The sample command rebuilds the same interpolated height
 * and slope that terrain generation feeds the erosion filter, then runs both the diagnostic and
 * the normal evaluation so their outputs can be compared line by line. All commands read the
 * shared terrain sampler, world seed and server API through the mod instance held by the primary
 * constructor.
 */
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.ServerMods;
using Watersheds.Config;
using Watersheds.DebugMaps;
using Watersheds.WorldGen;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Terrain;
using Watersheds.WorldGen.Terrain.Erosion;

namespace Watersheds.Commands;

/// <summary>
/// Holds no state of its own; every command reads the mod's terrainSampler, api and serverAPI
/// through the captured watershedsMod at call time.
/// </summary>
public class ErosionCommands(WatershedsMod watershedsMod)
{
    /// <summary>
    /// Renders only the height displacement channel of the erosion filter and saves it as
    /// ErosionHeightDisplacement.png.
    /// </summary>
    public TextCommandResult CmdErosionMapHeightDisplacement(TextCommandCallingArgs args)
    {
        return GenerateErosionMap(args, ErosionDebugMode.HeightDisplacement, "ErosionHeightDisplacement");
    }

    /// <summary>
    /// Renders only the ridge map channel and saves it as ErosionRidgeMap.png.
    /// </summary>
    public TextCommandResult CmdErosionMapRidgeMap(TextCommandCallingArgs args)
    {
        return GenerateErosionMap(args, ErosionDebugMode.RidgeMap, "ErosionRidgeMap");
    }

    /// <summary>
    /// Renders the combined erosion view and saves it as ErosionCombined.png.
    /// </summary>
    public TextCommandResult CmdErosionMapCombined(TextCommandCallingArgs args)
    {
        return GenerateErosionMap(args, ErosionDebugMode.Combined, "ErosionCombined");
    }

    /// <summary>
    /// Dumps every intermediate value of one erosion evaluation at the caller's position, finishing
    /// with the ridge value mapped onto the same 0 to 1 scale the debug map colours use.
    /// </summary>
    public TextCommandResult CmdRidgeSample(TextCommandCallingArgs args)
    {
        // Either privilege is enough; a refusal is returned as Success so the caller sees the text
        // as a normal chat reply.
        bool isAdmin = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege("root");
        if (!isAdmin)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        EntityPos playerPos = args.Caller.Player.Entity.Pos;
        // The cast truncates toward zero, so a player at X = -3.7 samples column -3, not -4.
        int x = (int)playerPos.X;
        int z = (int)playerPos.Z;

        // Get raw terrain height and interpolated height
        var rawHeight = watershedsMod.terrainSampler.SampleTerrainHeight(x, z);
        var seaLevel = WatershedsMod.SeaLevel;
        // The rocky level passed to the filter is simply sea level.
        float rockyLevel = seaLevel;
        // The full world height is used as the altitude limit printed as "Peak alt".
        float altitudeLimit = watershedsMod.serverAPI.WorldManager.MapSizeY;

        // Calculate interpolated slope (same as terrain generation)
        var slopeCache = new System.Collections.Concurrent.ConcurrentDictionary<(int x, int z, TerrainChunkSize), MultiResolutionSlopeResult>();
        var slopeResult = MultiResolutionSlopeCalculator.CalculateInterpolatedSlope(
            x, z,
            WatershedsConfigAccess.EROSION_SLOPE_RESOLUTION,
            watershedsMod.terrainSampler,
            watershedsMod.api.World.Seed,
            slopeCache);

        // Extract interpolated height and slope (same as used in height generation)
        int height = slopeResult.Slope.Height;
        // The cardinal vector's Y component is the world Z axis; both are narrowed to float
        // because the filter takes float slopes.
        var cardinals = Mapping.SlopeToCardinalVector(slopeResult.Slope);
        float slopeX = (float)cardinals.X;
        float slopeZ = (float)cardinals.Y;

        // Diagnostic evaluation with per-octave details
        ErosionDiagnostics diag = TerrainErosionFilter.EvaluateWithDiagnostics(
            x, z,
            height,    // ← Use interpolated height
            rockyLevel,
            altitudeLimit,
            slopeX,
            slopeZ);

        // Also call normal Evaluate() to compare with the diagnostic result
        var actualResult = TerrainErosionFilter.Evaluate(
            x, z,
            height,    // ← Use interpolated height
            rockyLevel,
            altitudeLimit,
            slopeX,
            slopeZ);

        // Format output
        var sb = new StringBuilder();
        sb.AppendLine($"=== Ridge Sample at ({x}, {z}) ===");
        sb.AppendLine($"Raw terrain height: {rawHeight}, Interpolated height: {height}, Sea level: {seaLevel}, Peak alt: {altitudeLimit:F1}");
        sb.AppendLine($"Interpolated slope: mag={slopeResult.Slope.Magnitude:F4}, angle={slopeResult.Slope.DegreesAngle:F1}°");
        sb.AppendLine($"Slope vector: ({slopeX:F4}, {slopeZ:F4})");
        sb.AppendLine($"Initial fade target: {diag.InitialFadeTarget:F6}");
        sb.AppendLine($"Slope magnitude: {diag.SlopeMagnitude:F6}, Slope frequency scale: {diag.SlopeFrequencyScale:F6}");
        sb.AppendLine($"Initial combi mask (slope sensitivity): {diag.InitialCombiMask:F6}");
        sb.AppendLine($"Initial ridge map combi mask (slope sensitivity): {diag.InitialRidgeMapCombiMask:F6}");
        sb.AppendLine();

        for (int i = 0; i < diag.Octaves.Length; i++)
        {
            var oct = diag.Octaves[i];
            sb.AppendLine($"--- Octave {oct.Octave} (freq={oct.Frequency:F3}, amp={oct.Amplitude:F4}) ---");
            sb.AppendLine($"  Erosion space: ({oct.ErosionSpaceX:F3}, {oct.ErosionSpaceZ:F3})");
            sb.AppendLine($"  Flow dir: ({oct.FlowDirectionX:F4}, {oct.FlowDirectionZ:F4}), len={oct.FlowLength:F4}");
            sb.AppendLine($"  Stripe: cosHeight={oct.CosineHeight:F6}, sinSlope=({oct.SineSlopeX:F6}, {oct.SineSlopeZ:F6})");
            sb.AppendLine($"  Gully slope: ({oct.GullySlopeX:F6}, {oct.GullySlopeZ:F6})");
            sb.AppendLine($"  Raw gully height: {oct.RawGullyHeight:F6}");
            sb.AppendLine($"  Rounded height: {oct.RoundedHeight:F6}");
            sb.AppendLine($"  Fade target (before): {oct.FadeTargetBefore:F6}");
            sb.AppendLine($"  Combi mask (before): {oct.CombiMaskBefore:F6}");
            sb.AppendLine($"  Faded gully height: {oct.FadedGullyHeight:F6}");
            sb.AppendLine($"  Sloping (sine slope len): {oct.Sloping:F6}");
            sb.AppendLine($"  New mask (slope sensitivity): {oct.NewMask:F6}");
            sb.AppendLine($"  Softened existing mask: {oct.SoftenedExistingMask:F6}");
            sb.AppendLine($"  Combi mask (after): {oct.CombiMaskAfter:F6}");
            sb.AppendLine($"  Ridge map combi mask (before): {oct.RidgeMapCombiMaskBefore:F6}");
            sb.AppendLine($"  New ridge map mask: {oct.NewRidgeMapMask:F6}");
            sb.AppendLine();
        }

        sb.AppendLine("=== Final Results ===");
        sb.AppendLine($"Ridge map fade target: {diag.FinalRidgeMapFadeTarget:F6}");
        sb.AppendLine($"Ridge map combi mask: {diag.FinalRidgeMapCombiMask:F6}");
        sb.AppendLine($"Ridge map value: {diag.FinalRidgeMap:F6}");
        sb.AppendLine($"Diagnostic absolute height: {diag.FinalAbsoluteHeight:F3}");
        sb.AppendLine($"Normal Evaluate() result: absoluteHeight={actualResult.AbsoluteHeight:F3}, ridge={actualResult.RidgeMap:F6}");

        // Ridge map value normalized to 0-1
        float ridgeNormalized = (diag.FinalRidgeMap + 1f) * 0.5f;
        sb.AppendLine($"Ridge map normalized (0-1): {ridgeNormalized:F6}");

        sb.AppendLine($"  (< 0.4 = drainage/blue, >= 0.4 = ridge/warm)");

        return TextCommandResult.Success(sb.ToString());
    }

    /// <summary>
    /// Snaps the player to the centre of their small chunk, draws the chosen mode there with the
    /// noise debug flag on, and restores the flag afterwards.
    /// </summary>
    private TextCommandResult GenerateErosionMap(TextCommandCallingArgs args, ErosionDebugMode mode, string filename)
    {
        bool isAdmin = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege("root");

        if (!isAdmin)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        EntityPos playerPos = args.Caller.Player.Entity.Pos;
        int playerX = (int)playerPos.X;
        int playerZ = (int)playerPos.Z;

        // Calculate center position (round down to nearest chunk boundary, then to center)
        WorldMapCoordinate worldPos = new WorldMapCoordinate(playerX, playerZ);
        // Converting to a small chunk and back to its centre makes every position inside one chunk
        // produce the same map.
        SmallChunkMapCoordinate smallChunkPos = worldPos.ToSmallChunkCoordinate();
        WorldMapCoordinate centerWorldPos = smallChunkPos.GetCenterWorldCoordinate();

        // Create debug map generator with specified mode
        MapLayerDebugErosion debugMapLayer = new MapLayerDebugErosion(
            watershedsMod.api.World.Seed,
            watershedsMod.serverAPI,
            watershedsMod.terrainSampler,
            mode);
        // This is a global static flag on NoiseBase that is set while drawing. Its previous value
        // is restored afterwards, so later noise use in the session is not affected.
        var previousNoiseDebug = NoiseBase.Debug;
        NoiseBase.Debug = true;
        try
        {
            // The size argument is a fixed 96 here, while the large-scale commands pass
            // DEBUG_MAP_RESOLUTION_IN_PIXELS.
            debugMapLayer.DebugDrawBitmap(
                DebugDrawMode.RGB,
                centerWorldPos.X,
                centerWorldPos.Z,
                96,
                filename);
        }
        finally
        {
            // Runs even if drawing throws, so the exception propagates with the global flag
            // already restored.
            NoiseBase.Debug = previousNoiseDebug;
        }

        return TextCommandResult.Success($"Erosion map ({mode}) saved to game root folder as '{filename}.png'.");
    }
}
