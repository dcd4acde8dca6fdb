// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>Where a shape's textures come from; the stand-in draws nothing, so nothing is asked of it.</summary>
    public interface ITexPositionSource { }
}
