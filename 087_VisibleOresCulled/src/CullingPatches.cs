namespace VisibleOresCulled;

using System;
using System.Collections.Concurrent;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Client.Tesselation;
using Vintagestory.API.MathTools;

/// <summary>
/// Implements face occlusion for ore blocks via a postfix on Block.OnJsonTesselation.
///
/// At init we tesselate each target block's shape several times:
///   - "base": shape with all side content removed,
///   - one per side: shape with only that side's content kept.
/// At render we combine base + each side's mesh whose face is exposed.
/// </summary>
internal static class CullingPatches {
	/// <summary>
	/// Keyed by Block instance and filled on the block-textures-loaded event; a block missing here
	/// falls back to the vanilla mesh.
	/// </summary>
	private static readonly ConcurrentDictionary<Block, CachedBlockMeshes> Cache = new();

	/// <summary>
	/// Code prefixes (domain + basic-type prefix) for ore families that should get face culling.
	/// </summary>
	private static readonly string[] TargetCodePrefixes = new[] {
		"game:ore-",
		"game:oregem-",
		"game:meteorite-",
		"geoaddons:bogiron-",
	};

	/// <summary>
	/// Maps a Face_* shape-element name to its side index, using only the first letter after "Face_".
	///   N(orth)=0, E(ast)=1, S(outh)=2, W(est)=3, U(p)=4, D(own)=5. Returns -1 if no match.
	/// </summary>
	private static int ClassifyFaceParent(string? name) {
		if (string.IsNullOrEmpty(name)) return -1;
		if (!name.StartsWith("Face_", StringComparison.OrdinalIgnoreCase)) return -1;
		// Guards the name[5] read: "Face_" alone has length 5 and no side letter.
		if (name.Length < 6) return -1;
		char letter = name[5];
		return letter switch {
			'N' or 'n' => 0,
			'E' or 'e' => 1,
			'S' or 's' => 2,
			'W' or 'w' => 3,
			'U' or 'u' => 4,
			'D' or 'd' => 5,
			_ => -1
		};
	}

	/// <summary>
	/// Classifies an element by the first letter of its name (N, E, S, W, U, D) when that letter is
	/// followed by '_' or '.' (or is the whole name).
	/// Returns -1 if the element name doesn't start with a recognizable side prefix.
	/// </summary>
	private static int ClassifyTopLevelByLetter(string? name) {
		if (string.IsNullOrEmpty(name)) return -1;
		// "Cube" starts with a letter that is not a side, but is rejected by name so its children
		// can be pruned separately.
		if (string.Equals(name, "Cube", StringComparison.OrdinalIgnoreCase)) return -1;
		// A single-letter name such as "N" classifies; longer names need '_' or '.' second, so
		// "North" returns -1 rather than 0.
		if (name.Length > 1) {
			char sep = name[1];
			if (sep != '_' && sep != '.') return -1;
		}
		char letter = name[0];
		return letter switch {
			'N' or 'n' => 0,
			'E' or 'e' => 1,
			'S' or 's' => 2,
			'W' or 'w' => 3,
			'U' or 'u' => 4,
			'D' or 'd' => 5,
			_ => -1
		};
	}

	/// <summary>
	/// Strips elements from a shape's element tree so that only the requested slice remains.
	/// Slice semantics:
	///   -1 : "base" — remove all side content
	///   N  : "side-N" — keep only side content that classifies as side N
	///
	/// "Cube" elements are kept and have their children pruned; other top-level elements are
	/// classified by their leading letter, and unclassified ones are kept in the base only.
	/// </summary>
	private static void PruneShapeForSlice(Shape shape, int slice) {
		if (shape.Elements == null) return;

		var kept = new System.Collections.Generic.List<ShapeElement>();
		foreach (var el in shape.Elements) {
			// Null names become empty and therefore stay unclassified and kept.
			string name = el.Name ?? "";
			if (string.Equals(name, "Cube", StringComparison.OrdinalIgnoreCase)) {
				PruneCubeChildren(el, slice);
				// A side slice keeps the Cube only as the parent of that side's children: its own
				// faces are drawn by the base.
				if (slice >= 0) { el.Faces = new System.Collections.Generic.Dictionary<string, ShapeElementFace>(); el.FacesResolved = new ShapeElementFace[6]; }
				kept.Add(el);
				continue;
			}
			int side = ClassifyTopLevelByLetter(name);
			// Unclassified elements land in the base mesh only and are never culled.
			if (side < 0) { if (slice < 0) kept.Add(el); continue; } // unclassified top-level element → base
			if (slice < 0) continue;                  // "base" drops side content
			if (side == slice) kept.Add(el);           // "side-N" keeps only that side
		}
		// Mutates the shape in place; callers must pass a clone, since the raw shape feeds all
		// seven slices.
		shape.Elements = kept.ToArray();
	}

