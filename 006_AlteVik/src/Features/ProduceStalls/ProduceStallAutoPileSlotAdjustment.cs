/*
 * Immutable value that bundles eight floats (two fill multipliers, three offsets and three
 * rotation values), set once by the constructor and read through get-only properties.
 */
using Vintagestory.API.Common;

namespace AlteVik.Features.ProduceStalls;

internal readonly struct ProduceStallAutoPileSlotAdjustment
{
    /// <summary>
    /// Holds 1 for each multiplier and 0 for each offset and rotation, the same values a
    /// constructor call with no arguments gives.
    /// </summary>
    public static readonly ProduceStallAutoPileSlotAdjustment Neutral = new(
        fillWidthMultiplier: 1f,
        fillDepthMultiplier: 1f,
        xOffset: 0f,
        yOffset: 0f,
        zOffset: 0f,
        rotX: 0f,
        rotY: 0f,
        rotZ: 0f);

    /// <summary>
    /// Every parameter has a default, but default(ProduceStallAutoPileSlotAdjustment) skips this
    /// constructor, so both of its multipliers are 0 rather than 1.
    /// </summary>
    public ProduceStallAutoPileSlotAdjustment(
        float fillWidthMultiplier = 1f,
        float fillDepthMultiplier = 1f,
        float xOffset = 0f,
        float yOffset = 0f,
        float zOffset = 0f,
        float rotX = 0f,
        float rotY = 0f,
        float rotZ = 0f)
    {
        FillWidthMultiplier = fillWidthMultiplier;
        FillDepthMultiplier = fillDepthMultiplier;
        XOffset = xOffset;
        YOffset = yOffset;
        ZOffset = zOffset;
        RotX = rotX;
        RotY = rotY;
        RotZ = rotZ;
    }

    public float FillWidthMultiplier { get; }

    public float FillDepthMultiplier { get; }

    public float XOffset { get; }

    public float YOffset { get; }

    public float ZOffset { get; }

    public float RotX { get; }

    public float RotY { get; }

    public float RotZ { get; }
}
