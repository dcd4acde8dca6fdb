// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A model read from a shapes/*.json asset; the stand-in keeps no elements since it renders nothing.</summary>
    public class Shape
    {
    }
}
