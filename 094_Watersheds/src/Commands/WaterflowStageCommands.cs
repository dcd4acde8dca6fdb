/*
 * Admin chat command handlers for inspecting watershed water flow around the calling player. One
 * handler draws a grayscale debug bitmap for every water flow stage through the debug map layer.
 * The other two look up the small watershed chunk under the player in the mod's chunk storage and
 * report its flow magnitudes. All three use the same admin-or-root check and cut the player's
 * position down to integer world X and Z.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.ServerMods;
using Watersheds.Config;
using Watersheds.DebugMaps;
using Watersheds.WorldGen;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;
using static Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages.WaterFlowCommon;

namespace Watersheds.Commands
{
    public class WaterflowStageCommands
    {
        /// <summary>
        /// Supplies the world seed, the server API and the watershed generation state that the
        /// handlers read.
        /// </summary>
        private WatershedsMod mod;

        public WaterflowStageCommands(WatershedsMod watershedsMod)
        {
            mod = watershedsMod;
        }
        
        public TextCommandResult CmdWatershedFlowIterationMaps(TextCommandCallingArgs args)
        {
            // A caller without the privilege gets a success result carrying a refusal message, not
            // an error result.
            bool isAdmin = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege("root");
            if (!isAdmin) return TextCommandResult.Success("This command is for admins only.");

            EntityPos playerPosition = args.Caller.Player.Entity.Pos;
            // The cast truncates toward zero, so X = -3.7 becomes -3.
            int playerX = (int)playerPosition.X;
            int playerZ = (int)playerPosition.Z;

            // Saved so the global debug flag can be restored in finally, whether the loop
            // completes or throws.
            var previousNoiseDebug = NoiseBase.Debug;
            try
            {
                // The bound is inclusive, so FINAL_WATERFLOW_STAGE_INDEX + 1 maps are drawn,
                // starting at stage 0, each named FlowMapOnIteration followed by its index.
                for (int i = 0; i <= WatershedsConfigAccess.FINAL_WATERFLOW_STAGE_INDEX; ++i)
                {
                    MapLayerDebugSmallChunkFlowIteration mapLayerDebugSmallChunkFlowIteration = new MapLayerDebugSmallChunkFlowIteration(
                        mod.api.World.Seed,
                        mod.serverAPI,
                        mod.watershedGeneration,
                        flowIterationStage: i);
                    // Set before every draw so each debug layer is rendered with the global noise
                    // debug flag on.
                    NoiseBase.Debug = true;
                    mapLayerDebugSmallChunkFlowIteration.DebugDrawBitmap(DebugDrawMode.FirstByteGrayscale, playerX, playerZ, WatershedsConfigAccess.DEBUG_MAP_RESOLUTION_IN_PIXELS, "FlowMapOnIteration" + i);
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // An out-of-range access during drawing is reported as too few generated chunks
                // around the player; maps drawn in earlier iterations are not removed.
                return TextCommandResult.Error("WatershedsMod: Not enough chunks generated around the player for the waterflow iteration debug maps to be created. Move around to generate enough chunks in the area for the maps.");
            }
            finally
            {
                NoiseBase.Debug = previousNoiseDebug;
            }

            return TextCommandResult.Success();
        }

        public TextCommandResult CmdChunkDisplayInitialFlow(TextCommandCallingArgs args)
        {
            bool isAdmin = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege("root");
            if (!isAdmin) return TextCommandResult.Success("This command is for admins only.");

            EntityPos playerPosition = args.Caller.Player.Entity.Pos;
            int playerX = (int)playerPosition.X;
            int playerZ = (int)playerPosition.Z;

            // World block coordinates become small chunk map coordinates, which are the keys of
            // the chunk storage.
            SmallChunkMapCoordinate smallChunkMapCoordinate = Mapping.WorldToMapChunkCoordinate(playerX, playerZ);
            SmallWatershedChunk? nullableSmallWatershedChunkAtPlayer = mod.watershedGeneration.chunkStorage.GetSmall((smallChunkMapCoordinate.X, smallChunkMapCoordinate.Z));
            // A missing chunk gets a success result naming the coordinates that were looked up.
            if (nullableSmallWatershedChunkAtPlayer is not SmallWatershedChunk smallWatershedChunkAtPlayer)
            {
                return TextCommandResult.Success($"No chunk found at X:{smallChunkMapCoordinate.X},Z:{smallChunkMapCoordinate.Z}.");
            }

            // Reports only the magnitude of the terrain sample stage, not the later flow stages.
            return TextCommandResult.Success($"SmallWatershedChunk initial flow magnitude:{smallWatershedChunkAtPlayer.TerrainSampleStage.Magnitude}");
        }

        public TextCommandResult CmdChunkDisplayAllFlow(TextCommandCallingArgs args)
        {
            bool isAdmin = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege("root");
            if (!isAdmin) return TextCommandResult.Success("This command is for admins only.");

            EntityPos playerPosition = args.Caller.Player.Entity.Pos;
            int playerX = (int)playerPosition.X;
            int playerZ = (int)playerPosition.Z;

            SmallChunkMapCoordinate smallChunkMapCoordinate = Mapping.WorldToMapChunkCoordinate(playerX, playerZ);
            SmallWatershedChunk? nullableSmallWatershedChunkAtPlayer = mod.watershedGeneration.chunkStorage.GetSmall((smallChunkMapCoordinate.X, smallChunkMapCoordinate.Z));
            if (nullableSmallWatershedChunkAtPlayer is not SmallWatershedChunk smallWatershedChunkAtPlayer)
            {
                return TextCommandResult.Success($"No chunk found at X:{smallChunkMapCoordinate.X},Z:{smallChunkMapCoordinate.Z}.");
            }

            // A chunk whose generation stopped before the water flow stage has no stages to list.
            if (smallWatershedChunkAtPlayer.WaterFlowData == null)
            {
                return TextCommandResult.Success($"Chunk at X:{smallChunkMapCoordinate.X},Z:{smallChunkMapCoordinate.Z} has no water flow data (it stopped below the WaterFlow stage).");
            }

            string result = "";
            // Stages 0 to FlowStageCount - 1 each add a line that starts with a newline, so a
            // chunk with 3 stages lists Iteration 0 through Iteration 2 under the header.
            for (int i = 0; i < smallWatershedChunkAtPlayer.WaterFlowData.FlowStageCount; i++)
            {
                smallWatershedChunkAtPlayer.WaterFlowData.TryGetFlowStage(i, out FlowStage flowStage);
                result += $"{Environment.NewLine}Iteration {i}: {flowStage.Magnitude}";
            }

            return TextCommandResult.Success("Flow iterations for this chunk: " + result);
        }
    }
}
