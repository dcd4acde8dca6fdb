// Stand-in for the host game's API.
namespace Vintagestory.Client.NoObf
{
    public class BlockTextureAtlasManager : TextureAtlasManager
    {
        public BlockTextureAtlasManager(ClientMain game) : base(game) { }
    }
}
