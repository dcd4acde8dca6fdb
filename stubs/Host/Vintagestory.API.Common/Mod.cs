// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.API.Common
{
    public class Mod
    {
        public ModInfo Info { get; set; }
        public ILogger Logger { get; set; }
        public string FileName { get; set; }
        public string SourcePath { get; set; }
        public string FolderPath => SourcePath;
        public List<ModSystem> SystemsList { get; } = new List<ModSystem>();
        public IReadOnlyCollection<ModSystem> Systems => SystemsList;
    }
}
