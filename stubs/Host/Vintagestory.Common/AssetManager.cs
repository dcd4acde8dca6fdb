// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Vintagestory.API.Common;

namespace Vintagestory.Common
{
    /// <summary>Assets read from each added folder laid out as assets/&lt;domain&gt;/&lt;path&gt;.</summary>
    public class AssetManager : IAssetManager
    {
        public Dictionary<AssetLocation, IAsset> AllAssets { get; } = new Dictionary<AssetLocation, IAsset>();

        /// <summary>Reads every file under folder/&lt;domain&gt;/... (folder is an "assets" directory).</summary>
        public void AddFolder(string assetsFolder)
        {
            if (!Directory.Exists(assetsFolder)) return;
            foreach (var domainDir in Directory.GetDirectories(assetsFolder))
            {
                string domain = Path.GetFileName(domainDir).ToLowerInvariant();
                foreach (var file in Directory.GetFiles(domainDir, "*", SearchOption.AllDirectories))
                {
                    string path = Path.GetRelativePath(domainDir, file).Replace('\\', '/').ToLowerInvariant();
                    Add(new AssetLocation(domain, path), File.ReadAllBytes(file));
                }
            }
        }

        public void Add(AssetLocation location, byte[] data) => AllAssets[location] = new Asset(data, location);
        public void Add(AssetLocation path, IAsset asset) => AllAssets[Lower(path)] = asset;

        public bool Exists(AssetLocation location) => AllAssets.ContainsKey(Lower(location));
        public IAsset Get(AssetLocation location) => TryGet(location) ?? throw new Exception("Asset " + location + " could not be found");
        public IAsset Get(string location) => Get(new AssetLocation(location));
        public T Get<T>(AssetLocation location) => Get(location).ToObject<T>();
        /// <summary>
        /// The loadAsset flag is ignored in this stub, because AddFolder has already read every
        /// asset's bytes, unlike the game's manager, which loads an asset's data on request when
        /// the flag is set.
        /// </summary>
        public IAsset TryGet(AssetLocation location, bool loadAsset = true) => AllAssets.TryGetValue(Lower(location), out var a) ? a : null;
        public IAsset TryGet(string location, bool loadAsset = true) => TryGet(new AssetLocation(location), loadAsset);

        /// <summary>
        /// The loadAsset flag is ignored here too, since every stored asset already holds its data.
        /// </summary>
        public List<IAsset> GetMany(string pathBegins, string domain = null, bool loadAsset = true)
            => AllAssets.Values.Where(a => a.Location.Path.StartsWith(pathBegins.ToLowerInvariant()) && (domain == null || a.Location.Domain == domain)).OrderBy(a => a.Location.ToString()).ToList();

        public Dictionary<AssetLocation, T> GetMany<T>(ILogger logger, string pathBegins, string domain = null)
        {
            var result = new Dictionary<AssetLocation, T>();
            foreach (var a in GetMany(pathBegins, domain))
            {
                try { result[a.Location] = a.ToObject<T>(); }
                catch (Exception e) { logger?.Error("Failed loading asset {0}: {1}", a.Location, e.Message); }
            }
            return result;
        }

        public List<AssetLocation> GetLocations(string fullPathBeginsWith, string domain = null) => GetMany(fullPathBeginsWith, domain).Select(a => a.Location).ToList();

        static AssetLocation Lower(AssetLocation l) => new AssetLocation(l.Domain, l.Path?.ToLowerInvariant());
    }
}
