// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    /// <summary>A texture reference of a shape or block type: its base image location.</summary>
    public class CompositeTexture
    {
        public AssetLocation Base;
        /// <summary>Its place in the atlas once baked.</summary>
        public BakedCompositeTexture Baked;
        public CompositeTexture() { }
        public CompositeTexture(AssetLocation Base) { this.Base = Base; }
    }
}
