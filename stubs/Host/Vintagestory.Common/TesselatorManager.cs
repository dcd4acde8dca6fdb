// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.Common
{
    /// <summary>Shapes by location, read once from the asset "&lt;domain&gt;:shapes/&lt;path&gt;.json" (null when there is none).</summary>
    public class TesselatorManager : ITesselatorManager
    {
        readonly IAssetManager assets;
        readonly Dictionary<AssetLocation, Shape> cache = new Dictionary<AssetLocation, Shape>();

        public TesselatorManager(IAssetManager assets) { this.assets = assets; }

        /// <summary>The stand-in tesselates nothing: an empty mesh.</summary>
        public MeshData GetDefaultBlockMesh(Block block) => new MeshData();
        public Shape GetCachedShape(AssetLocation location)
        {
            if (location == null) return null;
            if (!cache.TryGetValue(location, out var shape))
                cache[location] = shape = assets.TryGet(new AssetLocation(location.Domain, "shapes/" + location.Path + ".json"))?.ToObject<Shape>();
            return shape;
        }
    }
}
