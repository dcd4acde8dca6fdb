using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using System;
using System.Collections.Generic;
using Vintagestory.GameContent;
using Vintagestory.API.Datastructures;

namespace CatchingLedge
{
    internal readonly struct LedgeHit
    {
        public readonly BlockPos Pos;
        public readonly double TopY; // absolute Y of supporting surface top
        public LedgeHit(BlockPos pos, double topY) { Pos = pos; TopY = topY; }
    }

    internal static class LedgeDetector
    {
        // Sample three lateral points half a block in front of the player, at feet level and the two cells above.
        // Returns unique ledges in the order they were found.
        public static List<LedgeHit> Detect(ICoreClientAPI capi, IPlayer player)
        {
            var list = new List<LedgeHit>();

            // This method returns LedgeHits; caller will validate direction and lock.
            var basePos = player.Entity.Pos.AsBlockPos.Copy();
            var dir = BlockFacing.HorizontalFromYaw(player.Entity.SidedPos.Yaw);
            int dx = dir.Normali.X, dz = dir.Normali.Z;

            // Lateral vector (perpendicular to forward)
            int lx = dz, lz = -dx;

            // Player center.
            double cx = player.Entity.Pos.X;
            double cz = player.Entity.Pos.Z;

            // Feet-level cell of the player.
            int feetY = basePos.Y;

            // Sample three lateral rays: center, right, left (true center-line based).
            double[] lateralSamples = new double[] { 0.0, 0.50, -0.50 };

            for (int j = 0; j < lateralSamples.Length; j++)
            {
                var off = lateralSamples[j];
                // Sample point is half a block ahead along the facing axis, shifted by off along
                // the lateral axis. Facing north (dx 0, dz -1) at X 10.3, Z 5.7 with off 0.5 gives
                // lx -1, so sx 9.8 and sz 5.2.
                double sx = cx + dx * 0.50 + lx * off;
                double sz = cz + dz * 0.50 + lz * off;

                int blockX = (int)Math.Floor(sx);
                int blockZ = (int)Math.Floor(sz);
                // Local XZ inside the sampled cell, clamped below 1 so a point exactly on the far
                // edge still counts as this cell's interior when boxes are tested.
                double lx01 = sx - blockX;
                double lz01 = sz - blockZ;
                if (lx01 < 0) lx01 = 0;
                if (lz01 < 0) lz01 = 0;
                if (lx01 > 0.999999) lx01 = 0.999999;
                if (lz01 > 0.999999) lz01 = 0.999999;

                // Search three world heights: feet, feet+1, feet+2
                for (int k = 0; k < 3; k++)
                {
                    // Rows are always relative to the feet cell, so only ledges with a block at
                    // feet, feet+1 or feet+2 are found.
                    var cell = new BlockPos(blockX, feetY, blockZ);
                    var probeY = cell.AddCopy(0, k, 0);
                    var b = capi.World.BlockAccessor.GetBlock(probeY);
                    if (b == null || b.Id == 0) continue;

                    // Skip things we purposely don't want as 'ledges' to stand on:
                    if (b.BlockMaterial == EnumBlockMaterial.Snow) continue;
                    if (b.BlockMaterial == EnumBlockMaterial.Plant) continue;
                    if (IsFenceLike(b)) continue;

                    // Compute the support top at this local lateral center (handles edges and shapes)
                    if (!TryGetSupportTopAtPoint(b, lx01, lz01, out var topLocal01)) continue;

                    // If there's geometry above the support at this point, it's not a valid catch
                    if (IsPointOccupied(b, lx01, topLocal01 + 0.001, lz01)) continue;

                    // If the top is against the block ceiling, require the cell ABOVE to be free at this point
                    if (topLocal01 >= 0.999)
                    {
                        var above = capi.World.BlockAccessor.GetBlock(probeY.UpCopy(1));
                        // A null block above rejects the ledge rather than treating it as air.
                        if (above == null) continue;
                        if (above.Id != 0)
                        {
                            if (above.BlockMaterial != EnumBlockMaterial.Plant &&
                                above.BlockMaterial != EnumBlockMaterial.Snow &&
                                !IsFenceLike(above) &&
                                IsPointOccupied(above, lx01, 0.001, lz01))
                            {
                                continue;
                            }
                        }
                    }

                    // Compute the absolute top Y of the supporting surface
                    double topAbs = probeY.Y + topLocal01;

                    bool dup = false;
                    // The center and side rays often land in the same cell, so a hit is added only
                    // once per cell and top height. This keeps the first-found order.
                    for (int any = 0; any < list.Count; any++)
                    {
                        var lh = list[any];
                        if (lh.Pos.X == probeY.X && lh.Pos.Y == probeY.Y && lh.Pos.Z == probeY.Z && Math.Abs(lh.TopY - topAbs) <= 1e-6)
                        { dup = true; break; }
                    }
                    if (!dup) list.Add(new LedgeHit(probeY, topAbs));
                }
            }

            return list;
        }

