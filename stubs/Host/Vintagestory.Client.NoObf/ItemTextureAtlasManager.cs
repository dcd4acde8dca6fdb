// Stand-in for the host game's API.
namespace Vintagestory.Client.NoObf
{
    public class ItemTextureAtlasManager : TextureAtlasManager
    {
        public ItemTextureAtlasManager(ClientMain game) : base(game) { }
    }
}
