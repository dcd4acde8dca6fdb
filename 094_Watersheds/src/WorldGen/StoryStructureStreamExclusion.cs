using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace Watersheds.WorldGen;

/// <summary>
/// Keeps streams away from story structures: the chunks that a placed structure's bounds (or
/// landform radius) touch are excluded from stream pathing, at both chunk scales.
/// </summary>
public static class StoryStructureStreamExclusion
{
    private static readonly object _initLock = new();
    private static volatile bool _initialized;
    private static (int x1, int z1, int x2, int z2)[] _areas = Array.Empty<(int, int, int, int)>();

    public static void EnsureInitialized(ICoreServerAPI api)
    {
        if (_initialized) return;
        lock (_initLock)
        {
            if (_initialized) return;
            var list = new List<(int, int, int, int)>();
            GenStoryStructures gss = api.ModLoader.GetModSystem<GenStoryStructures>(true);
            if (gss?.Structures != null)
            {
                foreach (var loc in gss.Structures.Values)
                {
                    if (loc?.CenterPos == null || (loc.CenterPos.X == 0 && loc.CenterPos.Z == 0)) continue;
                    if (loc.Location != null) list.Add((loc.Location.X1, loc.Location.Z1, loc.Location.X2, loc.Location.Z2));
                    else
                    {
                        int r = loc.LandformRadius > 0 ? loc.LandformRadius : 16;
                        list.Add((loc.CenterPos.X - r, loc.CenterPos.Z - r, loc.CenterPos.X + r, loc.CenterPos.Z + r));
                    }
                }
            }
            _areas = list.ToArray();
            _initialized = true;
        }
    }

    /// <summary>True when the chunk (at its scale: 32 or 64 blocks) overlaps a story structure.</summary>
    public static bool IsExcluded(int chunkX, int chunkZ, ChunkScale scale)
    {
        int size = scale == ChunkScale.Large ? 64 : 32;
        int x1 = chunkX * size, z1 = chunkZ * size, x2 = x1 + size - 1, z2 = z1 + size - 1;
        foreach (var a in _areas)
        {
            if (x1 <= a.x2 && x2 >= a.x1 && z1 <= a.z2 && z2 >= a.z1) return true;
        }
        return false;
    }

    public static void Reset()
    {
        _areas = Array.Empty<(int, int, int, int)>();
        _initialized = false;
    }
}
