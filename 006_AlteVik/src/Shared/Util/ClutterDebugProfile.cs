/*
 * Describes how one kind of clutter pile is exposed for debug tuning. A profile holds a key and
 * title, a cap on pile count, and default per-index offsets. Optional preset lookups take a
 * string. Getter and setter pairs reach live values. Every hook except GetDefaultOffsetForIndex is
 * nullable, so code reading a profile must handle hooks that are absent.
 */
using System;
using Vintagestory.API.MathTools;

namespace AlteVik.Shared.Util;

internal sealed class ClutterDebugProfile
{
    public required string Key { get; init; }
    public required string Title { get; init; }
    public required int MaxDebugPiles { get; init; }
    public bool AllowUncappedVisiblePileCount { get; init; }
    public required Vec4f[] DefaultOffsets { get; init; }
    /// <summary>
    /// Takes an int index and returns that pile's default Vec4f offset.
    /// </summary>
    public required Func<int, Vec4f> GetDefaultOffsetForIndex { get; init; }
    public Func<string, int>? GetPresetPileCount { get; init; }
    public Func<string, int>? GetPresetVisiblePileCountOverride { get; init; }
    /// <summary>
    /// Preset lookups taking a string and an int return one value for the pile at that int.
    /// </summary>
    public Func<string, int, Vec4f>? GetPresetPileOffset { get; init; }
    public Func<string, int, float>? GetPresetPileScale { get; init; }
    public Func<string, int, float>? GetPresetPileRotationX { get; init; }
    public Func<string, int, float>? GetPresetPileRotationZ { get; init; }
    public Func<string, float>? GetPresetExtraScaleMultiplier { get; init; }
    public Func<string, float>? GetPresetExtraSeparationMultiplier { get; init; }
    /// <summary>
    /// The float? return lets a preset yield null instead of a value.
    /// </summary>
    public Func<string, float?>? GetPresetSurfacePitchDeg { get; init; }
    public Func<string, float?>? GetPresetWholePileYOffset { get; init; }
    public Func<string, float?>? GetPresetWholePileXOffset { get; init; }
    public Func<string, float?>? GetPresetWholePileZOffset { get; init; }
    public Func<string, float?>? GetPresetWholePileRotationX { get; init; }
    public Func<string, float?>? GetPresetWholePileRotationY { get; init; }
    public Func<string, float?>? GetPresetWholePileRotationZ { get; init; }
    /// <summary>
    /// Getter and setter pairs for live values, each half optional on its own.
    /// </summary>
    public Func<float>? GetSurfacePitchDeg { get; init; }
    public Action<float>? SetSurfacePitchDeg { get; init; }
    public Func<float>? GetWholePileYOffset { get; init; }
    public Action<float>? SetWholePileYOffset { get; init; }
    public Func<bool>? GetCustomProfilesDisabled { get; init; }
    public Action<bool>? SetCustomProfilesDisabled { get; init; }
}
