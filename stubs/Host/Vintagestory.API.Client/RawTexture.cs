// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>The description of a texture to create; GenTexture gives it its id.</summary>
    public class RawTexture
    {
        public int TextureId;
        public int Width;
        public int Height;
        public EnumTexturePixelFormat PixelFormat;
        public EnumTextureInternalFormat PixelInternalFormat;
        public EnumTextureFilter MinFilter;
        public EnumTextureFilter MagFilter;
        public EnumTextureWrap WrapS;
        public EnumTextureWrap WrapT;
    }

    public enum EnumTexturePixelFormat { Rgba }
    public enum EnumTextureInternalFormat { Rgba16f }
    public enum EnumTextureFilter { Linear }
    public enum EnumTextureWrap { ClampToEdge }
}
