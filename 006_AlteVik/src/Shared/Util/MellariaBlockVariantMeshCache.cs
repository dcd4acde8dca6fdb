/*
 * Keeps one set of named variant values for a block, such as a material, and uses them both to
 * fill "{key}" placeholders in texture paths and to build and cache a mesh. Callers feed values in
 * from the "types" tree of a block entity or item stack through the two Update methods. Those
 * methods drop the cached mesh whenever any value changes. EnsureTreeAttributes writes the values
 * back to a tree. GetOrCreateBlockMesh rebuilds only when the block code or the sorted key=value
 * suffix differs from the one stored with the last mesh, and it prefers a contained mesh source
 * behavior over plain tesselation. The values dictionary holds exactly the keys given to the
 * constructor, never more or fewer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Shared.Util;

internal sealed class MellariaBlockVariantMeshCache
{
    private const string MellariaTypesAttribute = "types";

    /// <summary>
    /// Fallback per key; its key set fixes which keys this cache reads, writes and puts into the
    /// cache key, and it is never written after construction.
    /// </summary>
    private readonly Dictionary<string, string> defaults;
    /// <summary>
    /// Current value per key, starting as a copy of the defaults.
    /// </summary>
    private readonly Dictionary<string, string> values;
    /// <summary>
    /// Mesh from the last build, paired with the key in cacheKey that it was built for; Invalidate
    /// clears both together.
    /// </summary>
    private MeshData mesh;
    private string cacheKey;

    /// <summary>
    /// A key repeated in the arguments makes ToDictionary throw, so each key may appear once; keys
    /// compare ordinally, so case matters.
    /// </summary>
    public MellariaBlockVariantMeshCache(params (string Key, string Default)[] defaults)
    {
        this.defaults = defaults.ToDictionary(
            pair => pair.Key,
            pair => pair.Default,
            StringComparer.Ordinal);

        // Built from this.defaults so that values is a separate dictionary and later updates leave
        // the defaults untouched.
        values = this.defaults.ToDictionary(
            pair => pair.Key,
            pair => pair.Value,
            StringComparer.Ordinal);
    }

    /// <summary>
    /// Builds a cache with the single key "material", so a stack without that type resolves to
    /// "oak" unless another default is passed.
    /// </summary>
    public static MellariaBlockVariantMeshCache ForMaterial(string defaultMaterial = "oak")
    {
        return new(("material", defaultMaterial));
    }

    public bool UpdateFromTreeAttributes(ITreeAttribute tree)
    {
        var typesTree = tree.GetTreeAttribute(MellariaTypesAttribute);
        return UpdateFromTypes(typesTree);
    }

    public bool UpdateFromItemStack(ItemStack stack)
    {
        var typesTree = stack?.Attributes.GetTreeAttribute(MellariaTypesAttribute);
        return UpdateFromTypes(typesTree);
    }

    /// <summary>
    /// Each known key takes its value from types, or its default when types is null or the entry is
    /// absent or blank; keys in types that are not in defaults are ignored. Example: material is
    /// "birch" and the types tree is empty, so material goes back to "oak", the mesh is dropped and
    /// true is returned.
    /// </summary>
    private bool UpdateFromTypes(ITreeAttribute types)
    {
        var changed = false;

        foreach (var (key, defaultValue) in defaults)
        {
            var value = NormalizeTypeValue(types?.GetString(key), defaultValue);
            if (values[key] == value)
            {
                continue;
            }

            values[key] = value;
            changed = true;
        }

        if (changed)
        {
            Invalidate();
        }

        return changed;
    }

    /// <summary>
    /// A non-blank value already in the tree wins; otherwise the current value is used, and if that
    /// is blank the default. The result goes into values and back into the tree, so the tree ends
    /// with every known key set. No Invalidate here, but the key check in GetOrCreateBlockMesh
    /// still sees a changed value.
    /// </summary>
    public void EnsureTreeAttributes(ITreeAttribute tree)
    {
        var types = tree.GetOrAddTreeAttribute(MellariaTypesAttribute);

        foreach (var (key, defaultValue) in defaults)
        {
            var value = NormalizeTypeValue(types.GetString(key), values[key]);
            values[key] = NormalizeTypeValue(value, defaultValue);
            types.SetString(key, values[key]);
        }
    }

    public void Invalidate()
    {
        mesh = null;
        cacheKey = null;
    }

    /// <summary>
    /// Sorting by key makes the suffix independent of dictionary order; one key gives
    /// "material=oak", two give "a=x|b=y".
    /// </summary>
    public string GetCacheKeySuffix()
    {
        return string.Join("|", values.OrderBy(pair => pair.Key, StringComparer.Ordinal)
            .Select(pair => pair.Key + "=" + pair.Value));
    }

    /// <summary>
    /// Starts from the block's own textures, preferring the baked name over the base, then lets
    /// textureTemplates add codes or override them. Every path has its placeholders filled from the
    /// current values and is resolved in the block's domain. Codes compare case-insensitively, so a
    /// template for "Wood" replaces the block texture "wood".
    /// </summary>
    public ITexPositionSource CreateTextureSource(
        ICoreClientAPI capi,
        Block block,
        IReadOnlyDictionary<string, string> textureTemplates = null)
    {
        var textures = new Dictionary<string, AssetLocation>(StringComparer.OrdinalIgnoreCase);

        if (block.Textures != null)
        {
            foreach (var (textureCode, compositeTexture) in block.Textures)
            {
                var textureLocation = compositeTexture.Baked?.BakedName ?? compositeTexture.Base;
                // A texture with neither a baked name nor a base is skipped rather than mapped to
                // null.
                if (textureLocation == null)
                {
                    continue;
                }

                textures[textureCode] = ResolveTextureLocation(textureLocation.ToString(), block);
            }
        }

        if (textureTemplates != null)
        {
            foreach (var (textureCode, texturePath) in textureTemplates)
            {
                textures[textureCode] = ResolveTextureLocation(texturePath, block);
            }
        }

        return new ContainedTextureSource(
            capi,
            capi.BlockTextureAtlas,
            textures,
            $"For MELLARIA block {block.Code}");
    }

    /// <summary>
    /// The cached mesh is returned only when it exists and was built for the same block code and
    /// values; forceRebuild skips that check.
    /// </summary>
    public MeshData GetOrCreateBlockMesh(
        ICoreClientAPI capi,
        Block block,
        BlockPos pos,
        bool forceRebuild = false)
    {
        var expectedCacheKey = GetCacheKey(block);
        // The key comparison catches a changed variant even when the caller does not pass forceRebuild.
        if (!forceRebuild && mesh != null && cacheKey == expectedCacheKey)
        {
            return mesh;
        }

        var source = GetPreferredMeshSource(block);
        if (source != null)
        {
            // The mesh source gets a new stack of the block carrying the current values under
            // "types", so it renders this variant.
            var stack = new ItemStack(block);
            WriteStackTypes(stack);
            mesh = source.GenMesh(
                new DummySlot(stack),
                capi.BlockTextureAtlas,
                pos);
        }
        else
        {
            // Without a mesh source the block is tesselated as is, so the values do not shape this
            // mesh even though they still form part of the key.
            capi.Tesselator.TesselateBlock(block, out mesh);
        }

        cacheKey = expectedCacheKey;
        return mesh;
    }

    /// <summary>
    /// First checks behaviors in order for one whose type's full name starts with
    /// "AttributeRenderingLibrary.". If none matches, it falls back to the block's own
    /// IContainedMeshSource lookup, which may give null.
    /// </summary>
    private static IContainedMeshSource GetPreferredMeshSource(Block block)
    {
        if (block.CollectibleBehaviors != null)
        {
            foreach (var behavior in block.CollectibleBehaviors)
            {
                if (behavior is not IContainedMeshSource meshSource)
                {
                    continue;
                }

                if (behavior.GetType().FullName?.StartsWith("AttributeRenderingLibrary.", StringComparison.Ordinal) == true)
                {
                    return meshSource;
                }
            }
        }

        return block.GetCollectibleInterface<IContainedMeshSource>();
    }

    private void WriteStackTypes(ItemStack stack)
    {
        var types = stack.Attributes.GetOrAddTreeAttribute(MellariaTypesAttribute);
        foreach (var (key, value) in values)
        {
            types.SetString(key, value);
        }
    }

    private string GetCacheKey(Block block)
    {
        return block.Code + "|" + GetCacheKeySuffix();
    }

    private AssetLocation ResolveTextureLocation(string texturePath, Block block)
    {
        return AssetLocation.Create(
            ReplacePlaceholders(texturePath),
            block.Code.Domain);
    }

    /// <summary>
    /// Replaces each "{key}" with its value, ordinal and case-sensitive; with the default,
    /// "block/wood/{material}" becomes "block/wood/oak". Placeholders for unknown keys stay in the
    /// path.
    /// </summary>
    private string ReplacePlaceholders(string value)
    {
        var result = value;
        foreach (var (key, replacement) in values)
        {
            result = result.Replace("{" + key + "}", replacement, StringComparison.Ordinal);
        }

        return result;
    }

    /// <summary>
    /// Null, empty and whitespace-only strings all count as missing.
    /// </summary>
    private static string NormalizeTypeValue(string value, string fallback)
    {
        return string.IsNullOrWhiteSpace(value) ? fallback : value;
    }
}
