// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A climate or season colour map by code.</summary>
    public class ColorMap
    {
        public string Code;
        /// <summary>Where the map lies in the colour-map atlas.</summary>
        public int RectIndex;
    }
}
