using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AlteVik.Shared.Util;

/// <summary>
/// Shared helpers for the "generic fill mesh" pattern:
/// load a shape fresh (so in-place element edits do not poison a shared cached
/// <see cref="Shape"/> instance), override its texture map with the held stack's real
/// block textures, apply element filters + a fill-height adjustment, resolve references,
/// and tesselate with a fallback texture source.
/// </summary>
internal static class FillShapeLoader
{
	/// <summary>
	/// Mutates a shape's single root element: scales the Y axis from the bottom by
	/// <paramref name="fillRatio"/> and recalculates the UV V-end for every face uv
	/// array so the textured top appears at the fill level.
	/// </summary>
	public static void ApplyFillHeight(Shape? shape, float fillRatio, bool adjustChildElements = false)
	{
		// The adjustment edits only Elements[0]. Shapes with no elements, or with malformed
		// coordinates, are left untouched.
		if (shape?.Elements ==null || shape.Elements.Length == 0)
		{
			return;
		}
		var rootElement = shape.Elements[0];
		if (rootElement.From == null || rootElement.To == null || rootElement.From.Length < 2 || rootElement.To.Length < 2)
		{
			return;
		}

		var baseY = rootElement.From[1];
		var lengthY = rootElement.To[1] - baseY;
		var scaledTopY = baseY + lengthY * GameMath.Clamp(fillRatio, 0f, 1f);

		if (adjustChildElements && rootElement.Children != null)
		{
			foreach (var element in rootElement.Children)
			{
				if (element?.From == null || element.To == null || element.From.Length < 2 || element.To.Length < 2)
				{
					continue;
				}
				// Child elements are shifted so their bottom sits at the new top, relative to the
				// root's base, while keeping their original Y length.
				element.To[1] = scaledTopY - baseY - (element.From[1] - element.To[1]);
				element.From[1] = scaledTopY - baseY;
			}
		}

		rootElement.To[1] = scaledTopY;

		if (rootElement.FacesResolved == null)
		{
			return;
		}
		// Only the first four faces (the sides) get their V end changed. The top and bottom UVs
		// stay as they were.
		for (var faceIndex = 0; faceIndex < 4 && faceIndex < rootElement.FacesResolved.Length; faceIndex++)
		{
			if (rootElement.FacesResolved[faceIndex]?.Uv != null && rootElement.FacesResolved[faceIndex].Uv.Length >= 4)
			{
				// The V end is set to the absolute scaled top Y, so a side's texture spans the
				// same height as its geometry.
				rootElement.FacesResolved[faceIndex].Uv[3] = (float)scaledTopY;
			}
		}
	}

	public delegate ShapeElement[] ElementFilter(ShapeElement[] rootElements);

	/// <summary>
	/// Attempts to tesselate the shape asset under <paramref name="shapeLocation"/> into
	/// <paramref name="mesh"/>, resolving textures against the stack's real block/item
	/// texture map. On failure, returns false and explains why in
	/// <paramref name="failureReason"/>.
	/// </summary>
	public static bool TryBuild(
		ICoreClientAPI capi,
		AssetLocation? shapeLocation,
		ItemStack stack,
		IReadOnlyList<string> textureKeyFallbacks,
		ElementFilter? elementFilter,
		out MeshData? mesh,
		out string? failureReason)
	{
		mesh = null;
		failureReason = null;

		var shape = shapeLocation == null ? null : LoadFreshShape(capi, shapeLocation);
		if (shape?.Elements == null || shape.Elements.Length == 0)
		{
			failureReason = $"Shape asset not found or empty: {shapeLocation}";
			return false;
		}

		// Texture keys resolved from the stack override the shape's own entries. A key that cannot
		// be resolved keeps the shape's original texture.
		shape.Textures ??= new Dictionary<string, AssetLocation>();
		foreach (var key in textureKeyFallbacks)
		{
			if (string.IsNullOrEmpty(key))
			{
				continue;
			}
			var atlasLoc = GetTextureBase(capi, stack, key);
			if (atlasLoc != null)
			{
				shape.Textures[key] = atlasLoc;
			}
		}

		if (elementFilter != null)
		{
			var filtered = elementFilter(shape.Elements);
			// An empty filter result is reported as a failure instead of tesselating an empty
			// shape.
			if (filtered == null || filtered.Length == 0)
			{
				failureReason = "Element filter removed every element";
				return false;
			}
			shape.Elements = filtered;
		}

		// Resolve references on the fresh copy so texture-override assignment
		// does not mutate a shared cached Shape instance.
		shape.ResolveReferences(capi.World.Logger, shapeLocation?.ToString() ?? "(unknown shape)");

		var texSource = new FallbackTexSource(capi, shape.Textures, stack);
		try
		{
			// Exceptions thrown by the tesselator are reported through failureReason rather than
			// propagated.
			capi.Tesselator.TesselateShape(
				$"AlteVik fill mesh ({shapeLocation})",
				shape,
				out mesh,
				texSource,
				null,
				0,
				0,
				0);
		}
		catch (Exception ex)
		{
			failureReason = $"Tesselator threw: {ex.Message}";
			return false;
		}

		if (mesh == null || mesh.VerticesCount <= 0)
		{
			failureReason = "Tesselation produced zero vertices";
			return false;
		}

		return true;
	}

