// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Client
{
    /// <summary>A texture atlas: textures are placed in it once and keep their position.</summary>
    public interface ITextureAtlasAPI
    {
        Size2i Size { get; }
        TextureAtlasPosition UnknownTexturePosition { get; }
        /// <summary>The position of a texture already placed; null when it is not.</summary>
        TextureAtlasPosition this[AssetLocation textureLocation] { get; }
        /// <summary>The atlas's textures (one per atlas page).</summary>
        System.Collections.Generic.List<LoadedTexture> AtlasTextures { get; }
        /// <summary>The texture's position, placing it first when it is new; false when the texture asset is missing.</summary>
        /// <summary>An rgba colour of the texture with that sub id.</summary>
        int GetRandomColor(int textureSubId);
        int GetAverageColor(int textureSubId);
        int GetRandomColor(int textureSubId, int rndIndex);
        /// <summary>Gives the texture's space in the atlas back.</summary>
        void FreeTextureSpace(int textureSubId) { }
        /// <summary>An rgba colour of the texture at that position (rndIndex -1: any).</summary>
        int GetRandomColor(TextureAtlasPosition texPos, int rndIndex = -1);
        /// <summary>Bakes the texture if need be and places its image.</summary>
        bool GetOrInsertTexture(CompositeTexture ct, out int textureSubId, out TextureAtlasPosition texPos, float alphaTest = 0);
        bool GetOrInsertTexture(AssetLocation path, out int textureSubId, out TextureAtlasPosition texPos);
        /// <summary>As above; onCreate makes the bitmap when the texture is not in the atlas yet.</summary>
        bool GetOrInsertTexture(AssetLocation path, out int textureSubId, out TextureAtlasPosition texPos, System.Func<BitmapRef> onCreate, float alphaTest = 0) => GetOrInsertTexture(path, out textureSubId, out texPos);
        bool GetOrInsertTexture(AssetLocationAndSource loc, out int textureSubId, out TextureAtlasPosition texPos, float alphaTest = 0);
        /// <summary>The positions by texture sub id.</summary>
        TextureAtlasPosition[] Positions { get; }
        /// <summary>The position of the block's texture of that name (the unknown texture, or null when asked, if it has none).</summary>
        TextureAtlasPosition GetPosition(Block block, string textureName, bool returnNullWhenMissing = false);
    }
}
