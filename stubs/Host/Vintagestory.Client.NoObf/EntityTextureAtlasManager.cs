// Stand-in for the host game's API.
namespace Vintagestory.Client.NoObf
{
    public class EntityTextureAtlasManager : TextureAtlasManager
    {
        public EntityTextureAtlasManager(ClientMain game) : base(game) { }
    }
}
