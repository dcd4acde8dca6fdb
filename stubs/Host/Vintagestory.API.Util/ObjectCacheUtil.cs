// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.API.Util
{
    public delegate T CreateCachableObjectDelegate<T>();

    /// <summary>Objects kept in api.ObjectCache by key, created on first request.</summary>
    public static class ObjectCacheUtil
    {
        public static T GetOrCreate<T>(ICoreAPI api, string key, CreateCachableObjectDelegate<T> onRequireCreate)
        {
            if (api.ObjectCache.TryGetValue(key, out var obj) && obj is T t) return t;
            t = onRequireCreate();
            api.ObjectCache[key] = t;
            return t;
        }

        /// <summary>The cached object, or default when there is none.</summary>
        public static T TryGet<T>(ICoreAPI api, string key) => api.ObjectCache.TryGetValue(key, out var obj) && obj is T t ? t : default;

        public static void Delete(ICoreAPI api, string key) => api.ObjectCache.Remove(key);

        /// <summary>One stack of each collectible that is the tool.</summary>
        public static ItemStack[] GetToolStacks(ICoreAPI api, EnumTool tool)
            => System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(api.World.Collectibles, c => c.Tool == tool), c => new ItemStack(c)));
    }
}
