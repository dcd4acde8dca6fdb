// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>The climate values a colour map is read at.</summary>
    public struct ColorMapData
    {
        public int Rainfall;
        public int Temperature;
    }
}
