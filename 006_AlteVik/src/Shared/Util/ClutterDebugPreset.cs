/*
 * Plain data shapes for one saved clutter debug preset: a named preset tied to a profile key, with
 * whole-pile adjustments and a list of per-pile transforms. DebugPresetStore round-trips them
 * through Newtonsoft.Json by their public get/set properties.
 */
using System.Collections.Generic;

namespace AlteVik.Shared.Util;

internal sealed class ClutterDebugPreset
{
    public string Name { get; set; } = string.Empty;
    public string ProfileKey { get; set; } = string.Empty;
    /// <summary>
    /// The multipliers and the per-pile Scale start at 1, the value that leaves a product
    /// unchanged.
    /// </summary>
    public float ExtraScaleMultiplier { get; set; } = 1f;
    public float ExtraSeparationMultiplier { get; set; } = 1f;
    public float SurfacePitchDeg { get; set; }
    public float WholePileYOffset { get; set; }
    public float WholePileXOffset { get; set; }
    public float WholePileZOffset { get; set; }
    public float WholePileRotationX { get; set; }
    public float WholePileRotationY { get; set; }
    public float WholePileRotationZ { get; set; }
    public int VisiblePileCountOverride { get; set; }
    public List<ClutterDebugPilePreset> Piles { get; set; } = new();
}

internal sealed class ClutterDebugPilePreset
{
    public float X { get; set; }
    public float Y { get; set; }
    public float Z { get; set; }
    public float RotY { get; set; }
    public float RotX { get; set; }
    public float RotZ { get; set; }
    public float Scale { get; set; } = 1f;
}
