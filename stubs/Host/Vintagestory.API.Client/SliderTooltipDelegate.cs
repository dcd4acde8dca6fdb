// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>The text a slider shows for its value.</summary>
    public delegate string SliderTooltipDelegate(int currentValue);
}