	/// <summary>
	/// Loads a shape fresh from its asset bytes rather than reusing a collectible's
	/// cached <see cref="Shape"/> instance, so renderer-side element/texture edits
	/// can never pollute the shared shape used elsewhere.
	/// </summary>
	private static Shape? LoadFreshShape(ICoreAPI api, AssetLocation shapeLocation)
	{
		// The prefix and suffix are added only when missing, so both "x" and "shapes/x.json"
		// resolve to the same asset.
		var path = shapeLocation.Clone().WithPathPrefixOnce("shapes/").WithPathAppendixOnce(".json");
		var asset = api.Assets.TryGet(path, true);
		return asset?.ToObject<Shape>();
	}

	/// <summary>
	/// Resolves an item's own texture base from its block or item texture list.
	/// Prefers an exact key match, then "all", then the first declared entry.
	/// </summary>
	public static AssetLocation? GetTextureBase(ItemStack stack, string key)
	{
		var items = stack.Class == EnumItemClass.Item
			? stack.Item?.Textures
			: stack.Block?.Textures;
		if (items == null || items.Count == 0)
		{
			return null;
		}

		if (items.TryGetValue(key, out var match) && match?.Base != null)
		{
			return match.Base;
		}
		// The "all" fallback is skipped when "all" itself was the requested key and it already
		// missed.
		if (key != "all" && items.TryGetValue("all", out var all) && all?.Base != null)
		{
			return all.Base;
		}

		// Dictionary enumeration order decides which entry counts as "first".
		foreach (var composite in items.Values)
		{
			if (composite?.Base != null)
			{
				return composite.Base;
			}
		}

		return null;
	}

	/// <summary>
	/// <see cref="GetTextureBase(ItemStack,string)"/> with known variant textures and the
	/// held stack's declared shape looked up fresh from its asset bytes as fallbacks.
	/// </summary>
	private static AssetLocation? GetTextureBase(ICoreAPI api, ItemStack stack, string key)
	{
		return GetTextureBase(stack, key) ?? GetKnownVariantTextureBase(stack, key) ?? GetShapeTextureBase(api, stack, key);
	}

	/// <summary>
	/// Hardcoded fallback for aged firewood stacks, mapping each texture key to its
	/// known texture path.
	/// </summary>
	private static AssetLocation? GetKnownVariantTextureBase(ItemStack stack, string key)
	{
		var code = stack.Collectible?.Code?.Path ?? string.Empty;
		if (!code.Equals("agedfirewood", StringComparison.OrdinalIgnoreCase))
		{
			return null;
		}

		return key switch
		{
			"north" => new AssetLocation("block/wood/firewood/aged/north"),
			"south" => new AssetLocation("block/wood/firewood/aged/south"),
			"side" => new AssetLocation("block/wood/firewood/aged/side"),
			"bark" => new AssetLocation("block/wood/firewood/aged/bark"),
			_ => null
		};
	}

