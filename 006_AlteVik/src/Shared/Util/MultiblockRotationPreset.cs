namespace AlteVik.Shared.Util;

/// <summary>
/// A multiblock footprint of sizeX × sizeY × sizeZ cells, authored facing north, with its boxes and
/// footprint turned for each facing.
/// </summary>
public readonly struct MultiblockRotationPreset
{
    public MultiblockRotationPreset(string code, int sizeX, int sizeY, int sizeZ)
    {
        Code = code;
        SizeX = sizeX;
        SizeY = sizeY;
        SizeZ = sizeZ;
    }

    public string Code { get; }
    public int SizeX { get; }
    public int SizeY { get; }
    public int SizeZ { get; }

    public int GetQuarterTurnsClockwise(string? facing) => BlockBoxUtil.FacingQuarterTurnsClockwise(facing);

    public Cuboidf[] GetBoxesForQuarterTurns(Cuboidf[] northBoxes, int quarterTurnsClockwise)
        => BlockBoxUtil.RotateBoxes(northBoxes, quarterTurnsClockwise);

    public Cuboidf[] GetSelectionBoxes(Cuboidf[] northBoxes, string? facing)
        => GetBoxesForQuarterTurns(northBoxes, GetQuarterTurnsClockwise(facing));

    public Cuboidf[] GetCollisionBoxes(Cuboidf[] northBoxes, string? facing)
        => GetBoxesForQuarterTurns(northBoxes, GetQuarterTurnsClockwise(facing));

    /// <summary>
    /// The cells of the footprint relative to the controller (0,0,0): north spans +X and +Z, and each
    /// clockwise turn maps (x, z) to (-z, x).
    /// </summary>
    public Vec3i[] GetFootprintOffsets(string? facing)
    {
        int turns = GetQuarterTurnsClockwise(facing);
        var offsets = new List<Vec3i>(SizeX * SizeY * SizeZ);
        for (int y = 0; y < SizeY; y++)
        {
            for (int x = 0; x < SizeX; x++)
            {
                for (int z = 0; z < SizeZ; z++)
                {
                    int rx = x, rz = z;
                    for (int i = 0; i < turns; i++)
                    {
                        int old = rx;
                        rx = -rz;
                        rz = old;
                    }

                    offsets.Add(new Vec3i(rx, y, rz));
                }
            }
        }

        return offsets.ToArray();
    }

    /// <summary>
    /// Every cell any facing may use, each once.
    /// </summary>
    public Vec3i[] GetAllFootprintOffsets()
    {
        var seen = new HashSet<(int, int, int)>();
        var offsets = new List<Vec3i>();
        foreach (string facing in new[] { "north", "east", "south", "west" })
        {
            foreach (Vec3i offset in GetFootprintOffsets(facing))
            {
                if (seen.Add((offset.X, offset.Y, offset.Z)))
                {
                    offsets.Add(offset);
                }
            }
        }

        return offsets.ToArray();
    }

    /// <summary>
    /// The filler block code for a cell, e.g. (1, 0, -2) gives "game:multiblock-monolithic-p1-0-n2".
    /// </summary>
    public AssetLocation GetMonolithicOffsetCode(Vec3i offset)
    {
        return new AssetLocation($"game:multiblock-monolithic-{Encode(offset.X)}-{Encode(offset.Y)}-{Encode(offset.Z)}");
    }

    private static string Encode(int value) => value == 0 ? "0" : value > 0 ? $"p{value}" : $"n{-value}";
}
