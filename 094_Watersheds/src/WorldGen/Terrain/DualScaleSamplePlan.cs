/*
 * Defines protobuf-serializable world sample positions tagged with a quadrant, and a plan pairing
 * every position grouped by quadrant with a separate list selected for large-scale elevation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using MathF = System.MathF;

namespace Watersheds.WorldGen.Terrain;

/// <summary>
/// Position sampled from a quadrant.
/// </summary>
[ProtoContract]
public readonly record struct SamplePosition
{
    /// <summary>
    /// Tags 1 to 3 fix the serialized field numbers, so renumbering them breaks reading previously
    /// stored data.
    /// </summary>
    [ProtoMember(1)]
    public int WorldX { get; init; }

    [ProtoMember(2)]
    public int WorldZ { get; init; }

    [ProtoMember(3)]
    public QuadrantIndex Quadrant { get; init; }

    public SamplePosition(int worldX, int worldZ, QuadrantIndex quadrant)
    {
        WorldX = worldX;
        WorldZ = worldZ;
        Quadrant = quadrant;
    }

    /// <summary>
    /// Two positions are equal only when X, Z and quadrant all match, so one world cell under
    /// different quadrants counts as two; the hash combines the same three fields to stay
    /// consistent.
    /// </summary>
    public bool Equals(SamplePosition other)
    {
        return WorldX == other.WorldX && WorldZ == other.WorldZ && Quadrant == other.Quadrant;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(WorldX, WorldZ, Quadrant);
    }
}

/// <summary>
/// Contains sample positions for large/detail elevation per quadrant.
/// </summary>
public readonly record struct DualScaleSamplePlan
{
    public IReadOnlyDictionary<QuadrantIndex, List<SamplePosition>> AllByQuadrant { get; init; }

    public IReadOnlyList<SamplePosition> SelectedForLarge { get; init; }

    public DualScaleSamplePlan(
        Dictionary<QuadrantIndex, List<SamplePosition>> allByQuadrant,
        List<SamplePosition> selectedForLarge)
    {
        AllByQuadrant = allByQuadrant;
        SelectedForLarge = selectedForLarge;
    }
}