        // Return the support top at a specific local XZ point by examining the *actual* collision boxes.
        // We take the highest Y2 among boxes that cover the point in X/Z. This correctly handles
        // steps that continue past the block edge and still support the player.
        private static bool TryGetSupportTopAtPoint(Block b, double localX, double localZ, out double topLocal01)
        {
            topLocal01 = 0;
            var boxes = b.CollisionBoxes;
            if (boxes == null || boxes.Length == 0) return false;

            // Normalize: many Vintage boxes are in 1/16 units; convert both cases to 0..1
            float scale = (boxes[0].X2 <= 1.001f && boxes[0].Y2 <= 1.001f && boxes[0].Z2 <= 1.001f) ? 1f : 16f;

            double best = double.NegativeInfinity;
            for (int i = 0; i < boxes.Length; i++)
            {
                var c = boxes[i];
                double X1 = c.X1 / scale, X2_ = c.X2 / scale;
                double Y1 = c.Y1 / scale, Y2_ = c.Y2 / scale;
                double Z1 = c.Z1 / scale, Z2_ = c.Z2 / scale;

                // Ignore boxes without height
                const double EPS = 1e-6;
                // Flat or inverted boxes cannot hold a player and are skipped.
                if (Y2_ <= Y1 + EPS) continue;

                // The support must cover the player's XZ center
                if (localX + EPS < X1 || localX - EPS > X2_) continue;
                if (localZ + EPS < Z1 || localZ - EPS > Z2_) continue;

                if (Y2_ > best) best = Y2_;   // topmost support at this XZ
            }

            // No box covers the point, so there is no support there, even if the block has boxes
            // elsewhere.
            if (double.IsNegativeInfinity(best)) return false;
            topLocal01 = best;
            return true;
        }

        // Check if a point in the player's local coordinates is occupied by any collision box
        private static bool IsPointOccupied(Block b, double localX, double localY, double localZ)
        {
            var boxes = b.CollisionBoxes;
            if (boxes == null || boxes.Length == 0) return false;

            float scale = (boxes[0].X2 <= 1.001f && boxes[0].Y2 <= 1.001f && boxes[0].Z2 <= 1.001f) ? 1f : 16f;

            for (int i = 0; i < boxes.Length; i++)
            {
                var c = boxes[i];
                double X1 = c.X1 / scale, X2_ = c.X2 / scale;
                double Y1 = c.Y1 / scale, Y2_ = c.Y2 / scale;
                double Z1 = c.Z1 / scale, Z2_ = c.Z2 / scale;

                const double EPS = 1e-6;
                // Check if point is within X/Z bounds
                if (localX + EPS < X1 || localX - EPS > X2_) continue;
                if (localZ + EPS < Z1 || localZ - EPS > Z2_) continue;
                
                // Check if point is within Y bounds (with small tolerance for surface contact)
                // A point is occupied if it's inside the box (not on the surface)
                // We add a small tolerance to account for floating point precision
                const double SURFACE_TOLERANCE = 0.0001; // 0.1mm tolerance for surface contact
                // Strict bounds with a tolerance, so a point on a box's top or bottom face is not
                // occupied. Callers rely on this when probing at 0.001 above a surface.
                if (localY > Y1 + SURFACE_TOLERANCE && localY < Y2_ - SURFACE_TOLERANCE)
                {
                    return true; // Point is inside this box
                }
            }
            return false;
        }

        private static bool IsFenceLike(Block block)
        {
            // 1) Real fence classes
            if (block is BlockFence) return true;
            if (block is BlockFenceGate) return true;
            if (block is BlockFenceGateRoughHewn) return true;

            // 2) Attribute flags / connectors
            var attrs = block.Attributes;
            if (attrs != null)
            {
                if (attrs.IsTrue("isFence")) return true;
                var connect = attrs["fenceConnect"];
                // Any fenceConnect attribute counts, whatever its value.
                if (connect.Exists) return true;
            }

            // 3) Panel-like blocks by code path
            var code = block.Code;
            // Case-insensitive substring match, so any block code path containing "panel" is
            // excluded.
            if (code != null && code.Path.IndexOf("panel", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            return false;
        }

        private static bool IsFullCube(Block b)
        {
            var boxes = b.CollisionBoxes;
            if (boxes == null || boxes.Length != 1) return false;
            var c = boxes[0];
            bool unitScale = (c.X2 <= 1.001f && c.Y2 <= 1.001f && c.Z2 <= 1.001f);
            float max = unitScale ? 1f : 16f;
            // The tolerance follows the unit scale: 0.001 of a block, or 0.01 in sixteenths.
            float eps = unitScale ? 0.001f : 0.01f;
            return c.X1 <= 0f + eps && c.Y1 <= 0f + eps && c.Z1 <= 0f + eps &&
                   c.X2 >= max - eps && c.Y2 >= max - eps && c.Z2 >= max - eps;
        }
    }
}
