// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    /// <summary>The client's ambient: the modifiers, by code, that are blended into fog and light.</summary>
    public interface IAmbientManager
    {
        IDictionary<string, AmbientModifier> CurrentModifiers { get; }
        /// <summary>The cloud cover of the sky now (0 clear .. 1 overcast) and the cloud brightness.</summary>
        float BlendedCloudDensity { get; }
        float BlendedCloudBrightness { get; }
    }
}
