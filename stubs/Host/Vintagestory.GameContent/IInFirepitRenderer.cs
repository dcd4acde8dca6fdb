// Stand-in for the host game's API.
using Vintagestory.API.Client;

namespace Vintagestory.GameContent
{
    /// <summary>Draws a collectible sitting in a firepit.</summary>
    public interface IInFirepitRenderer : IRenderer
    {
    }
}