	/// <summary>
	/// Last-resort lookup: loads the collectible's declared shape
	/// bytes fresh and reads their texture map.
	/// </summary>
	private static AssetLocation? GetShapeTextureBase(ICoreAPI api, ItemStack stack, string key)
	{
		var compositeShape = stack.Class == EnumItemClass.Item ? stack.Item?.Shape : stack.Block?.Shape;
		if (compositeShape?.Base == null)
		{
			return null;
		}

		var textures = LoadFreshShape(api, compositeShape.Base)?.Textures;
		if (textures == null || textures.Count == 0)
		{
			return null;
		}

		if (textures.TryGetValue(key, out var match) && match != null)
		{
			return match;
		}
		if (key != "all" && textures.TryGetValue("all", out var all) && all != null)
		{
			return all;
		}

		foreach (var value in textures.Values)
		{
			if (value != null)
			{
				return value;
			}
		}

		return null;
	}

	/// <summary>
	/// Builds a stable cache/signature tag from the resolved texture paths
	/// for each of the given keys, in key order. Falls back to the raw key for unresolved
	/// bindings so unresolved shapes produce a distinct, stable tag.
	/// </summary>
	public static string GetTextureCacheTag(ItemStack stack, params string[] keys)
	{
		if (keys.Length == 0)
		{
			return "_";
		}

		var parts = new string[keys.Length];
		for (var i = 0; i < keys.Length; i++)
		{
			// An unresolved key uses its raw key text, so the tag still varies with the requested
			// keys.
			parts[i] = GetTextureBase(stack, keys[i])?.ToString() ?? keys[i];
		}
		return string.Join("|", parts);
	}

	private sealed class FallbackTexSource : ITexPositionSource
	{
		private readonly ICoreClientAPI capi;
		private readonly IDictionary<string, AssetLocation> shapeTextures;
		private readonly ItemStack stack;

		public FallbackTexSource(ICoreClientAPI capi, IDictionary<string, AssetLocation> shapeTextures, ItemStack stack)
		{
			this.capi = capi;
			this.shapeTextures = shapeTextures;
			this.stack = stack;
		}

		public Size2i AtlasSize => capi.BlockTextureAtlas.Size;

		public TextureAtlasPosition this[string textureCode]
		{
			// The lookup tries an existing atlas entry, then inserts the texture, and only then
			// falls back to the atlas's unknown-texture position. It never returns null.
			get
			{
				var path = ResolveTexturePath(textureCode);
				if (path == null)
				{
					return capi.BlockTextureAtlas.UnknownTexturePosition;
				}

				var existing = capi.BlockTextureAtlas[path];
				if (existing != null)
				{
					return existing;
				}
				if (capi.BlockTextureAtlas.GetOrInsertTexture(path, out _, out var inserted))
				{
					return inserted;
				}
				return capi.BlockTextureAtlas.UnknownTexturePosition;
			}
		}

		private AssetLocation? ResolveTexturePath(string? textureCode)
		{
			// Textures assigned on the shape win first, then the stack's own lookup chain, then
			// the code itself parsed as an asset path.
			if (!string.IsNullOrEmpty(textureCode) && shapeTextures.TryGetValue(textureCode, out var assigned) && assigned != null)
			{
				return assigned;
			}

			var fromStack = GetTextureBase(capi, stack, textureCode!);
			if (fromStack != null)
			{
				return fromStack;
			}

			if (!string.IsNullOrEmpty(textureCode))
			{
				try
				{
					return new AssetLocation(textureCode);
				}
				catch
				{
					// not a valid texture path; fall through to null
				}
			}

			return null;
		}
	}
}

/// <summary>
/// A <see cref="ITexPositionSource"/> that always resolves to a fixed atlas position
/// for every texture code.
/// </summary>
internal sealed class FixedTextureSource : ITexPositionSource
{
	private readonly TextureAtlasPosition texPos;

	public FixedTextureSource(Size2i atlasSize, TextureAtlasPosition texPos)
	{
		AtlasSize = atlasSize;
		this.texPos = texPos;
	}

	public TextureAtlasPosition this[string textureCode] => this.texPos;
	public Size2i AtlasSize { get; }
}
