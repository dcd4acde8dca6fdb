/*
 * Static helpers for the box geometry of one block, in block units where a whole block spans 0 to
 * 1 on each axis. The helpers build boxes from corners given in any order, either directly or from
 * 16-per-block voxel coordinates. They copy, shift, rotate and offset boxes, and they keep any
 * CuboidfWithId entry typed and carrying its Id. RotatePointToNorth inverts RotateBox for points.
 * The facing helpers turn a block's facing into the angle or turn count that the rotation code
 * uses.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AlteVik.Shared.Util;

public static class BlockBoxUtil
{
    /// <summary>
    /// Min/Max normalises the corners, so Box(1, 0, 1, 0, 1, 0) gives the same box as Box(0, 0, 0,
    /// 1, 1, 1) and X1 &lt;= X2 always holds.
    /// </summary>
    public static Cuboidf Box(float x1, float y1, float z1, float x2, float y2, float z2)
        => new()
        {
            X1 = Math.Min(x1, x2),
            Y1 = Math.Min(y1, y2),
            Z1 = Math.Min(z1, z2),
            X2 = Math.Max(x1, x2),
            Y2 = Math.Max(y1, y2),
            Z2 = Math.Max(z1, z2),
        };

    public static CuboidfWithId BoxWithId(string id, float x1, float y1, float z1, float x2, float y2, float z2)
        => new()
        {
            Id = id,
            X1 = Math.Min(x1, x2),
            Y1 = Math.Min(y1, y2),
            Z1 = Math.Min(z1, z2),
            X2 = Math.Max(x1, x2),
            Y2 = Math.Max(y1, y2),
            Z2 = Math.Max(z1, z2),
        };

    /// <summary>
    /// Divides by 16 after ordering the corners, so VoxelBox(12, 0, 4, 4, 8, 12) becomes X
    /// 0.25..0.75, Y 0..0.5, Z 0.25..0.75.
    /// </summary>
    public static Cuboidf VoxelBox(float x1, float y1, float z1, float x2, float y2, float z2)
        => new(
            Math.Min(x1, x2) / 16f,
            Math.Min(y1, y2) / 16f,
            Math.Min(z1, z2) / 16f,
            Math.Max(x1, x2) / 16f,
            Math.Max(y1, y2) / 16f,
            Math.Max(z1, z2) / 16f);

    public static CuboidfWithId VoxelBoxWithId(string id, float x1, float y1, float z1, float x2, float y2, float z2)
        => new()
        {
            Id = id,
            X1 = Math.Min(x1, x2) / 16f,
            Y1 = Math.Min(y1, y2) / 16f,
            Z1 = Math.Min(z1, z2) / 16f,
            X2 = Math.Max(x1, x2) / 16f,
            Y2 = Math.Max(y1, y2) / 16f,
            Z2 = Math.Max(z1, z2) / 16f,
        };

    public static CuboidfWithId CloneBox(this CuboidfWithId source)
        => new()
        {
            Id = source.Id,
            X1 = source.X1,
            Y1 = source.Y1,
            Z1 = source.Z1,
            X2 = source.X2,
            Y2 = source.Y2,
            Z2 = source.Z2,
        };

    /// <summary>
    /// Entries that are CuboidfWithId go through CloneBox, so the copy stays a CuboidfWithId with
    /// the same Id. An empty array yields an empty array.
    /// </summary>
    public static Cuboidf[] CloneBoxes(Cuboidf[] source)
    {
        var clone = new Cuboidf[source.Length];
        for (int i = 0; i < source.Length; i++)
        {
            clone[i] = source[i] is CuboidfWithId withId ? CloneBox(withId) : source[i].Clone();
        }

        return clone;
    }

    /// <summary>
    /// Moves only Z, both faces by the same amount, on a copy; X and Y are left as they were.
    /// </summary>
    public static Cuboidf ShiftNorthBox(Cuboidf source, float zOffset)
    {
        Cuboidf clone = source.Clone();
        clone.Z1 += zOffset;
        clone.Z2 += zOffset;
        return clone;
    }

    public static CuboidfWithId ShiftBox(this CuboidfWithId source, float zOffset)
    {
        CuboidfWithId clone = CloneBox(source);
        clone.Z1 += zOffset;
        clone.Z2 += zOffset;
        return clone;
    }

    /// <summary>
    /// Turn counts are reduced to 0..3, so -1 becomes 3 and 5 becomes 1.
    /// </summary>
    public static Cuboidf RotateBox(this Cuboidf source, int quarterTurnsClockwise)
    {
        Cuboidf box = source.Clone();
        int turns = ((quarterTurnsClockwise % 4) + 4) % 4;

        // Each pass rotates about the block centre on the XZ plane, mapping X to Z and Z to 1
        // minus X. For example, X 0..0.25, Z 0..1 becomes X 0..1, Z 0..0.25 after one pass. Y is
        // never touched.
        for (int i = 0; i < turns; i++)
        {
            box = new Cuboidf(
                1f - box.Z2,
                box.Y1,
                box.X1,
                1f - box.Z1,
                box.Y2,
                box.X2);
        }

        return box;
    }

    public static CuboidfWithId RotateBox(this CuboidfWithId source, int quarterTurnsClockwise)
    {
        // The cast selects the Cuboidf overload; without it, overload resolution would pick this
        // method again and recurse endlessly.
        Cuboidf rotated = RotateBox((Cuboidf)source, quarterTurnsClockwise);
        return new CuboidfWithId
        {
            Id = source.Id,
            X1 = rotated.X1,
            Y1 = rotated.Y1,
            Z1 = rotated.Z1,
            X2 = rotated.X2,
            Y2 = rotated.Y2,
            Z2 = rotated.Z2,
        };
    }

    public static Cuboidf[] RotateBoxes(Cuboidf[] source, int quarterTurnsClockwise)
    {
        var rotated = new Cuboidf[source.Length];
        for (int i = 0; i < source.Length; i++)
        {
            // The runtime type picks the overload, so boxes with an Id come back as CuboidfWithId.
            rotated[i] = source[i] is CuboidfWithId withId ? RotateBox(withId, quarterTurnsClockwise) : RotateBox(source[i], quarterTurnsClockwise);
        }

        return rotated;
    }

    public static Cuboidf[] OffsetBoxes(this Cuboidf[] source, Vec3i offset)
    {
        // Integer offsets are passed on as floats.
        return OffsetBoxes(source, offset.X, offset.Y, offset.Z);
    }

    public static Cuboidf[] OffsetBoxes(this Cuboidf[] source, float x, float y, float z)
    {
        var boxes = new Cuboidf[source.Length];
        for (int i = 0; i < source.Length; i++)
        {
            // Offset is applied to the copy, not to the source entry.
            boxes[i] = source[i] is CuboidfWithId withId ? CloneBox(withId) : source[i].Clone();
            boxes[i].Offset(x, y, z);
        }

        return boxes;
    }

    public static Vec3d RotatePointToNorth(this Vec3d point, int quarterTurnsClockwise)
    {
        // Same 0..3 reduction as RotateBox. Each pass maps (x, z) to (z, 1 - x), which undoes one
        // RotateBox pass. For example, (0.2, 0.9) with one turn becomes (0.9, 0.8).
        int turns = ((quarterTurnsClockwise % 4) + 4) % 4;
        double x = point.X;
        double z = point.Z;

        for (int i = 0; i < turns; i++)
        {
            double oldX = x;
            x = z;
            z = 1.0 - oldX;
        }

        return new Vec3d(x, point.Y, z);
    }

    /// <summary>
    /// Bounds are inclusive, so a point lying exactly on a face counts as inside.
    /// </summary>
    public static bool Contains(this Cuboidf box, Vec3d point)
    {
        return point.X >= box.X1 && point.X <= box.X2
            && point.Y >= box.Y1 && point.Y <= box.Y2
            && point.Z >= box.Z1 && point.Z <= box.Z2;
    }

    /// <summary>
    /// Reads the last variant of the block code, compared case-sensitively. A null block, a null
    /// code, north or any other value gives 0.
    /// </summary>
    public static float GetFacingYRotationDeg(Block block)
    {
        return block?.Code?.EndVariant() switch
        {
            "east" => 270f,
            "south" => 180f,
            "west" => 90f,
            _ => 0f,
        };
    }

    /// <summary>
    /// Unlike GetFacingYRotationDeg this lowercases first, so "East" gives 1; null or any unknown
    /// value gives 0.
    /// </summary>
    public static int FacingQuarterTurnsClockwise(string? facing)
    {
        return facing?.ToLowerInvariant() switch
        {
            "east" => 1,
            "south" => 2,
            "west" => 3,
            _ => 0,
        };
    }
}
