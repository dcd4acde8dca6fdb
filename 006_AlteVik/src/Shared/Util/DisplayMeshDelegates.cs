namespace AlteVik.Shared.Util;

/// <summary>
/// Builds a slot's own display mesh; null falls back to the default mesh.
/// </summary>
public delegate MeshData? CustomDisplayMeshBuilder(ItemSlot slot, int slotIndex);

/// <summary>
/// Tells whether the default display transforms apply to a slot's mesh.
/// </summary>
public delegate bool DisplayMeshTransformPredicate(ItemSlot slot, int slotIndex, bool usedCustomMesh);
