using System;
using System.Collections.Concurrent;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Coinage.Systems;

/// <summary>
/// Client-only cache for GPU mesh data, keyed by a mesh key string.
/// Data is never evicted automatically.
/// </summary>
internal class CoinageMeshCacheSystem : ModSystem
{
    private readonly ConcurrentDictionary<string, MeshData> _meshes = [];

    /// <summary>
    /// Only the client holds meshes, so the server never creates this system.
    /// </summary>
    public override bool ShouldLoad(EnumAppSide forSide) => forSide == EnumAppSide.Client;

    /// <summary>
    /// Attempts to retrieve a cached mesh by key.
    /// </summary>
    /// <param name="key">The mesh key.</param>
    /// <param name="mesh">The cached mesh data, or null if not found.</param>
    /// <returns>True if the mesh was found in the cache.</returns>
    public bool TryGetMesh(string key, out MeshData? mesh) => _meshes.TryGetValue(key, out mesh);

    /// <summary>
    /// Returns the cached mesh for the given key, creating it via
    /// <paramref name="creator"/> if it does not yet exist.
    /// </summary>
    /// <param name="key">The mesh key.</param>
    /// <param name="creator">Factory called with <paramref name="key"/> only on a cache miss.</param>
    /// <returns>The cached or newly created mesh.</returns>
    public MeshData GetOrCreateMesh(string key, Func<string, MeshData> creator) => _meshes.GetOrAdd(key, creator);

    /// <summary>
    /// Stores a mesh in the cache under the given key, overwriting any existing entry.
    /// The cache takes ownership of the mesh and will dispose it on shutdown.
    /// </summary>
    /// <param name="key">The mesh key.</param>
    /// <param name="mesh">The mesh data to cache.</param>
    public void SetMesh(string key, MeshData mesh) => _meshes.AddOrUpdate(key, mesh, (k, v) => mesh);

    /// <summary>
    /// Removes the cached mesh for a key.
    /// </summary>
    /// <param name="key">The mesh key.</param>
    /// <returns>True if an entry was removed.</returns>
    public bool ReleaseMesh(string key)
    {
        // The removed mesh is discarded without disposal, so the caller keeps responsibility for
        // it.
        return _meshes.TryRemove(key, out _);
    }

    /// <inheritdoc />
    public override void Dispose()
    {
        base.Dispose();
        // Only meshes still cached at shutdown are disposed; the cache is then cleared so a second
        // Dispose cannot dispose them again.
        foreach (var mesh in _meshes.Values) mesh.Dispose();
        _meshes.Clear();
    }
}
