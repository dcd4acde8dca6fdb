using ProtoBuf;

namespace Watersheds.Groundwater;

/// <summary>
/// Per-column groundwater data of one chunk, kept in its mod data under "watershedGroundwater":
/// the surface height and the stored groundwater depth of each column, row-major (z * size + x).
/// </summary>
[ProtoContract]
public class GroundwaterColumnData
{
    [ProtoMember(1)] public int[] SurfaceY = System.Array.Empty<int>();
    [ProtoMember(2)] public byte[] GroundwaterDepth = System.Array.Empty<byte>();

    public GroundwaterColumnData() { }

    public GroundwaterColumnData(int size)
    {
        SurfaceY = new int[size * size];
        GroundwaterDepth = new byte[size * size];
    }

    /// <summary>
    /// A stored depth of 2 or less means no groundwater; otherwise the zone runs from two blocks
    /// below the surface down over depth - 2 blocks, e.g. surface 100 with depth 7 gives Y 94 to 98.
    /// </summary>
    public bool IsInZone(int localX, int localZ, int y)
    {
        int idx = localZ * 32 + localX;
        if (idx < 0 || idx >= SurfaceY.Length) return false;
        int depth = GroundwaterDepth[idx];
        if (depth <= 2) return false;
        int top = SurfaceY[idx] - 2;
        return y <= top && y > top - (depth - 2);
    }
}
