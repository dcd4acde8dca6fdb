/*
 * Server chat-command handlers for admin diagnostics of watershed world generation. Most handlers
 * first require the "admin" or root privilege. They then read the caller's position, convert it to
 * 32-block small-chunk coordinates, and query state reached through the mod instance passed to the
 * constructor: chunk profiles, generation-time and iteration debug maps, groundwater flow, ocean
 * and coastal map opacity, queue status and river diagnostics. The static handlers work only on
 * the global profilers and need no instance. One handler rewrites the climate maps of loaded
 * regions in place. Every result, including a refused privilege check, goes back to the caller as
 * text in a TextCommandResult.
 */
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.Server;
using Vintagestory.ServerMods;
using Watersheds.Config;
using Watersheds.Groundwater;
using Watersheds.WorldGen;
using Watersheds.WorldGen.Coordinates;
using static Watersheds.WorldGen.Mapping;
using Watersheds.WorldGen.Terrain;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline;
using Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages;
using Watersheds.DebugMaps;
using Watersheds.Profiling;

namespace Watersheds.Commands;

public class UtilityCommands
{
    /// <summary>
    /// The mod instance that most instance handlers read for generation state, API handles and map
    /// generators; it is set once in the constructor and never reassigned.
    /// </summary>
    WatershedsMod kp;

    /// <summary>
    /// Stores the mod instance; the class keeps no other state, so after construction the handlers
    /// can run in any order.
    /// </summary>
    public UtilityCommands(WatershedsMod watershedsMod)
    {
       kp = watershedsMod;
    }

    /// <summary>
    /// Finds the watershed chunk that contains the caller's block column and returns that chunk's
    /// detailed profiling report.
    /// </summary>
    public TextCommandResult CmdSmallChunkProfile(TextCommandCallingArgs args)
    {
        // The privilege may come from the "admin" string or from root. A refusal returns Success
        // rather than Error, so the caller sees it as ordinary output.
        bool hasPrivilege = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege(Privilege.root);
        if (!hasPrivilege)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }
        
        // Get player's current position
        EntityPos playerPos = args.Caller.Player.Entity.Pos;
        // The cast truncates toward zero, so a fractional position such as X = -0.5 becomes 0, not
        // -1, before the chunk mapping.
        int blockX = (int)playerPos.X;
        int blockZ = (int)playerPos.Z;
        
        // Convert to small chunk coordinates
        var smallChunkCoord = Mapping.WorldToMapChunkCoordinate(blockX, blockZ);
        
        // Get the watershed chunk at this position
        var tryFindChunkResult = kp.watershedGeneration.TryFindChunkWithCoordinates(smallChunkCoord, out var chunk);
        // Every TryFindChunkResult other than Found is reported as a missing chunk, with the
        // small-chunk coordinates that were searched.
        if (tryFindChunkResult != TryFindChunkResult.Found)
        {
            return TextCommandResult.Error($"No small chunk found at X:{smallChunkCoord.X}, Z:{smallChunkCoord.Z}");
        }
        
