// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.API.Common
{
    /// <summary>A place assets are read from (a mod's assets folder, or one domain's folder).</summary>
    public interface IAssetOrigin
    {
        string OriginPath { get; }
        List<IAsset> GetAssets(AssetCategory Category, bool shouldLoad = true);
    }
}
