// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>Where a texture sits in a texture atlas (uv corners and the atlas texture id).</summary>
    public class TextureAtlasPosition
    {
        public int atlasTextureId;
        public float x1, y1, x2, y2;

        public TextureAtlasPosition Clone() => new TextureAtlasPosition { atlasTextureId = atlasTextureId, x1 = x1, y1 = y1, x2 = x2, y2 = y2 };
    }
}
