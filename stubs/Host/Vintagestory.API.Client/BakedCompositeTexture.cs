// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public class BakedCompositeTexture
    {
        public int TextureSubId;
    }
}
