/*
 * Data types for restriction files read with Newtonsoft.Json. A config holds an array of entries
 * whose fields map from camel-case JSON keys. A match pairs an allowed flag and kind with render
 * info. Render info holds optional shapes, texture keys and a scale multiplier, and picks a shelf
 * shape that falls back to the plain shape.
 */
using Newtonsoft.Json;

namespace AlteVik.Shared.Util;

/// <summary>
/// One restriction file: altevik:config/restrictions/*.json.
/// </summary>
public sealed class PatchableRestrictionConfig
{
    [JsonProperty("entries")]
    public PatchableRestrictionEntry[]? Entries { get; set; }
}

public sealed class PatchableRestrictionEntry
{
    /// <summary>
    /// Every field is nullable, so a key missing from the JSON stays null; for example, a null
    /// Allow is not the same as an explicit false.
    /// </summary>
    [JsonProperty("code")] public string? Code { get; set; }
    [JsonProperty("kind")] public string? Kind { get; set; }
    [JsonProperty("allow")] public bool? Allow { get; set; }
    [JsonProperty("types")] public Dictionary<string, string>? Types { get; set; }
    [JsonProperty("shape")] public string? Shape { get; set; }
    [JsonProperty("topShape")] public string? TopShape { get; set; }
    [JsonProperty("bottomShape")] public string? BottomShape { get; set; }
    [JsonProperty("textureKeys")] public string[]? TextureKeys { get; set; }
    [JsonProperty("scaleMultiplier")] public float? ScaleMultiplier { get; set; }
}

public readonly record struct PatchableRestrictionMatch(bool Allowed, string Kind, PatchableRestrictionRenderInfo RenderInfo);

public readonly struct PatchableRestrictionRenderInfo
{
    public PatchableRestrictionRenderInfo(AssetLocation? shape, AssetLocation? topShape, AssetLocation? bottomShape, string[]? textureKeys, float? scaleMultiplier)
    {
        Shape = shape;
        TopShape = topShape;
        BottomShape = bottomShape;
        // A null key array becomes an empty one, so callers can loop over TextureKeys without
        // checking for null.
        TextureKeys = textureKeys ?? Array.Empty<string>();
        ScaleMultiplier = scaleMultiplier;
    }

    public AssetLocation? Shape { get; }
    public AssetLocation? TopShape { get; }
    public AssetLocation? BottomShape { get; }
    public string[] TextureKeys { get; }
    public float? ScaleMultiplier { get; }

    /// <summary>
    /// The null test covers default(PatchableRestrictionRenderInfo), which skips the constructor
    /// and leaves TextureKeys null.
    /// </summary>
    public bool HasTextureKeys => TextureKeys != null && TextureKeys.Length > 0;
    public bool HasScaleMultiplier => ScaleMultiplier.HasValue;
    public bool HasAnyData => Shape != null || TopShape != null || BottomShape != null || HasTextureKeys || HasScaleMultiplier;

    /// <summary>
    /// The top (true) or bottom shelf shape when one is set, else the plain shape.
    /// </summary>
    public AssetLocation? ResolveShape(bool allowConfiguredFallback = true, bool includeDefaults = true)
    {
        // The top shape is used only when both arguments are true. The defaults give TopShape ??
        // Shape, and either argument false gives BottomShape ?? Shape.
        bool top = allowConfiguredFallback && includeDefaults;
        return (top ? TopShape : BottomShape) ?? Shape;
    }
}
