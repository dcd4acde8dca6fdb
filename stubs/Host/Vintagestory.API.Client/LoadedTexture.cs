// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.Client
{
    /// <summary>A texture handle; the stand-in keeps only its id and size (0 = not loaded).</summary>
    public class LoadedTexture : IDisposable
    {
        protected ICoreClientAPI capi;
        public int TextureId;
        public int Width;
        public int Height;
        public LoadedTexture(ICoreClientAPI capi) { this.capi = capi; }
        public LoadedTexture(ICoreClientAPI capi, int textureId, int width, int height) { this.capi = capi; TextureId = textureId; Width = width; Height = height; }
        public virtual void Dispose() => TextureId = 0;
    }
}
