// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.Common
{
    /// <summary>Hands out texture ids for existing texture assets; drawing calls do nothing.</summary>
    public class RenderAPI : IRenderAPI
    {
        readonly ICoreClientAPI capi;
        readonly Dictionary<AssetLocation, int> textureIds = new Dictionary<AssetLocation, int>();
        public RenderAPI(ICoreClientAPI capi) { this.capi = capi; }

        public void GetOrLoadTexture(AssetLocation name, ref LoadedTexture intoTexture)
        {
            intoTexture ??= new LoadedTexture(capi);
            if (!textureIds.TryGetValue(name, out int id) && capi.Assets.TryGet(name) != null) textureIds[name] = id = textureIds.Count + 1;
            intoTexture.TextureId = id;
        }

        public void RenderTexture(int textureid, double posX, double posY, double width, double height, float z = 50) { }
    }
}
