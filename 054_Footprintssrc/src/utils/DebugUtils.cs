/*
 * Lays out one debug footprint for every texture type except fallback, and for every UV variant
 * each type has, in a grid beside the player so each can be inspected. Cells run eight per row to
 * the player's right, and rows step forward. The grid is aligned to the player's facing, snapped
 * to a quarter turn. A legend mapping each 1-based grid cell to its type and variant is written to
 * the client log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Footprints.src.components.Footprints;
using Footprints.src.managers.rendering;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Footprints.src.utils;
    internal static class DebugUtils
    {
        private const float GRID_SPACING = 0.6f;
        private const int GRID_COLUMNS = 8;
        private const float STARTING_RIGHT_OFFSET = 0.6f;


        public static void SpawnDebugGrid(ICoreClientAPI capi, FootprintRenderer renderer, Vec3d origin)
        {
            if (capi?.World?.Player?.Entity == null || renderer == null)
            {
                return;
            }

            List<EPrintTexture> textureTypes = Enum.GetValues(typeof(EPrintTexture))
                .Cast<EPrintTexture>()
                .Where(t => t != EPrintTexture.fallback)
                .ToList();

            int index = 0;

            capi.Logger.Notification("[Footprints Debug] ===== GRID LEGEND =====");

            // Snapping yaw to the nearest multiple of pi/2 keeps the grid square with the world
            // axes; for example a yaw of 1.2 gives 1.2/1.571 ≈ 0.76, which rounds to 1 and yields
            // pi/2.
            float yaw = (float)(Math.Round(capi.World.Player.Entity.Pos.Yaw / (Math.PI / 2)) * (Math.PI / 2));

            float sinYaw = (float)Math.Sin(yaw);
            float cosYaw = (float)Math.Cos(yaw);

            // Right is (-cos, sin) and forward is (sin, cos), so these two unit vectors stay
            // perpendicular in the XZ plane.
            float rightX = -cosYaw;
            float rightZ = sinYaw;
            float forwardX = sinYaw;
            float forwardZ = cosYaw;
            
            foreach (EPrintTexture type in textureTypes)
            {
                int variantCount = GetVariantCount(type);

                for (int variant = 0; variant < variantCount; variant++)
                {
                    int rowCount = index / GRID_COLUMNS;
                    int colIndex = index % GRID_COLUMNS; 

                    int gridCol = colIndex + 1;
                    int gridRow = rowCount + 1;

                    // Worked example: index 10 gives row 1 and column 2, so the print sits 0.6 +
                    // 2*0.6 = 1.8 to the right and 0.6 forward, and is logged as cell (3,2).
                    float rightOffset = STARTING_RIGHT_OFFSET + (colIndex * GRID_SPACING);
                    float forwardOffset = rowCount * GRID_SPACING;

                    Vec3f position = new(
                        (float)origin.X + rightOffset * rightX + forwardOffset * forwardX,
                        (float)Math.Floor(origin.Y) + 0.02f,
                        (float)origin.Z + rightOffset * rightZ + forwardOffset * forwardZ
                    );

                    if (variantCount > 1)
                    {
                        capi.Logger.Notification($"[Footprints Debug] ({gridCol},{gridRow}) -> {type} [variant {variant}]");
                    }
                    else
                    {
                        capi.Logger.Notification($"[Footprints Debug] ({gridCol},{gridRow}) -> {type}");
                    }

                    try
                    {
                        int texId = TexturesManager.GetTexture(false, type);

                        // A missing atlas is only logged; the footprint is still added.
                        if (texId == -1)
                        {
                            capi.Logger.Warning($"[Footprints Debug] Missing texture atlas for [{type}]");
                        }

                        renderer.AddFootprint(capi.World.Player.Entity, position, yaw, false, false, 1f, type, variant);
                    }
                    catch (Exception e)
                    {
                        capi.Logger.Error($"[Footprints Debug] Failed spawning debug footprint [{type}] variant [{variant}] : {e}");
                    }

                    // The index advances even after a failed spawn, so later cells keep the
                    // positions shown in the legend.
                    index++;
                }
            }

            capi.Logger.Notification("[Footprints Debug] =======================");
            capi.Logger.Notification($"[Footprints Debug] Spawned {index} debug footprints.");
        }


        /// <summary>
        /// Counts variants by probing index 0, 1, 2 and so on until UVCoordStorage returns null
        /// coordinates or throws; the result is at least 1, so a type with no coordinates still
        /// gets one grid cell.
        /// </summary>
        private static int GetVariantCount(EPrintTexture texture)
        {
            int count = 0;

            while (true)
            {
                try
                {
                    Footprint probe = new(new Vec3f(), 0f, false, false, 1f, texture, true, count);

                    var coords = UVCoordStorage.GetCoords(probe, false);

                    if (coords == null) break;

                    count++;
                }
                catch
                {
                    break;
                }
            }

            return Math.Max(count, 1);
        }

    }
