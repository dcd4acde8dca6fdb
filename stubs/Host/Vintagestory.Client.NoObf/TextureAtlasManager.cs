// Stand-in for the host game's API.
namespace Vintagestory.Client.NoObf
{
    /// <summary>A texture atlas; it keeps the size limit the client settings gave when it was made (nothing is drawn).</summary>
    public class TextureAtlasManager
    {
        public readonly int MaxWidth = ClientSettings.MaxTextureAtlasWidth, MaxHeight = ClientSettings.MaxTextureAtlasHeight;
        public bool Disposed;
        public TextureAtlasManager(ClientMain game) { }
        public void Dispose() => Disposed = true;
    }
}
