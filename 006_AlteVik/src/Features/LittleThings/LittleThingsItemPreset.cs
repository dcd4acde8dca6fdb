/*
 * Holds one preset in runtime form, with per-pile offsets packed as x, y, z, rotY and per-pile
 * scales in arrays of equal length.
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AlteVik.Features.LittleThings;

internal sealed class LittleThingsItemPreset
{
    public required Vec4f[] PileOffsets { get; init; }
    public required float[] PileScales { get; init; }
    public float ExtraScaleMultiplier { get; init; } = 1f;
    public float ExtraSeparationMultiplier { get; init; } = 1f;
    public int MaxVisiblePiles { get; init; }
}
