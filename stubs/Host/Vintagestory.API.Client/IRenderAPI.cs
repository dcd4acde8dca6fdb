// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    public interface IRenderAPI
    {
        /// <summary>Loads the texture asset once and hands out its id (0 when the asset is missing).</summary>
        void GetOrLoadTexture(AssetLocation name, ref LoadedTexture intoTexture);
        void RenderTexture(int textureid, double posX, double posY, double width, double height, float z = 50);
    }
}
