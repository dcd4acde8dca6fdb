// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>Where a shape's textures come from: the atlas position of each texture code.</summary>
    public interface ITexPositionSource
    {
        TextureAtlasPosition this[string textureCode] { get; }
    }
}
