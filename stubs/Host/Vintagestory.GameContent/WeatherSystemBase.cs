// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    public abstract class WeatherSystemBase : ModSystem
    {
    }
}
