// Stand-in for the host game's API.
using System.Collections.Generic;
using System.IO;
using Vintagestory.API.Common;

namespace Vintagestory.Common
{
    /// <summary>One domain's folder laid out as &lt;category&gt;/...; file paths are kept relative to it.</summary>
    public class PathOrigin : IAssetOrigin
    {
        public string OriginPath { get; }
        public string Domain { get; }

        public PathOrigin(string domain, string fullPath) { Domain = domain; OriginPath = fullPath; }

        public virtual List<IAsset> GetAssets(AssetCategory Category, bool shouldLoad = true)
        {
            var assets = new List<IAsset>();
            var categoryDir = Path.Combine(OriginPath, Category.Code);
            if (!Directory.Exists(categoryDir)) return assets;
            foreach (var file in Directory.GetFiles(categoryDir, "*", SearchOption.AllDirectories))
            {
                string relative = Path.GetRelativePath(OriginPath, file).Replace('\\', '/');
                assets.Add(new Asset(shouldLoad ? File.ReadAllBytes(file) : null, new AssetLocation(Domain, relative.ToLowerInvariant()), this) { FilePath = relative });
            }
            return assets;
        }
    }
}
