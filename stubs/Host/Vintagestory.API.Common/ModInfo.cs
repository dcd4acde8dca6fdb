// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.API.Common
{
    public class ModInfo
    {
        public string Type { get; set; } = "code";
        public string ModID { get; set; }
        public string Name { get; set; }
        public string Version { get; set; } = "1.0.0";
        public string Description { get; set; }
        public List<string> Authors { get; set; } = new List<string>();
        public EnumAppSide Side { get; set; } = EnumAppSide.Universal;
    }
}
