// Stand-in for the host game's API.
using System.IO;

namespace Vintagestory.API.Config
{
    /// <summary>The game's folders; the stand-in host points DataPath at its own data folder.</summary>
    public static class GamePaths
    {
        public static string DataPath { get; set; } = Path.Combine(Path.GetTempPath(), "vshost-data");
        public static string ModConfig => Path.Combine(DataPath, "ModConfig");
        public static void EnsurePathExists(string path) => Directory.CreateDirectory(path);
    }
}