	/// <summary>
	/// Prunes a Cube's children:
	///   1. "Face_&lt;Side&gt;" children: keep only the matching side (slice behaviour).
	///   2. Letter-prefixed children: keep only if the leading letter classifies as the requested slice.
	///   3. Anything else: kept in the base only.
	/// </summary>
	private static void PruneCubeChildren(ShapeElement cube, int slice) {
		if (cube.Children == null || cube.Children.Length == 0) return;
		var kept = new System.Collections.Generic.List<ShapeElement>();
		foreach (var child in cube.Children) {
			int side = ClassifyFaceParent(child.Name);
			if (side < 0) {
				int topSide = ClassifyTopLevelByLetter(child.Name);
				if (topSide < 0) { if (slice < 0) kept.Add(child); continue; } // base only
				if (slice < 0) continue;                       // base: drop side content
				if (topSide == slice) kept.Add(child);         // side-N: keep only that side
				continue;
			}
			// Face_* children are checked before the letter rule, so "Face_N" counts as north even
			// though 'F' is no side letter.
			if (slice < 0) continue;                          // base: drop all Face_* children
			if (side == slice) kept.Add(child);                // side-N: keep that side
		}
		cube.Children = kept.ToArray();
	}

	private static CachedBlockMeshes? BuildCache(ICoreClientAPI capi, Block block) {
		if (block.Shape?.Base == null) return null;

		// CopyWithPathPrefixAndAppendixOnce avoids doubling "shapes/" or ".json" when the code
		// already carries them.
		var shapeLoc = block.Shape.Base.CopyWithPathPrefixAndAppendixOnce("shapes/", ".json");
		var rawShape = Shape.TryGet(capi, shapeLoc);
		if (rawShape?.Elements == null || rawShape.Elements.Length == 0) {
			capi.Logger.Warning("[VisibleOresCulled] Couldn't load shape '{0}' for block '{1}', skipping culling for this block.",
				shapeLoc, block.Code);
			return null;
		}

		// Detect which sides have actual geometry in the source shape, so we avoid generating
		// meshes for nonexistent sides.
		bool[] sideHasGeometry = new bool[6];
		DetectSidesWithGeometry(rawShape, sideHasGeometry);
		bool anySide = false;
		for (int i = 0; i < 6; i++) if (sideHasGeometry[i]) { anySide = true; break; }
		// A shape with no side content would give seven copies of the same mesh, so culling is
		// skipped and the block stays vanilla.
		if (!anySide) return null;

		var texSource = capi.Tesselator.GetTextureSource(block, 0, false);
		if (texSource == null) return null;

		// The base is built even when empty so the postfix always has something to add exposed
		// sides onto.
		var baseMesh = TesselateSlice(capi, rawShape, texSource, -1, "base");
		var sideMeshes = new MeshData?[6];
		for (int side = 0; side < 6; side++) {
			if (!sideHasGeometry[side]) continue;
			sideMeshes[side] = TesselateSlice(capi, rawShape, texSource, side, "side-" + side);
		}

		return new CachedBlockMeshes { BaseMesh = baseMesh, SideMeshes = sideMeshes };
	}

	/// <summary>
	/// Helper: clone, prune, tesselate and return a slice.
	/// </summary>
	private static MeshData TesselateSlice(ICoreClientAPI capi, Shape shape, ITexPositionSource texSource,
		int slice, string logName) {
		// Each slice prunes its own clone; pruning rawShape directly would strip content needed by
		// later slices.
		var clone = shape.Clone();
		PruneShapeForSlice(clone, slice);
		MeshData mesh;
		capi.Tesselator.TesselateShape("VisibleOresCulled-" + logName, clone, out mesh, texSource,
			null, 0, 0, 0, null, null);
		return mesh;
	}

	private static void DetectSidesWithGeometry(Shape shape, bool[] sideHasGeometry) {
		foreach (var el in shape.Elements) WalkForSides(el, sideHasGeometry);
	}

	private static void WalkForSides(ShapeElement el, bool[] sideHasGeometry) {
		// Content inside a Face_* parent counts as side geometry.
		int side = ClassifyFaceParent(el.Name);
		if (side >= 0) {
			// A Face_* parent counts only when it has children; an empty parent adds no side mesh.
			if (el.Children != null && el.Children.Length > 0) sideHasGeometry[side] = true;
		} else {
			// Letter-prefixed element is geometry on its side.
			int topSide = ClassifyTopLevelByLetter(el.Name);
			// This marks the side but still recurses, so nested letter-prefixed children can mark
			// further sides.
			if (topSide >= 0) sideHasGeometry[topSide] = true;
		}
		if (el.Children != null) {
			foreach (var c in el.Children) WalkForSides(c, sideHasGeometry);
		}
	}

