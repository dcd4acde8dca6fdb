/*
 * Describes the JSON shape of the display rules: slot entries keyed by slot name, each with
 * allowed and disallowed code lists and an optional transform. It also defines an immutable
 * transform struct that the block entity reads when it builds per-slot render matrices.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using Vintagestory.API.Common;

namespace AlteVik.Features.MetalToolDisplay;

/// <summary>
/// Raw JSON form of a slot transform; any field left out of the JSON stays 0, scale included.
/// </summary>
public sealed class MetalToolDisplaySlotTransformConfig
{
    [JsonProperty("x")] public float X { get; set; }
    [JsonProperty("y")] public float Y { get; set; }
    [JsonProperty("z")] public float Z { get; set; }
    [JsonProperty("rotX")] public float RotX { get; set; }
    [JsonProperty("rotY")] public float RotY { get; set; }
    [JsonProperty("rotZ")] public float RotZ { get; set; }
    [JsonProperty("scale")] public float Scale { get; set; }
}

public sealed class MetalToolDisplaySlotRuleConfig
{
    /// <summary>
    /// Default to empty arrays, so a slot entry that omits these keys still has non-null lists.
    /// </summary>
    [JsonProperty("allowedCodes")] public string[] AllowedCodes { get; set; } = Array.Empty<string>();
    [JsonProperty("disallowedCodes")] public string[] DisallowedCodes { get; set; } = Array.Empty<string>();
    [JsonProperty("transform")] public MetalToolDisplaySlotTransformConfig Transform { get; set; }
}

/// <summary>
/// The block entity subtracts 0.5 from X and Z after turning, so X, Y and Z are measured from the
/// block corner in block units.
/// </summary>
public readonly struct MetalToolDisplaySlotTransform
{
    public readonly float X;
    public readonly float Y;
    public readonly float Z;
    public readonly float RotX;
    public readonly float RotY;
    public readonly float RotZ;
    public readonly float Scale;

    public MetalToolDisplaySlotTransform(float x, float y, float z, float rotX, float rotY, float rotZ, float scale)
    {
        this.X = x;
        this.Y = y;
        this.Z = z;
        this.RotX = rotX;
        this.RotY = rotY;
        this.RotZ = rotZ;
        this.Scale = scale;
    }
}

public sealed class MetalToolDisplayRulesConfig
{
    /// <summary>
    /// The default dictionary ignores key case, so "Sword" and "sword" address the same slot entry.
    /// </summary>
    [JsonProperty("slots")] public Dictionary<string, MetalToolDisplaySlotRuleConfig> Slots { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}
