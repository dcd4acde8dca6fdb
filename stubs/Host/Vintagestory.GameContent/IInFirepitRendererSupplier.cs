// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>A collectible that draws itself when it sits in a firepit (nothing is drawn in the stand-in).</summary>
    public interface IInFirepitRendererSupplier
    {
    }
}
