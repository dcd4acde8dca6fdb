// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A named variant of a world property (e.g. one landform).</summary>
    public class WorldPropertyVariant
    {
        public AssetLocation Code;
    }
}
