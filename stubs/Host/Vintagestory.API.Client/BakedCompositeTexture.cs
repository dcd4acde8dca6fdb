// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    public class BakedCompositeTexture
    {
        public int TextureSubId;
        /// <summary>The image location the texture is placed in the atlas under.</summary>
        public AssetLocation BakedName;
        /// <summary>For a texture with alternates: the baked base and each alternate, in order.</summary>
        public BakedCompositeTexture[] BakedVariants;
    }
}