	/// <summary>
	/// False if the neighbour on the given face side is a real block whose opposite-side face
	/// is opaque; true otherwise. Used to hide ore faces that are buried against an opaque block.
	/// </summary>
	/// <param name="side">Face index (0..5) on this block.</param>
	/// <param name="chunkExtBlocks">Extended-chunk neighbour array.</param>
	/// <param name="extIndex3d">Index of the current block in chunkExtBlocks.</param>
	/// <returns>True if this face should render, false if this face is buried and should be culled.</returns>
	private static bool IsSideOpen(int side, Block[]? chunkExtBlocks, int extIndex3d) {
		if (chunkExtBlocks == null) return true; // no neighbor info → render everything
		// MoveIndex[side] is the index step to the neighbour in the extended array, so it relies
		// on side indices 0..5 matching TileSideEnum order.
		int nIndex3d = extIndex3d + TileSideEnum.MoveIndex[side];
		// Out-of-range neighbours render the face rather than risk hiding it.
		if (nIndex3d < 0 || nIndex3d >= chunkExtBlocks.Length) return true;
		Block? neighbor = chunkExtBlocks[nIndex3d];
		if (neighbor == null || neighbor.Id == 0) return true; // air / unloaded → render
		int opposite = TileSideEnum.GetOpposite(side);
		// A neighbour sees this face from its opposite side, e.g. our north face (0) touches the
		// neighbour's south face.
		return !neighbor.SideOpaque[opposite]; // expose only if the neighbor's opposite face is not opaque
	}

	/// <summary>
	/// Used as Harmony Postfix on Block.OnJsonTesselation. Replaces the result with the
	/// precomputed "base + exposed sides" mesh.
	/// </summary>
	public static void OnJsonTesselation_Postfix(Block __instance, ref MeshData? sourceMesh, ref int[]? lightRgbsByCorner,
		BlockPos pos, Block[]? chunkExtBlocks, int extIndex3d) {
		if (!IsTargetBlock(__instance)) return;
		// TryGetValue lets the postfix run on meshing threads while BuildAllCaches may be filling
		// the dictionary.
		if (!Cache.TryGetValue(__instance, out var cache)) return; // no cached meshes → keep vanilla

		const int sideCount = 6;
		var baseMesh = cache.BaseMesh;
		if (baseMesh == null) return;

		// Clone keeps the cached base unchanged, since AddMeshData appends into the result.
		var result = baseMesh.Clone();
		for (int s = 0; s < sideCount; s++) {
			// SideMeshes is always set by BuildCache whenever an entry is cached, so the
			// null-forgiving read holds.
			var sideMesh = cache.SideMeshes![s];
			if (sideMesh != null && IsSideOpen(s, chunkExtBlocks, extIndex3d)) {
				result.AddMeshData(sideMesh);
			}
		}
		// Replaces the mesh vanilla produced; lighting data is left as it came.
		sourceMesh = result;
	}

	/// <summary>
	/// Checks if block code starts with any known ore prefix.
	/// </summary>
	private static bool IsTargetBlock(Block block) {
		string code = block?.Code?.ToString() ?? "";
		foreach (var prefix in TargetCodePrefixes) {
			// Culture-sensitive StartsWith; the prefixes are ASCII with no case folding.
			if (code.StartsWith(prefix)) return true;
		}
		return false;
	}

	public static void Init(ICoreClientAPI capi) {
		clientApi = capi;
		// Caches need block textures for the texture source, so building waits for this event, not
		// startup.
		capi.Event.BlockTexturesLoaded += BuildAllCaches;
	}

	public static void Dispose() {
		if (clientApi != null) clientApi.Event.BlockTexturesLoaded -= BuildAllCaches;
		Cache.Clear();
		clientApi = null;
	}

	/// <summary>
	/// Iterates all registered Blocks; for those whose code starts with a known ore prefix
	/// (game:ore-, game:oregem-, game:meteorite-, geoaddons:bogiron-) pre-tesselates all
	/// variants needed for the occlusion patch.
	/// </summary>
	private static void BuildAllCaches() {
		if (clientApi == null) { return; }
		// Clears first so a repeated texture load rebuilds from scratch without stale Block keys.
		Cache.Clear();
		int matched = 0;
		int cachedCount = 0;
		foreach (var block in clientApi.World.Blocks) {
			if (block == null || block.Code == null) continue;
			if (!IsTargetBlock(block)) continue;
			matched++;
			var entry = BuildCache(clientApi, block);
			if (entry == null) continue;
			// Only blocks with at least one side mesh are cached; others keep vanilla meshes via
			// the postfix's early return.
			Cache[block] = entry;
			cachedCount++;
		}
		clientApi.Logger.Notification("[VisibleOresCulled] Culling enabled for {0} ore block(s).", cachedCount);
		if (matched > 0 && cachedCount == 0) {
			// Target blocks existed but no side-mesh caches could be built, so the patch
			// would silently do nothing.
			clientApi.Logger.Warning("[VisibleOresCulled] Matched {0} ore block(s) but failed to build any side-mesh caches. Culling is inactive; falling back to vanilla rendering.", matched);
		}
	}

	private static ICoreClientAPI? clientApi;
}
