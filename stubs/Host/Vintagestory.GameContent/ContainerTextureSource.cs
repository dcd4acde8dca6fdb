// Stand-in for the host game's API.
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The texture of a liquid or content stack inside a container: every code maps to that one texture.</summary>
    public class ContainerTextureSource : ITexPositionSource
    {
        readonly ICoreClientAPI capi;
        public ItemStack ForContents;
        public CompositeTexture ContentTexture;

        public ContainerTextureSource(ICoreClientAPI capi, ItemStack forContents, CompositeTexture contentTexture)
        {
            this.capi = capi;
            ForContents = forContents;
            ContentTexture = contentTexture;
        }

        public TextureAtlasPosition this[string textureCode]
            => ContentTexture?.Base != null && capi.BlockTextureAtlas.GetOrInsertTexture(ContentTexture.Base, out _, out var pos) ? pos : capi.BlockTextureAtlas.UnknownTexturePosition;
    }
}
