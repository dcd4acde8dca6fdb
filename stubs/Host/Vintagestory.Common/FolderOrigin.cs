// Stand-in for the host game's API.
using System.Collections.Generic;
using System.IO;
using Vintagestory.API.Common;

namespace Vintagestory.Common
{
    /// <summary>An assets folder laid out as &lt;domain&gt;/&lt;category&gt;/...; remembers which file each handed-out location came from.</summary>
    public class FolderOrigin : IAssetOrigin
    {
        readonly Dictionary<AssetLocation, string> _fileLookup = new Dictionary<AssetLocation, string>();
        public string OriginPath { get; }

        public FolderOrigin(string fullPath) { OriginPath = fullPath; }

        /// <summary>The files of the category in every domain folder; without shouldLoad only their locations (no bytes).</summary>
        public virtual List<IAsset> GetAssets(AssetCategory Category, bool shouldLoad = true)
        {
            var assets = new List<IAsset>();
            if (!Directory.Exists(OriginPath)) return assets;
            foreach (var domainDir in Directory.GetDirectories(OriginPath))
            {
                var categoryDir = Path.Combine(domainDir, Category.Code);
                if (!Directory.Exists(categoryDir)) continue;
                string domain = Path.GetFileName(domainDir).ToLowerInvariant();
                foreach (var file in Directory.GetFiles(categoryDir, "*", SearchOption.AllDirectories))
                {
                    var location = new AssetLocation(domain, Path.GetRelativePath(domainDir, file).Replace('\\', '/').ToLowerInvariant());
                    _fileLookup[location] = file;
                    assets.Add(new Asset(shouldLoad ? File.ReadAllBytes(file) : null, location, this) { FilePath = file });
                }
            }
            return assets;
        }
    }
}
