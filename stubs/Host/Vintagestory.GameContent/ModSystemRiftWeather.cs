// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A rift activity pattern by code (e.g. "calm", "apocalyptic").</summary>
    public class SpawnPatternConfig
    {
        public string Code;
    }

    /// <summary>Rift activity: the stand-in keeps the current pattern, which the host or a test sets.</summary>
    public class ModSystemRiftWeather : ModSystem
    {
        public SpawnPatternConfig CurrentPattern;
    }
}
