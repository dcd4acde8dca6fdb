// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.Common
{
    /// <summary>Keeps the ambient modifiers by code; nothing is drawn.</summary>
    public class AmbientManager : IAmbientManager
    {
        public IDictionary<string, AmbientModifier> CurrentModifiers { get; } = new Dictionary<string, AmbientModifier>();
        /// <summary>Set by the host or a test; clear and bright by default.</summary>
        public float BlendedCloudDensity { get; set; }
        public float BlendedCloudBrightness { get; set; } = 1;
    }
}
