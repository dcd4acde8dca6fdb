// Stand-in for the host game's API.
namespace Vintagestory.ServerMods
{
    /// <summary>Base of the world generator's map layers; Debug makes layers draw their debug images.</summary>
    public abstract class NoiseBase
    {
        public static bool Debug = false;
        public long seed;

        public NoiseBase(long seed) { this.seed = seed; }
    }
}