        // Return the detailed profile report
        return TextCommandResult.Success(chunk.Profile.GetDetailedReport());

    }

    /// <summary>
    /// Maps the caller's position to a small chunk, converts that to its containing large chunk,
    /// and returns the large chunk's profile report from chunk storage.
    /// </summary>
    public TextCommandResult CmdLargeChunkProfile(TextCommandCallingArgs args)
    {
        bool hasPrivilege = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege(Privilege.root);
        if (!hasPrivilege)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        // Get player's current position
        EntityPos playerPos = args.Caller.Player.Entity.Pos;
        int blockX = (int)playerPos.X;
        int blockZ = (int)playerPos.Z;
        
        // Convert to chunk coordinates (small chunk - 32x32)
        var smallChunkCoord = Mapping.WorldToMapChunkCoordinate(blockX, blockZ);
        
        // Convert to large chunk coordinates
        var largeChunkCoord = smallChunkCoord.ToLargeChunkCoordinate();
        
        // Get the large chunk from storage
        var largeChunk = kp.watershedGeneration.chunkStorage.GetLarge((largeChunkCoord.X, largeChunkCoord.Z));
        // GetLarge returning null means no large chunk is stored for that coordinate, so there is
        // no profile to report.
        if (largeChunk == null)
        {
            return TextCommandResult.Error($"No large chunk found at X:{largeChunkCoord.X}, Z:{largeChunkCoord.Z}");
        }
        
        // Return the detailed profile report
        return TextCommandResult.Success(largeChunk.Profile.GetDetailedReport());
    }

    /// <summary>
    /// Draws a generation-time debug bitmap of small chunks around the caller's world position.
    /// NoiseBase.Debug is forced on only while the bitmap is drawn.
    /// </summary>
    public TextCommandResult CmdWatershedChunkProfiledGenTimeMap(TextCommandCallingArgs args)
    {
        bool hasPrivilege = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege(Privilege.root);
        if (!hasPrivilege)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        // Get player's current position (world coordinates)
        EntityPos playerPos = args.Caller.Player.Entity.Pos;
        int worldX = (int)playerPos.X;
        int worldZ = (int)playerPos.Z;

        // The global flag's earlier value is saved so that the finally block restores it exactly
        // rather than simply clearing it.
        var previousNoiseDebug = NoiseBase.Debug;
        try
        {
            // Create debug layer and pass player position directly
            var debuglayer = new MapLayerDebugSmallChunkProfiledGenTime(kp.api.World.Seed, kp.serverAPI, kp.watershedGeneration);
            // This is a static flag. It is set before drawing and restored after it.
            NoiseBase.Debug = true;
            // Draws in RGB mode at the configured resolution under the given map name. An
            // ArgumentOutOfRangeException from this call is taken to mean that too few chunks
            // around the caller have been generated.
            debuglayer.DebugDrawBitmap(DebugDrawMode.RGB, worldX, worldZ, WatershedsConfigAccess.DEBUG_MAP_RESOLUTION_IN_PIXELS, "GenerationPerformanceMap");
        }
        catch (ArgumentOutOfRangeException e)
        {
            // The finally block still runs before this Error is returned, so the debug flag is
            // restored on this path too.
            return TextCommandResult.Error($"WatershedsMod: Not enough chunks generated around the player for the debug map to be created. Move around to generate enough chunks in the area for the map.");
        }
        finally
        {
            // Runs on success, on the handled exception and on any other exception, so the static
            // flag never stays on after the command.
            NoiseBase.Debug = previousNoiseDebug;
        }

        // The drawn bitmap is the output, so the chat reply is empty.
        return TextCommandResult.Success("");
    }

    /// <summary>
    /// Same flow as the small-chunk generation-time map, but uses the large-chunk debug layer and a
    /// separate map name.
    /// </summary>
    public TextCommandResult CmdLargeChunkProfiledGenTimeMap(TextCommandCallingArgs args)
    {
        bool hasPrivilege = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege(Privilege.root);
        if (!hasPrivilege)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        // Get player's current position (world coordinates)
        EntityPos playerPos = args.Caller.Player.Entity.Pos;
        int worldX = (int)playerPos.X;
        int worldZ = (int)playerPos.Z;

        var previousNoiseDebug = NoiseBase.Debug;
        try
        {
            // Create debug layer and pass player position directly
            var debuglayer = new MapLayerDebugLargeChunkProfiledGenTime(kp.api.World.Seed, kp.serverAPI, kp.watershedGeneration);
            // The flag is set inside the try, after the layer is built, so the finally block
            // covers every path where the flag has changed.
            NoiseBase.Debug = true;
            debuglayer.DebugDrawBitmap(DebugDrawMode.RGB, worldX, worldZ, WatershedsConfigAccess.DEBUG_MAP_RESOLUTION_IN_PIXELS, "LargeChunkGenerationPerformanceMap");
        }
        catch (ArgumentOutOfRangeException e)
        {
            return TextCommandResult.Error($"WatershedsMod: Not enough large chunks generated around the player for the debug map to be created. Move around to generate enough chunks in the area for the map.");
        }
        finally
        {
            NoiseBase.Debug = previousNoiseDebug;
        }

        return TextCommandResult.Success("");
    }

    /// <summary>
    /// Draws the iteration-number map at five times the configured debug resolution. This handler
    /// has no catch, so a drawing exception reaches the caller; the finally block still restores
    /// NoiseBase.Debug.
    /// </summary>
    public TextCommandResult CmdIterationNumberMap(TextCommandCallingArgs args)
    {
        bool hasPrivilege = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege(Privilege.root);
        if (!hasPrivilege)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        // Get player's current position in player's current (world)  reference frame
        EntityPos playerPos = args.Caller.Player.Entity.Pos;
        int worldX = (int)playerPos.X;
        int worldZ = (int)playerPos.Z;

        // Create debug layer and pass player position directly
        var debuglayer = new MapLayerDebugSmallChunkIterationNumbers(kp.api.World.Seed, kp.serverAPI, kp.watershedGeneration);
        // The previous value is saved and the flag is set right before the try, with nothing in
        // between that can throw.
        var previousNoiseDebug = NoiseBase.Debug;
        NoiseBase.Debug = true;
        try
        {
            debuglayer.DebugDrawBitmap(DebugDrawMode.RGB, worldX, worldZ, WatershedsConfigAccess.DEBUG_MAP_RESOLUTION_IN_PIXELS * 5, "iteration_number_map");
        }
        finally
        {
            NoiseBase.Debug = previousNoiseDebug;
        }

        return TextCommandResult.Success("");
    }

    /// <summary>
    /// Estimates groundwater flow at the caller's block by bilinearly interpolating the flow
    /// magnitudes of the current chunk and its +X, +Z and +X+Z neighbours. It converts that flow
    /// into a depth using the configured threshold and maximum depth, then appends the groundwater
    /// data stored in the chunk's moddata for comparison.
    /// </summary>
    public TextCommandResult CmdGroundwaterFlow(TextCommandCallingArgs args)
    {
        bool hasPrivilege = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege(Privilege.root);
        if (!hasPrivilege)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }
        // Get player position
        IServerPlayer? player = args.Caller.Player as IServerPlayer;
        // A caller that is not an IServerPlayer, or has no entity, gets an Error instead of a
        // NullReferenceException further down.
        if (player?.Entity == null)
        {
            return TextCommandResult.Error("Player entity not found");
        }

        BlockPos playerBlockPos = player.Entity.Pos.AsBlockPos;
        int blockX = playerBlockPos.X;
        int blockZ = playerBlockPos.Z;

        // Get chunk coordinates
        var smallChunkCoord = Mapping.WorldToMapChunkCoordinate(blockX, blockZ);

        // Get the 4 chunk flow magnitudes at this chunk position
        double chunkFlowMag = GetChunkFlowMagnitude(smallChunkCoord.X, smallChunkCoord.Z);
        // Each neighbour is looked up independently: a missing chunk contributes 0 and a drain
        // chunk contributes the fixed large value from GetChunkFlowMagnitude.
        double chunkFlowMagEast = GetChunkFlowMagnitude(smallChunkCoord.X + 1, smallChunkCoord.Z);
        double chunkFlowMagSouth = GetChunkFlowMagnitude(smallChunkCoord.X, smallChunkCoord.Z + 1);
        double chunkFlowMagSouthEast = GetChunkFlowMagnitude(smallChunkCoord.X + 1, smallChunkCoord.Z + 1);

        // Interpolate at player position
        int localX = blockX - (smallChunkCoord.X * 32);
        int localZ = blockZ - (smallChunkCoord.Z * 32);
        if (localX < 0) localX += 32;
        if (localZ < 0) localZ += 32;

        // Dividing by 31 makes local 0 give t = 0 and local 31 give t = 1, so the last column
        // takes the neighbour's value fully; localX = 15 gives tx ≈ 0.484.
        float tx = localX / 31f;
        float tz = localZ / 31f;

        // Interpolates along X on the north row and the south row, then along Z between them. With
        // corners 10, 30, 10, 30 and tx = 0.5, both rows give 20, so the result is 20.
        double interpolatedFlow = Lerp(
            Lerp(chunkFlowMag, chunkFlowMagEast, tx),
            Lerp(chunkFlowMagSouth, chunkFlowMagSouthEast, tx),
            tz);

        // Calculate depth using current config
        double threshold = WatershedsConfigAccess.GROUNDWATER_FLOW_THRESHOLD;
        int maxDepth = WatershedsConfigAccess.GROUNDWATER_MAX_DEPTH;
        // The ratio is capped at 1, so any flow at or above the threshold gives the full max
        // depth. With threshold 100, flow 50 and maxDepth 8, depth = (int)(0.5 × 8) = 4; zero or
        // negative flow gives depth 0.
        double depthRatio = Math.Min(interpolatedFlow / threshold, 1.0);
        int depth = interpolatedFlow > 0 ? (int)(depthRatio * maxDepth) : 0;

        // Check stored data at this position
        string storedDataInfo = "";
        // The small-chunk coordinates are used directly as the chunk's X and Z index, with chunk Y
        // 0. A chunk that is not loaded simply adds no stored-data section.
        IServerChunk? chunk = kp.serverAPI.WorldManager.GetChunk(smallChunkCoord.X, 0, smallChunkCoord.Z);
        if (chunk != null)
        {
            // The data is read from the "watershedGroundwater" moddata key. If nothing is stored
            // there, the report omits the stored section.
            byte[]? serializedData = chunk.GetModdata("watershedGroundwater");
            if (serializedData != null)
            {
                try
                {
                    GroundwaterColumnData? terrainData = SerializerUtil.Deserialize<GroundwaterColumnData>(serializedData);
                    // Per-column arrays are row-major by Z then X, so local (3, 2) maps to index 2
                    // × 32 + 3 = 67.
                    int localIdx = localZ * 32 + localX;
                    int surfaceY = terrainData.SurfaceY[localIdx];
                    int groundwaterDepth = terrainData.GroundwaterDepth[localIdx];

                    // A stored depth of 2 or less means no groundwater in this column. Above that,
                    // 2 is subtracted from both the surface and the depth. Example: surface 100
                    // and stored depth 7 give a groundwater top of 98 and 5 blocks, so the zone is
                    // Y 94..98.
                    if (groundwaterDepth <= 2)
                    {
                        storedDataInfo = $"\nStored Data:\n" +
                            $"  Surface Y: {surfaceY}\n" +
                            $"  Stored depth: {groundwaterDepth} (no groundwater)\n" +
                            $"  Player Y: {playerBlockPos.Y}";
                    }
                    else
                    {
                        int groundwaterSurfaceY = surfaceY - 2;
                        int actualDepth = groundwaterDepth - 2;
                        int groundwaterBottomY = groundwaterSurfaceY - actualDepth;
                        // The zone check excludes groundwaterBottomY itself, which matches the
                        // reported range starting at bottom + 1.
                        bool isInZone = playerBlockPos.Y <= groundwaterSurfaceY && playerBlockPos.Y > groundwaterBottomY;

                        storedDataInfo = $"\nStored Data:\n" +
                            $"  Surface Y: {surfaceY}\n" +
                            $"  Stored depth: {groundwaterDepth} ({actualDepth} groundwater blocks)\n" +
                            $"  Groundwater zone: Y {groundwaterBottomY + 1} to {groundwaterSurfaceY}\n" +
                            $"  Player Y: {playerBlockPos.Y} ({(isInZone ? "IN ZONE" : "outside zone")})";
                    }
                }
                catch
                {
                    // Any failure while deserializing or indexing the stored arrays, including a
                    // null deserialization result, becomes this note instead of failing the whole
                    // command.
                    storedDataInfo = "\n(Could not read stored groundwater data)";
                }
            }
        }

        // Format the output
        string info = $"Groundwater Flow at ({blockX}, {blockZ}):\n" +
            $"Chunk: ({smallChunkCoord.X}, {smallChunkCoord.Z})\n" +
            $"Local pos: ({localX}, {localZ})\n" +
            $"Corner flows:\n" +
            $"  NW (current): {chunkFlowMag:F1}\n" +
            $"  NE (+X): {chunkFlowMagEast:F1}\n" +
            $"  SW (+Z): {chunkFlowMagSouth:F1}\n" +
            $"  SE (+X+Z): {chunkFlowMagSouthEast:F1}\n" +
            $"Interpolated flow: {interpolatedFlow:F1}\n" +
            $"Flow threshold: {threshold:F1}\n" +
            $"Calculated depth: {depth} blocks" +
            storedDataInfo;

        return TextCommandResult.Success(info);
    }

    /// <summary>
    /// Returns one chunk's flow magnitude for interpolation. A chunk that is not found gives 0, a
    /// drain-type chunk gives a fixed large value, and any other chunk gives the magnitude of its
    /// last flow stage, or 0 when that data is absent.
    /// </summary>
    private double GetChunkFlowMagnitude(int chunkX, int chunkZ)
    {
        var chunkCoord = new SmallChunkMapCoordinate(chunkX, chunkZ);
        var tryResult = kp.watershedGeneration.TryFindChunkWithCoordinates(chunkCoord, out var chunk);

        if (tryResult != TryFindChunkResult.Found || chunk == null)
        {
            return 0;
        }

        if (chunk.Type.IsDrainType())
        {
            // This fixed value replaces the drain's own flow data, which pulls the interpolated
            // flow near a drain sharply upward.
            return 99999;
        }

        // The null-conditional chain yields 0 when WaterFlowData or its last stage has not been
        // computed yet.
        return chunk.WaterFlowData?.CurrentLastFlowStage?.Magnitude ?? 0;
    }

    /// <summary>
    /// Plain linear interpolation without clamping: t = 0 returns a, t = 1 returns b, and a t
    /// outside 0..1 extrapolates.
    /// </summary>
    private static double Lerp(double a, double b, double t)
    {
        return a + (b - a) * t;
    }

    // Clears all stream map caches - useful for testing changes to stream maps
    public TextCommandResult CmdClearStreamMaps(TextCommandCallingArgs args)
    {
        bool hasPrivilege = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege(Privilege.root);
        if (!hasPrivilege)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        try
        {
            // Any exception from clearing the cache is returned as an Error carrying its message,
            // instead of propagating.
            kp.watershedGeneration.chunkStorage.ClearStreamMapCache();
            return TextCommandResult.Success("Stream map caches cleared successfully.\nStream maps will regenerate from existing watershed data on next access.");
        }
        catch (Exception e)
        {
            return TextCommandResult.Error("Failed to clear stream map cache: " + e.Message);
        }
    }

    /// <summary>
    /// Static report of the global profilers. It first refreshes cache sizes through the mod's work
    /// coordinator so the coordinator report is current, then concatenates the work-unit,
    /// coordinator and terrain-sampling reports.
    /// </summary>
    public static TextCommandResult CmdGlobalProfile(TextCommandCallingArgs args)
    {
        bool hasPrivilege = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege(Privilege.root);
        if (!hasPrivilege)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        // Update cache sizes before reporting
        try
        {
            // The null-conditional chain turns a missing mod instance, generation or coordinator
            // into a no-op, and the empty catch swallows any other failure so the report is still
            // produced.
            WatershedsMod.Instance?.watershedGeneration?.WorkCoordinator?.UpdateCacheSizesForProfiler();
        }
        catch { /* Ignore if no coordinator yet */ }

        string workUnitReport = GlobalWorkUnitProfiler.GetReport();
        string coordReport = GlobalWorkCoordinatorProfiler.GetReport();
        string terrainReport = GlobalTerrainSampleProfiler.GetReport();
        return TextCommandResult.Success(workUnitReport + coordReport + terrainReport);
    }

    public static TextCommandResult CmdResetGlobalProfile(TextCommandCallingArgs args)
    {
        bool hasPrivilege = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege(Privilege.root);
        if (!hasPrivilege)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        // Resets all four global profilers, including the GC allocation tracker that the combined
        // report leaves out.
        GlobalWorkUnitProfiler.Reset();
        GlobalWorkCoordinatorProfiler.Reset();
        GlobalTerrainSampleProfiler.Reset();
        GCAllocationProfiler.Reset();
        return TextCommandResult.Success("Global profiling counters have been reset (work units, coordinator overhead, terrain sampling, and GC allocation tracking).");
    }

    public static TextCommandResult CmdGCProfile(TextCommandCallingArgs args)
    {
        bool hasPrivilege = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege(Privilege.root);
        if (!hasPrivilege)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        // Returns the GC allocation report accumulated since the last reset, including data from
        // snapshots.
        return TextCommandResult.Success(GCAllocationProfiler.GetReport());
    }

    public static TextCommandResult CmdGCSnapshot(TextCommandCallingArgs args)
    {
        bool hasPrivilege = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege(Privilege.root);
        if (!hasPrivilege)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        // Records a snapshot in the GC allocation profiler; its data appears in later gcprofile
        // reports.
        GCAllocationProfiler.TakeSnapshot();
        return TextCommandResult.Success("GC snapshot taken. Use /watersheds gcprofile to view accumulated data.");
    }

    /// <summary>
    /// Reports the ocean map value at the caller's block. It works out the region and the chunk's
    /// corner within it, fetches the ocean region map from ThreadSafeRegionCache, reads the four
    /// corner values for this chunk, bilinearly interpolates them at the block, and labels the
    /// result.
    /// </summary>
    public TextCommandResult CmdOceanMapOpacity(TextCommandCallingArgs args)
    {
        bool hasPrivilege = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege(Privilege.root);
        if (!hasPrivilege)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        // Get player's current position
        EntityPos playerPos = args.Caller.Player.Entity.Pos;
        int blockX = (int)playerPos.X;
        int blockZ = (int)playerPos.Z;

        // Convert to chunk coordinates
        var smallChunkCoord = Mapping.WorldToMapChunkCoordinate(blockX, blockZ);

        // Calculate region coordinates manually (like how MapLayerBase does it)
        int chunkRegionSizeInChunks = MagicNum.ChunkRegionSizeInChunks;
        // Division gives the region and the remainder gives the chunk's cell within it. With N
        // chunks per region, small chunk X = 2N + 3 gives region 2 and corner 3.
        var regionCoord = new MapCoordinate(
            smallChunkCoord.X / chunkRegionSizeInChunks,
            smallChunkCoord.Z / chunkRegionSizeInChunks
        );
        var cornerWithinRegion = new MapCoordinate(
            smallChunkCoord.X % chunkRegionSizeInChunks,
            smallChunkCoord.Z % chunkRegionSizeInChunks
        );

        // Get the ocean map
        int sizedMapRegionSize = kp.serverAPI.WorldManager.RegionSize;
        // The ocean map here always uses a blur radius of 5, while the coastal command reads its
        // blur radius from config.
        int blurRadius = 5; // Ocean map uses default blur
        var oceanMap = ThreadSafeRegionCache.GetRegionMap(regionCoord, sizedMapRegionSize, blurRadius,
            TerraGenConfig.oceanMapScale, kp.OceanDepthGenerator, "ocean");

        // Sample the 4 corners
        var cornerValues = new RegionMapCorners(oceanMap, chunkRegionSizeInChunks, cornerWithinRegion);

        // Calculate local position within chunk
        int localX = blockX - (smallChunkCoord.X * 32);
        int localZ = blockZ - (smallChunkCoord.Z * 32);

        // Ocean map values are at 1/32 scale of block resolution
        float scaleDivisor = 1f / 32f;

        // Bilinear interpolate
        float tx = localX * scaleDivisor;
        float tz = localZ * scaleDivisor;
        float opacity = GameMath.BiLerp(
            cornerValues.UpLeft, cornerValues.UpRight,
            cornerValues.BotLeft, cornerValues.BotRight,
            tx, tz);

        // Interpret
        string interpretation;
        // Values are on a 0..255 scale: below 1 is land, above 254 is full ocean, and values in
        // between split at 128. For example, 200 is reported as mostly ocean.
        if (opacity < 1f)
            interpretation = "Land (no ocean)";
        else if (opacity > 254f)
            interpretation = "Full ocean";
        else if (opacity < 128f)
            interpretation = "Mostly land (coastal)";
        else
            interpretation = "Mostly ocean (coastal)";

        return TextCommandResult.Success(
            $"Ocean opacity at player position:\n" +
            $"  World pos: X:{blockX}, Z:{blockZ}\n" +
            $"  Chunk: X:{smallChunkCoord.X}, Z:{smallChunkCoord.Z}\n" +
            $"  Block in chunk: X:{localX}, Z:{localZ}\n" +
            $"  Corner values: UL:{cornerValues.UpLeft}, UR:{cornerValues.UpRight}, BL:{cornerValues.BotLeft}, BR:{cornerValues.BotRight}\n" +
            $"  Ocean opacity (interpolated): {opacity:F1}/255\n" +
            $"  Interpretation: {interpretation}");
    }

    /// <summary>
    /// Returns the work coordinator's queue summary. Any exception, including a null coordinator,
    /// becomes an Error carrying its message.
    /// </summary>
    public TextCommandResult CmdQueueStatus(TextCommandCallingArgs args)
    {
        bool hasPrivilege = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege(Privilege.root);
        if (!hasPrivilege)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        try
        {
            string statusSummary = kp.watershedGeneration.WorkCoordinator.GetQueueStatusSummary();
            return TextCommandResult.Success(statusSummary);
        }
        catch (Exception e)
        {
            return TextCommandResult.Error("Failed to get queue status: " + e.Message);
        }
    }

    /// <summary>
    /// Reports the coastal map value at the caller's block, the zone it falls in and the terrain
    /// distortion it produces. The region, corner and interpolation steps mirror the ocean command,
    /// but it uses the coastal generator and the configured blur radius.
    /// </summary>
    public TextCommandResult CmdCoastalMapOpacity(TextCommandCallingArgs args)
    {
        bool hasPrivilege = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege(Privilege.root);
        if (!hasPrivilege)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        // When the coastal effect is off in config, the command stops here with a Success message
        // and samples nothing.
        if(!WatershedsConfigAccess.ENABLE_COASTAL_MAP_EFFECT)
        {
            return TextCommandResult.Success("Coastal effect is disabled in config.");
        }

        // Get player's current position
        EntityPos playerPos = args.Caller.Player.Entity.Pos;
        int blockX = (int)playerPos.X;
        int blockZ = (int)playerPos.Z;

        // Convert to chunk coordinates
        SmallChunkMapCoordinate smallChunkCoord = Mapping.WorldToMapChunkCoordinate(blockX, blockZ);

        // Calculate region coordinates manually (like how MapLayerBase does it)
        int chunkRegionSizeInChunks = MagicNum.ChunkRegionSizeInChunks;
        var regionCoord = new MapCoordinate(
            smallChunkCoord.X / chunkRegionSizeInChunks,
            smallChunkCoord.Z / chunkRegionSizeInChunks
        );
        var cornerWithinRegion = new MapCoordinate(
            smallChunkCoord.X % chunkRegionSizeInChunks,
            smallChunkCoord.Z % chunkRegionSizeInChunks
        );

        // Get the coastal map with configured blur
        int blurRadius = WatershedsConfigAccess.COASTAL_MAP_BLUR_RADIUS;
        int sizedMapRegionSize = kp.serverAPI.WorldManager.RegionSize;
        // The map is fetched under the "coastal" key with the configured blur, the ocean map scale
        // and the coastal generator.
        var coastalMap = ThreadSafeRegionCache.GetRegionMap(regionCoord, sizedMapRegionSize, blurRadius,
            TerraGenConfig.oceanMapScale, kp.CoastalGenerator, "coastal");

        // Sample the 4 corners
        var cornerValues = new RegionMapCorners(coastalMap, chunkRegionSizeInChunks, cornerWithinRegion);

        // Calculate local position within chunk
        int localX = blockX - (smallChunkCoord.X * 32);
        int localZ = blockZ - (smallChunkCoord.Z * 32);

        // Coastal map values are at 1/32 scale of block resolution
        float scaleDivisor = 1f / 32f;

        // Bilinear interpolate
        float tx = localX * scaleDivisor;
        float tz = localZ * scaleDivisor;
        float coastalOpacity = GameMath.BiLerp(
            cornerValues.UpLeft, cornerValues.UpRight,
            cornerValues.BotLeft, cornerValues.BotRight,
            tx, tz);

        // Get config values for thresholds and limits
        float coastlinePercentile = WatershedsConfigAccess.COASTLINE_PERCENTILE;
        float inlandLiftPercentile = WatershedsConfigAccess.INLAND_LIFT_PERCENTILE;
        float maxRaising = WatershedsConfigAccess.INLAND_TERRAIN_MAX_RAISING;
        float maxLowering = WatershedsConfigAccess.COASTAL_TERRAIN_MAX_LOWERING;

        // Interpret the value (normalized 0-1)
        float normalized = coastalOpacity / 255f;
        string zone;
        if (normalized >= coastlinePercentile)
            zone = "Coastal zone (full lowering)";
        else if (normalized >= inlandLiftPercentile)
            zone = "Transition zone (lowering fading in)";
        else if (normalized > 0f)
            zone = "Inland zone (raising fading out)";
        else
            zone = "Inland (full raising)";

        // Calculate the actual distortion amount
        float distortionAmount = TerrainGenerationLib.CalcCoastalTerrainDistortion(normalized);

        return TextCommandResult.Success(
            $"Coastal map at player position:\n" +
            $"  World pos: X:{blockX}, Z:{blockZ}\n" +
            $"  Coastal opacity: {coastalOpacity:F1}/255 ({normalized * 100f:F1}%)\n" +
            $"  Zone: {zone}\n" +
            $"Coastal Distortion:\n" +
            $"  Distortion at this position: {distortionAmount:F1} blocks ({(distortionAmount < 0 ? "raising" : (distortionAmount > 0 ? "lowering" : "neutral"))})\n" +
            $"  Max lowering: {maxLowering:F1} blocks\n" +
            $"  Max raising: {maxRaising:F1} blocks\n" +
            $"Config:\n" +
            $"  Blur: {blurRadius}, Max lower: {maxLowering}, Max raise: {maxRaising}\n" +
            $"  Lowering %: {coastlinePercentile * 100f:F0}%, Lift %: {inlandLiftPercentile * 100f:F0}%");
    }

    /// <summary>
    /// Forces regeneration of climate maps for all currently loaded regions.
    /// </summary>
    public TextCommandResult CmdRegenerateAllClimateMaps(TextCommandCallingArgs args)
    {
        bool hasPrivilege = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege(Privilege.root);
        if (!hasPrivilege)
        {
            return TextCommandResult.Success("This command is for admins only.");
        }

        // The null-conditional returns null when the gen maps object or its climate layer does not
        // exist yet, and the command errors instead of generating anything.
        MapLayerBase? climateGen = kp.watershedsGenMaps?.climateGen;
        if(climateGen == null)
        {
            return TextCommandResult.Error("Climate generator not initialized. WatershedsGenMaps may not have run InitWorldGen yet.");
        }

        int regionSize = kp.serverAPI.WorldManager.RegionSize;
        // Padding of 2 cells on each side. With, for example, a region size of 512 and a climate
        // scale of 32, sizedRegionSize is 16 and each generated layer is 20 × 20.
        int blurRadius = 2;
        int sizedRegionSize = regionSize / TerraGenConfig.climateMapScale;

        // Get all currently loaded map regions
        var loadedRegions = kp.serverAPI.WorldManager.AllLoadedMapRegions;

        if(loadedRegions == null || loadedRegions.Count == 0)
        {
            return TextCommandResult.Error("No map regions are currently loaded.");
        }

        int regenerated = 0;
        int errors = 0;

        foreach(var kvp in loadedRegions)
        {
            // Parse the 2D index back to region coordinates
            long index2d = kvp.Key;
            // Unpacks the key into region X and Z, which the layer origin calculation and the
            // warning log both need.
            var regionPos = kp.serverAPI.WorldManager.MapRegionPosFromIndex2D(index2d);
            int regionX = regionPos.X;
            int regionZ = regionPos.Z;
            var mapRegion = kvp.Value;

            // A null region entry is counted as a failure and skipped, without being logged.
            if(mapRegion == null)
            {
                errors++;
                continue;
            }

            try
            {
                int[] climateData;
                // Locking on the generator serializes these GenLayer calls with any other code
                // that locks the same object.
                lock(climateGen)
                {
                    // The origin is shifted back by the blur radius and the size grows by twice
                    // that, so the padding surrounds the region on every side.
                    climateData = climateGen.GenLayer(
                        regionX * sizedRegionSize - blurRadius,
                        regionZ * sizedRegionSize - blurRadius,
                        sizedRegionSize + 2 * blurRadius,
                        sizedRegionSize + 2 * blurRadius
                    );
                }

                // Update the region's climate map data in place
                mapRegion.ClimateMap.Data = climateData;
                mapRegion.ClimateMap.Size = sizedRegionSize + 2 * blurRadius;
                mapRegion.ClimateMap.TopLeftPadding = blurRadius;
                mapRegion.ClimateMap.BottomRightPadding = blurRadius;

                // Mark dirty so it gets saved to disk
                mapRegion.DirtyForSaving = true;

                regenerated++;
            }
            catch(Exception e)
            {
                // A failure in one region is logged with its coordinates and counted, and the loop
                // continues with the next region.
                kp.serverAPI.Logger.Warning($"Failed to regenerate climate for region ({regionX}, {regionZ}): {e.Message}");
                errors++;
            }
        }

        string result = $"Climate maps regenerated for {regenerated} loaded regions.";
        if(errors > 0)
        {
            result += $"\n{errors} regions failed to update.";
        }
        result += "\n\nNote: Existing terrain blocks are unchanged.\nImmediate effects on:\n" +
            "  - Player body temperature\n" +
            "  - Crop growth rates\n" +
            "  - Beehive activity\n" +
            "  - Ice/snow melting (random ticks)\n" +
            "  - Entity spawn conditions\n\n" +
            "Use /wgen regen to also regenerate terrain.";

        return TextCommandResult.Success(result);
    }

    /// <summary>
    /// Reports river diagnostics for the caller's small chunk from the rivers compatibility patch.
    /// Unlike most commands here, it checks only that the rivers mod is loaded, not the caller's
    /// privilege.
    /// </summary>
    public TextCommandResult CmdRiverChunk(TextCommandCallingArgs args)
    {
        if (!WatershedsMod.IsRiversLoaded)
        {
            return TextCommandResult.Error("Rivers mod is not loaded.");
        }

        EntityPos playerPos = args.Caller.Player.Entity.Pos;
        int blockX = (int)playerPos.X;
        int blockZ = (int)playerPos.Z;

        SmallChunkMapCoordinate chunkCoord = Mapping.WorldToMapChunkCoordinate(blockX, blockZ);

        var diag = Patches.RiversCompatibility.GetRiverDiagnostics(chunkCoord.X, chunkCoord.Z);

        string info = $"River chunk info at X:{chunkCoord.X}, Z:{chunkCoord.Z}\n";
        info += $"  Has river (cached): {diag.HasRiver}\n";
        info += $"  Has segments (spatial query): {diag.HasSegments}\n";

        // Width and maximum stream length are queried only when the spatial query found segments
        // near the chunk.
        if (diag.HasSegments)
        {
            info += $"  Segments near chunk: {diag.SegmentCount}\n";
            info += $"  River total nodes: {diag.TotalNodes}\n";
            info += $"  Downstream: {diag.DownstreamNodes} nodes (~{diag.DownstreamChunks} chunks)\n";
            info += $"  Upstream: {diag.UpstreamNodes} nodes (~{diag.UpstreamChunks} chunks)\n";

            float riverWidth = Patches.RiversCompatibility.GetRiverWidthAtChunk(chunkCoord.X, chunkCoord.Z);
            int maxStreamLength = Patches.RiversCompatibility.MaxStreamLengthForRiverDrainChunk(chunkCoord.X, chunkCoord.Z);
            info += $"  River width at chunk: {riverWidth:F1} blocks\n";
            info += $"  Max stream length for this width: {maxStreamLength} chunks";
        }
        else
        {
            info += "  No river segments found near this chunk.";
        }

        return TextCommandResult.Success(info);
    }

    /// <summary>
    /// Debugs river carving at the caller's block column. It compares the live spatial influence,
    /// the cached per-chunk influence, the carve range derived from that cache, the riverDistance
    /// moddata and heightmaps, and the actual blocks around the caller's Y.
    /// </summary>
    public TextCommandResult CmdRiverBlockDebug(TextCommandCallingArgs args)
    {
        if (!WatershedsMod.IsRiversLoaded)
        {
            return TextCommandResult.Error("Rivers mod is not loaded.");
        }

        // The generic API is cast to the server API because the chunk and block accessors below
        // come from it.
        var sapi = kp.api as Vintagestory.API.Server.ICoreServerAPI;
        if (sapi == null)
        {
            return TextCommandResult.Error("Server API not available.");
        }

        EntityPos playerPos = args.Caller.Player.Entity.Pos;
        int blockX = (int)playerPos.X;
        int blockZ = (int)playerPos.Z;
        int playerY = (int)playerPos.Y;

        // Chunk and local coordinates here come from integer division by 32, not the mapping
        // helper. Block (70, 45) gives chunk (2, 1), local (6, 13) and mapIndex 13 × 32 + 6 = 422.
        int chunkX = blockX / 32;
        int chunkZ = blockZ / 32;
        int localX = blockX - chunkX * 32;
        int localZ = blockZ - chunkZ * 32;
        int mapIndex = localZ * 32 + localX;
        int mapSizeY = sapi.WorldManager.MapSizeY;
        int seaLevel = WatershedsMod.SeaLevel;

        string info = $"=== River Block Debug at X:{blockX}, Z:{blockZ} (Player Y:{playerY}) ===\n";
        info += $"Chunk: X:{chunkX}, Z:{chunkZ} | Local: X:{localX}, Z:{localZ} | MapIndex: {mapIndex}\n";
        info += $"SeaLevel: {seaLevel} | MapSizeY: {mapSizeY}\n\n";

        // Query spatial segments directly (live, not cached)
        info += "--- Spatial Query (live computation) ---\n";
        // Computed from river segments at call time, so it can differ from the cached values
        // produced during terrain generation.
        var liveInfluence = Patches.RiversCompatibility.GetRiverTerrainInfluenceAtWorldPosition(blockX, blockZ);
        info += $"  RiverLerp: {liveInfluence.RiverLerp:F6}\n";
        info += $"  IsInsideChannel: {liveInfluence.IsInsideChannel}\n";
        info += $"  BankFactor: {liveInfluence.BankFactor:F6}\n\n";

        // Check cached terrain gen influence
        var cachedInfluence = Patches.RiversCompatibility.GetCachedRiverInfluence(chunkX, chunkZ);
        info += "--- Cached Chunk River Data (from terrain gen) ---\n";
        // The index is checked against the cached array length before it is read; a missing cache
        // or a short cache both lead to the "no cached influence" branch.
        if (cachedInfluence != null && mapIndex < cachedInfluence.Length)
        {
            var col = cachedInfluence[mapIndex];
            info += $"  RiverDistance: {col.RiverDistance:F4}\n";
            info += $"  BankFactor: {col.BankFactor:F6}\n";
            info += $"  RiverLerp: {col.RiverLerp:F6}\n";
            info += $"  FlowVector: ({col.FlowVectorX:F4}, {col.FlowVectorZ:F4})\n";

            // Evaluate ShouldBeCarved for multiple Y levels
            info += "\n--- Carve Range (ShouldBeCarved) ---\n";
            // The carve half-height is BankFactor × (mapSizeY − seaLevel), centred on sea level.
            // With mapSizeY 256, seaLevel 110 and BankFactor 0.05, it is (int)7.3 = 7, so the
            // range is 103..117.
            int aboveSeaLevel = mapSizeY - seaLevel;
            int bankFactorBlocks = (int)(col.BankFactor * aboveSeaLevel);
            info += $"  aboveSeaLevel (mapSizeY - seaLevel): {aboveSeaLevel}\n";
            info += $"  bankFactorBlocks (BankFactor * aboveSeaLevel): {bankFactorBlocks}\n";
            int carveBottom = seaLevel - bankFactorBlocks;
            int carveTop = seaLevel + bankFactorBlocks;
            info += $"  Carve bottom (seaLevel - bankFactorBlocks): {carveBottom}\n";
            info += $"  Carve top (seaLevel + bankFactorBlocks): {carveTop}\n";
            info += $"  Inside channel (RiverDistance <= 0): {col.RiverDistance <= 0}\n";

            info += "\n--- ShouldBeCarved at key Y positions ---\n";
            // Check a range of Y values
            int yStart = Math.Max(1, carveBottom - 5);
            int yEnd = Math.Min(mapSizeY - 2, carveTop + 5);
            for (int testY = yStart; testY <= yEnd; testY++)
            {
                bool shouldCarve = Patches.RiversCompatibility.ShouldBeCarved(col, testY, seaLevel, mapSizeY);
                string marker = testY == playerY ? " <-- player" : "";
                string seaMarker = testY == seaLevel ? " [SEA LEVEL]" : "";
                info += $"  Y={testY}: {(shouldCarve ? "CARVE" : "skip")}{marker}{seaMarker}\n";
            }
        }
        else
        {
            info += "  No cached river influence found for this chunk.\n";
            info += "  (Chunk may not have been generated with river compat enabled)\n";
        }

        // Check chunk moddata riverDistance
        info += "\n--- Chunk Moddata (riverDistance) ---\n";
        // A null chunk or a chunk without a MapChunk is reported as not loaded.
        var chunk = sapi.World.BlockAccessor.GetChunk(chunkX, 0, chunkZ);
        if (chunk?.MapChunk != null)
        {
            // The riverDistance moddata is read as a ushort array and indexed with the same
            // per-column index as the cached influence.
            var riverDist = chunk.MapChunk.GetModdata<ushort[]>("riverDistance");
            if (riverDist != null && mapIndex < riverDist.Length)
            {
                info += $"  riverDistance[{mapIndex}]: {riverDist[mapIndex]}\n";
            }
            else
            {
                // Tells apart moddata that was never written from an array too short for this
                // index.
                info += $"  riverDistance moddata: {(riverDist == null ? "NOT SET" : "set but index out of range")}\n";
            }

            // Compare heightmap values
            if (mapIndex < chunk.MapChunk.WorldGenTerrainHeightMap.Length)
            {
                info += $"  WorldGenTerrainHeightMap: {chunk.MapChunk.WorldGenTerrainHeightMap[mapIndex]}\n";
                info += $"  RainHeightMap: {chunk.MapChunk.RainHeightMap[mapIndex]}\n";
            }
        }
        else
        {
            info += "  Chunk not loaded.\n";
        }

        // Check actual blocks at column from player Y down
        info += "\n--- Actual Blocks (around player Y) ---\n";
        var blockAccessor = sapi.World.BlockAccessor;
        // Lists blocks 10 above to 10 below the caller, clamped to the world's height range, from
        // top to bottom.
        int yMin = Math.Max(1, playerY - 10);
        int yMax = Math.Min(mapSizeY - 2, playerY + 10);
        var checkPos = new BlockPos(blockX, 0, blockZ);

        for (int y = yMax; y >= yMin; y--)
        {
            checkPos.Y = y;
            var block = blockAccessor.GetBlock(checkPos);
            // Fluids sit in a separate block layer, so the fluid at a position is read on its own
            // and shown next to the solid block. Block id 0 is shown as air.
            var fluid = blockAccessor.GetBlock(checkPos, BlockLayersAccess.Fluid);
            string blockName = block.Id != 0 ? $"{block.Code?.ToShortString() ?? "?"} (id:{block.Id})" : "air";
            string fluidInfo = fluid != null && fluid.Id != 0 ? $" | fluid: {fluid.Code?.ToShortString() ?? "?"}" : "";
            string marker = y == playerY ? " <-- player" : "";
            string seaMarker = y == seaLevel ? " [SEA LEVEL]" : "";
            info += $"  Y={y}: {blockName}{fluidInfo}{marker}{seaMarker}\n";
        }

        return TextCommandResult.Success(info);
    }

}
