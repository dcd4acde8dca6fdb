// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.API.Common
{
    public interface IAssetManager
    {
        /// <summary>Assets of the stand-in are read from the parts' folders once; reloading keeps them.</summary>
        int Reload(AssetLocation baseLocation) => 0;
        Dictionary<AssetLocation, IAsset> AllAssets { get; }
        bool Exists(AssetLocation location);
        /// <summary>Puts the asset in under the location, replacing one that is there.</summary>
        void Add(AssetLocation path, IAsset asset);
        IAsset Get(AssetLocation location);
        IAsset Get(string location);
        T Get<T>(AssetLocation location);
        IAsset TryGet(AssetLocation location, bool loadAsset = true);
        IAsset TryGet(string location, bool loadAsset = true);
        List<IAsset> GetMany(string pathBegins, string domain = null, bool loadAsset = true);
        /// <summary>The assets of a category (shapes, textures ...) whose path, within it, begins so.</summary>
        List<IAsset> GetManyInCategory(string categoryCode, string pathBegins, string domain = null, bool loadAsset = true) => GetMany(categoryCode + "/" + pathBegins, domain, loadAsset);
        Dictionary<AssetLocation, T> GetMany<T>(ILogger logger, string pathBegins, string domain = null);
        List<AssetLocation> GetLocations(string fullPathBeginsWith, string domain = null);
    }
}
