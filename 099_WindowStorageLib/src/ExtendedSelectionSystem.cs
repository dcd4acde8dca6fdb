/*
 * Lets the client right-click a block through extra boxes that the engine's own block picking does
 * not report. Blocks add boxes to a shared static table with Register and remove them with
 * Deregister. Entries are keyed by position and hold unrotated block-local boxes plus a facing.
 * Each tick, when nothing else is targeted, the look ray is tested against every registered box
 * after rotating it into world space, and the nearest hit wins. On the tick the right button first
 * goes down, a hand interaction is sent for that position if it holds a BEWindowStorageLib.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using System;
using System.Collections.Generic;

namespace WindowStorageLib;

public class ExtendedSelectionSystem
{
    /// <summary>
    /// Static, so Register and Deregister can be called without an instance, and every instance's
    /// tick reads the same table.
    /// </summary>
    private static readonly Dictionary<BlockPos, ExtendedEntry> _extendedBoxes = new Dictionary<BlockPos, ExtendedEntry>();
    private ICoreClientAPI _capi;
    /// <summary>
    /// Right-button state from the previous tick, compared against the current one to detect the
    /// press edge.
    /// </summary>
    private bool _rightWasDown;

    public void Initialize(ICoreClientAPI capi)
    {
        _capi = capi;
        // A zero interval and delay make OnClientTick run on every client tick.
        capi.Event.RegisterGameTickListener(OnClientTick, 0, 0);
    }

    public static BlockFacing FacingFromAngle(float meshAngleRad)
    {
        // The double modulo maps any angle, negatives included, into the range 0 to 2π.
        float normalized = ((meshAngleRad % GameMath.TWOPI) + GameMath.TWOPI) % GameMath.TWOPI;
        // Rounds to the nearest quarter turn; % 4 folds values near 2π back to NORTH, e.g. 6.2 rad
        // gives 3.95, rounds to 4, then 0.
        int step = (int)Math.Round(normalized / GameMath.PIHALF) % 4;
        return step switch {
            0 => BlockFacing.NORTH,
            1 => BlockFacing.WEST,
            2 => BlockFacing.SOUTH,
            3 => BlockFacing.EAST,
            _ => BlockFacing.NORTH
        };
    }

    public static void Register(BlockPos pos, Cuboidf[] extendedBoxes, BlockFacing facing)
    {
        if (extendedBoxes == null || extendedBoxes.Length == 0) return;
        // The key is copied so later changes to the caller's BlockPos leave the entry in place;
        // registering the same position again replaces the old entry.
        _extendedBoxes[pos.Copy()] = new ExtendedEntry { Boxes = extendedBoxes, Facing = facing };
    }

    public static void Deregister(BlockPos pos)
    {
        _extendedBoxes.Remove(pos);
    }

    /// <summary>
    /// Rotates a block-local box about the block's vertical centre line and keeps Y. Each case also
    /// orders the endpoints so the first corner stays the minimum. Example: X 0..0.25 facing SOUTH
    /// gives cx -0.5..-0.25, then r_x 0.25..0.5, so world X runs from bpos.X+0.75 to bpos.X+1.0.
    /// </summary>
    private static Cuboidd RotateBoxToWorldSpace(Cuboidf box, BlockPos bpos, BlockFacing facing)
    {
        // Convert from axis-aligned-with-0.5-center back to normalized coords, then rotate.
        float cx1 = box.X1 - 0.5f, cx2 = box.X2 - 0.5f;
        float cz1 = box.Z1 - 0.5f, cz2 = box.Z2 - 0.5f;
        float y1 = box.Y1, y2 = box.Y2;

        float r_x1, r_x2, r_z1, r_z2;
        switch (facing.Index) {
            case 0: // NORTH
                r_x1 = cx1; r_x2 = cx2; r_z1 = cz1; r_z2 = cz2;
                break;
            case 1: // EAST
                r_x1 = -cz2; r_x2 = -cz1; r_z1 = cx1; r_z2 = cx2;
                break;
            case 2: // SOUTH
                r_x1 = -cx2; r_x2 = -cx1; r_z1 = -cz2; r_z2 = -cz1;
                break;
            case 3: // WEST
                r_x1 = cz1; r_x2 = cz2; r_z1 = -cx2; r_z2 = -cx1;
                break;
            default:
                r_x1 = cx1; r_x2 = cx2; r_z1 = cz1; r_z2 = cz2;
                break;
        }

        return new Cuboidd(
            bpos.X + r_x1 + 0.5, bpos.Y + y1, bpos.Z + r_z1 + 0.5,
            bpos.X + r_x2 + 0.5, bpos.Y + y2, bpos.Z + r_z2 + 0.5
        );
    }

    private void OnClientTick(float dt)
    {
        bool rightDown = _capi.Input.MouseButton.Right;
        bool rightPressed = rightDown && !_rightWasDown;
        // Updated before the early returns so the press edge stays correct on ticks that exit
        // early.
        _rightWasDown = rightDown;

        // Only run when no block is targeted
        if (_capi.World.Player.CurrentBlockSelection != null) return;

        EntityPlayer player = _capi.World.Player.Entity;
        Vec3d eyePos = player.Pos.XYZ.Add(player.LocalEyePos);
        float range = _capi.World.Player.WorldData.PickingRange;

        // Ray: eye → eye + look * range
        Vec3d end = new Vec3d(
            -GameMath.Sin(player.Pos.Yaw) * GameMath.Cos(player.Pos.Pitch),
            -GameMath.Sin(player.Pos.Pitch),
            GameMath.Cos(player.Pos.Yaw) * GameMath.Cos(player.Pos.Pitch)
        );
        Vec3d rayEnd = eyePos.AddCopy(end.X * range, end.Y * range, end.Z * range);

        BlockPos bestPos = null;
        double bestDist = double.MaxValue;

        foreach (KeyValuePair<BlockPos, ExtendedEntry> kvp in _extendedBoxes)
        {
            BlockPos bpos = kvp.Key;
            ExtendedEntry entry = kvp.Value;

            // Quick distance check
            if (bpos.DistanceSqTo(eyePos.X, eyePos.Y, eyePos.Z) > (range + 2) * (range + 2)) continue;

            foreach (Cuboidf box in entry.Boxes)
            {
                Cuboidd worldBox = RotateBoxToWorldSpace(box, bpos, entry.Facing);
                double hitDist;
                if (RayIntersectsBox(eyePos, rayEnd, worldBox, out hitDist))
                {
                    // Keeps the closest hit across all blocks and boxes, so a nearer box shadows
                    // one behind it.
                    if (hitDist < bestDist)
                    {
                        bestDist = hitDist;
                        bestPos = bpos;
                    }
                }
            }
        }

        if (bestPos == null) return;

        // Simulate right-click to open GUI
        if (rightPressed)
        {
            BEWindowStorageLib be = _capi.World.BlockAccessor.GetBlockEntity(bestPos) as BEWindowStorageLib;
            if (be == null) return;

            // The face, centre hit point and box index 0 are fixed values, because the hit came
            // from these boxes rather than from the engine's picker.
            BlockSelection bs = new BlockSelection {
                Position = bestPos.Copy(),
                Face = BlockFacing.NORTH,
                HitPosition = new Vec3d(0.5, 0.5, 0.5),
                Block = _capi.World.BlockAccessor.GetBlock(bestPos),
                SelectionBoxIndex = 0
            };

            // This fires once, on the tick the right button goes down while a box is hit.
            _capi.Network.SendHandInteraction(1, bs, null, EnumHandInteract.None, 0, true, EnumItemUseCancelReason.ReleasedMouse);
        }
    }

    // Simple AABB ray intersection. Returns true + distance if hit.
    private bool RayIntersectsBox(Vec3d origin, Vec3d end, Cuboidd box, out double dist)
    {
        dist = double.MaxValue;
        Vec3d dir = end.SubCopy(origin);

        // t runs along the segment from the eye (0) to the range limit (1), so boxes behind the
        // eye or beyond picking range are rejected.
        double tMin = 0.0;
        double tMax = 1.0;

        double[] o = { origin.X, origin.Y, origin.Z };
        double[] d = { dir.X, dir.Y, dir.Z };
        double[] bMin = { box.X1, box.Y1, box.Z1 };
        double[] bMax = { box.X2, box.Y2, box.Z2 };

        for (int i = 0; i < 3; i++)
        {
            if (Math.Abs(d[i]) < 1e-10)
            {
                // Ray parallel to slab
                if (o[i] < bMin[i] || o[i] > bMax[i]) return false;
            }
            else
            {
                double t1 = (bMin[i] - o[i]) / d[i];
                double t2 = (bMax[i] - o[i]) / d[i];
                if (t1 > t2) { double tmp = t1; t1 = t2; t2 = tmp; }
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
        }

        // The distance is in blocks; when the eye is inside the box, tMin stays 0 and the distance
        // is 0.
        dist = tMin * dir.Length();
        return true;
    }

    private struct ExtendedEntry
    {
        /// <summary>
        /// Unrotated block-local boxes; Facing picks the rotation applied to them.
        /// </summary>
        public Cuboidf[] Boxes;
        public BlockFacing Facing;
    }
}
