// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>Where a shape's textures come from: the atlas position of each texture code.</summary>
    public interface ITexPositionSource
    {
        /// <summary>The size of the atlas the source's textures lie in.</summary>
        Vintagestory.API.MathTools.Size2i AtlasSize => new Vintagestory.API.MathTools.Size2i(1, 1);
        TextureAtlasPosition this[string textureCode] { get; }
    }
}
