namespace VisibleOresCulled;

using Vintagestory.API.Client;

/// <summary>
/// Pre-tesselated mesh variants for a single ore block: a "base" mesh (all side content removed)
/// and six side meshes, one per direction. At render time we combine base + the side meshes whose
/// face is visible and skip those that are occluded.
/// A side entry is null if the shape has no geometry for that side.
/// </summary>
internal class CachedBlockMeshes {
	/// <summary>
	/// Shared across every chunk that contains this block; the postfix clones it before appending
	/// sides, so it must never be mutated after caching.
	/// </summary>
	public MeshData? BaseMesh;
	public MeshData?[]? SideMeshes;
}
