// Stand-in for the host game's API.
using Vintagestory.API.Common;
namespace Vintagestory.API.Client
{
    /// <summary>Makes the texture source for a loaded shape.</summary>
    public delegate ITexPositionSource TextureSourceBuilder(Shape shape, string name);
}
