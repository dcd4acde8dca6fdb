/*
 * Maps texture codes to block-atlas positions. Each texture comes from a variant's or frame's
 * fixed textures, from a snow layer, or from the textures of the placed materials' items and
 * blocks. Both classes follow the same chain: redirect "color", handle snow-layer codes, try fixed
 * textures, then material-derived textures, then bake the chosen CompositeTexture and look it up
 * in the block atlas. A texture missing from the atlas is inserted at once only when the materials
 * source is flagged as running on the main thread. Otherwise insertion is queued for the main
 * thread and the unknown-texture position is returned for now. Wildcard textures with a
 * {placeholder} are filled once per resolved path and kept in a static, lock-guarded dictionary in
 * each class.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace VSRoofing;

public partial class MaterialsTextureSource(
    ICoreClientAPI capi,
    List<AutoRoofMaterialCollection> materials,
    AutoRoofVariant variant,
    BlockPos? pos = null,
    bool mainthread = false,
    int snow = 0)
    : ITexPositionSource {
    /// <summary>
    /// Shared snow-layer textures: the first is used when the snow level reaches a layer's depth,
    /// and the transparent one hides layers the snow does not reach.
    /// </summary>
    private static readonly CompositeTexture snowNormalTexture = new(new AssetLocation("game:block/liquid/snow/normal1"));
    private static readonly CompositeTexture transparentTexture = new(new AssetLocation("game:block/transparent"));

    /// <summary>
    /// Filled wildcard textures keyed by their resolved asset path, shared by every instance and
    /// thread; in this class it is only read and written under a lock on the dictionary itself.
    /// </summary>
    private static Dictionary<AssetLocation, CompositeTexture> wildCardTextures = [];

    /// <summary>
    /// The first matching source wins, in the order of the branches below. Any path that finds no
    /// texture, or finds one not yet in the atlas off the main thread, ends at the unknown-texture
    /// position.
    /// </summary>
    public TextureAtlasPosition? this[string textureCode] {
        get {
            TextureAtlasPosition? texturePosition = null;
            CompositeTexture? cTexture = null;
            // Built before "color" is redirected, so the snow key comes from the code as
            // requested, e.g. "color-snow", not from the redirected code.
            var textureCodeSnow = textureCode + "-snow";
            switch (textureCode) {
                case "color": {
                    if (variant.ColorTextureCode is not null) {
                        textureCode = variant.ColorTextureCode;
                    }
                    else {
                        return capi.BlockTextureAtlas.UnknownTexturePosition;
                    }

                    break;
                }
            }

            // The text from the sixth character on is read as a layer depth. With snow 2, layers
            // of depth 1 and 2 get the snow texture and depth 3 gets the transparent one, so
            // deeper layers only show as snow grows; with no snow every layer is transparent.
            if (textureCode.StartsWith("snow")) {
                if (snow > 0) {
                    var depth = textureCode[5..].ToInt();
                    if (snow >= depth) {
                        cTexture = snowNormalTexture;
                    }
                    else {
                        cTexture = transparentTexture;
                    }
                }
                else {
                    cTexture = transparentTexture;
                }
            }
            else if (snow > 0 && variant.Textures?.ContainsKey(textureCodeSnow) == true) {
                cTexture = variant.Textures[textureCodeSnow];
            }
            else if (variant.Textures?.ContainsKey(textureCode) == true) {
                cTexture = variant.Textures[textureCode];
            }
            else switch (variant.TexturesFromMaterial) {
                // Index picks a placed material, and that material's primary collectible's own
                // texture under TextureCode is reused, read from Item.Textures or Block.Textures
                // by item class. An index past the material list, or a missing code, leaves
                // cTexture null.
                case not null when variant.TexturesFromMaterial.TryGetValue(textureCode, out var texture): {
                    if (materials.Count > texture.Index) {
                        var collectible = materials[texture.Index].Primary.Collectible;
                        if (collectible.ItemClass == EnumItemClass.Item &&
                            ((Item)collectible).Textures.ContainsKey(texture.TextureCode)) {
                            cTexture = ((Item)collectible).Textures[texture.TextureCode];
                        }
                        else if (collectible.ItemClass == EnumItemClass.Block &&
                                 ((Block)collectible).Textures.ContainsKey(texture.TextureCode)) {
                            cTexture = ((Block)collectible).Textures[texture.TextureCode];
                        }
                    }

                    break;
                }
                // not precached dynamic textures
                case var _ when variant.TexturesByMaterial is not null && variant.TexturesByMaterial.TryGetValue(textureCode, out var texture) &&
                               texture.Index < materials.Count && texture.Index < variant.Materials!.Length: {
                    foreach (var assetLocation in texture.Textures.Keys) {
                        if (!WildcardUtil.Match(assetLocation, materials[texture.Index].Primary.Collectible.Code) ||
                            !texture.Textures.TryGetValue(assetLocation, out var texturePath)) {
                            continue;
                        }

                        // The first {name} in the base path is replaced by the collectible's
                        // variant value for that name; e.g. a path containing {wood} for a
                        // collectible whose "wood" variant is oak resolves to the same path with
                        // oak.
                        if (texturePath.Base.Path.Contains('{')) {
                            var match = VariantRegex().Match(texturePath.Base);
                            // Without a complete {...} group the loop ends with cTexture still
                            // null.
                            if (!match.Success) {
                                break;
                            }

                            var variation = materials[texture.Index].Primary.Collectible.Variant[match.Groups[1].Value];
                            var assetLocationPath = new AssetLocation(texturePath.Base.Path.Replace("{" + match.Groups[1].Value + "}", variation));

                            // Lookup and insertion share one lock, so two threads cannot both add
                            // the same path. A cached hit reuses that texture, and its break
                            // leaves the foreach, not just the lock.
                            lock (wildCardTextures) {
                                if (wildCardTextures.TryGetValue(assetLocationPath, out cTexture)) {
                                    break;
                                }

                                // Cloned so the shared configured texture keeps its placeholder
                                // and can be filled again for other variants.
                                cTexture = texturePath.Clone();
                                cTexture.FillPlaceholder("{" + match.Groups[1].Value + "}", variation);
                                wildCardTextures.Add(assetLocationPath, cTexture);
                            }

                            break;
                        }

                        // A path without a placeholder is used as configured.
                        cTexture = texturePath;
                        break;
                    }

                    break;
                }
            }

            if (cTexture is not null) {
                if (cTexture.Baked is null) {
                    // This TexPositionSource will internally cache the result, so we do not need to cache it here
                    cTexture.Bake(capi.Assets);
                }

                AssetLocation? bakedNameLocation = null;
                // With alternates, one baked variant is picked by hashing the block position into
                // the variant count, so a given position always shows the same alternate; pos must
                // be set whenever alternates exist.
                if (cTexture.Alternates is not null) {
                    bakedNameLocation =
                        cTexture.Baked.BakedVariants[
                            GameMath.MurmurHash3Mod(pos!.X, pos.Y, pos.Z, cTexture.Baked.BakedVariants.Length)
                        ].BakedName;
                }
                else {
                    bakedNameLocation = cTexture.Baked.BakedName;
                }

                // A null result means this baked name is not in the block atlas yet.
                texturePosition = capi.BlockTextureAtlas[bakedNameLocation];

                if (texturePosition is null) {
                    // This CompositeTexture is not cached on the main thread yet, so enqueue into the main thread just to be sure
                    if (mainthread) {
                        capi.BlockTextureAtlas.GetOrInsertTexture(cTexture, out _, out texturePosition);
                        return texturePosition ?? capi.BlockTextureAtlas.UnknownTexturePosition;
                    }
                    else {
                        // Off the main thread insertion is only queued. The lambda's write to
                        // texturePosition happens after this call has returned, so this request
                        // gets the unknown position; requests made after the task has run find the
                        // texture in the atlas.
                        capi.Event.EnqueueMainThreadTask(() => {
                            capi.BlockTextureAtlas.GetOrInsertTexture(cTexture, out _, out texturePosition);
                        }, "");
                    }
                }
                else {
                    return texturePosition;
                }
            }

            return capi.BlockTextureAtlas.UnknownTexturePosition;
        }
    }

    /// <summary>
    /// Every position returned comes from the block atlas, so its size is reported.
    /// </summary>
    public Size2i AtlasSize => capi.BlockTextureAtlas.Size;

    /// <summary>
    /// Captures the name between the first pair of braces in a path.
    /// </summary>
    [GeneratedRegex(@"{([^}]*)}")]
    private static partial Regex VariantRegex();
}

public partial class FrameTextureSource(
    ICoreClientAPI capi,
    CollectibleObject? collectible,
    AutoRoofFrame frame,
    int snow = 0)
    : ITexPositionSource {
    /// <summary>
    /// Same lookup chain as MaterialsTextureSource, but for a frame and one optional collectible
    /// instead of a material list. These snow textures and this cache are separate statics of this
    /// class.
    /// </summary>
    private static readonly CompositeTexture snowNormalTexture = new(new AssetLocation("game:block/liquid/snow/normal1"));
    private static readonly CompositeTexture transparentTexture = new(new AssetLocation("game:block/transparent"));

    private static Dictionary<AssetLocation, CompositeTexture> wildCardTextures = [];

    /// <summary>
    /// Public and writable, so a caller can point an existing source at another collectible or
    /// frame between lookups.
    /// </summary>
    public CollectibleObject? collectible = collectible;
    public AutoRoofFrame frame = frame;
    public BlockPos? pos;

    public TextureAtlasPosition? this[string textureCode] {
        get {
            TextureAtlasPosition? texturePosition = null;
            CompositeTexture? cTexture = null;
            // There is no "-snow" override here: after "color" is redirected, snow codes, fixed
            // textures and material textures are tried in turn.
            if (textureCode == "color") {
                textureCode = frame.ColorTextureCode;
            }

            if (textureCode.StartsWith("snow")) {
                if (snow > 0) {
                    var depth = textureCode[5..].ToInt();
                    if (snow >= depth) {
                        cTexture = snowNormalTexture;
                    }
                    else {
                        cTexture = transparentTexture;
                    }
                }
                else {
                    cTexture = transparentTexture;
                }
            }
            else if (frame.Textures?.ContainsKey(textureCode) == true) {
                cTexture = frame.Textures[textureCode];
            }
            else switch (frame.TexturesFromMaterial) {
                case not null when frame.TexturesFromMaterial.TryGetValue(textureCode, out var texture): {
                    // With no collectible, material-derived codes find nothing and end at the
                    // unknown position.
                    if (collectible is not null) {
                        if (collectible.ItemClass == EnumItemClass.Item && ((Item)collectible).Textures.ContainsKey(texture.TextureCode)) {
                            cTexture = ((Item)collectible).Textures[texture.TextureCode];
                        }
                        else if (collectible.ItemClass == EnumItemClass.Block && ((Block)collectible).Textures.ContainsKey(texture.TextureCode)) {
                            cTexture = ((Block)collectible).Textures[texture.TextureCode];
                        }
                    }

                    break;
                }
                // not precached dynamic textures
                case var _ when frame.TexturesByMaterial?.TryGetValue(textureCode, out var texture) == true: {
                    foreach (var assetLocation in texture.Textures.Keys) {
                        if (!WildcardUtil.Match(assetLocation, collectible!.Code) ||
                            !texture.Textures.TryGetValue(assetLocation, out var texturePath)) {
                            continue;
                        }

                        if (texturePath.Base.Path.Contains('{')) {
                            var match = VariantRegex().Match(texturePath.Base);
                            if (!match.Success) {
                                break;
                            }

                            var variation = collectible!.Variant[match.Groups[1].Value];
                            var assetLocationPath = new AssetLocation(texturePath.Base.Path.Replace("{" + match.Groups[1].Value + "}", variation));

                            lock (wildCardTextures) {
                                if (wildCardTextures.TryGetValue(assetLocationPath, out cTexture)) {
                                    break;
                                }

                                cTexture = texturePath.Clone();
                                cTexture.FillPlaceholder("{" + match.Groups[1].Value + "}", variation);
                                wildCardTextures.Add(assetLocationPath, cTexture);
                            }

                            break;
                        }

                        cTexture = texturePath;
                        break;
                    }

                    break;
                }
            }

            if (cTexture is not null) {
                if (cTexture.Baked is null) {
                    // This TexPositionSource will internally cache the result, so we do not need to cache it here
                    cTexture.Bake(capi.Assets);
                }

                // No alternate is chosen here, so the plain baked name is always looked up.
                texturePosition = capi.BlockTextureAtlas[cTexture.Baked.BakedName];
                // This class has no main-thread branch, so a texture missing from the atlas always
                // yields the unknown position on this call.
                if (texturePosition is null) {
                    // This CompositeTexture is not cached on the main thread yet, so enqueue into the main thread just to be sure
                    capi.Event.EnqueueMainThreadTask(() => {
                        capi.BlockTextureAtlas.GetOrInsertTexture(cTexture, out _, out texturePosition);
                    }, "");
                }
                else {
                    return texturePosition;
                }
            }

            return capi.BlockTextureAtlas.UnknownTexturePosition;
        }
    }

    public Size2i AtlasSize => capi.BlockTextureAtlas.Size;

    [GeneratedRegex(@"{([^}]*)}")]
    private static partial Regex VariantRegex();
}
