// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>An agent that gives off light: the hue/saturation/value of its type's "lightHsv" attribute.</summary>
    public class EntityGlowingAgent : EntityAgent
    {
        public virtual byte[] LightHsv => Properties?.Attributes?["lightHsv"].AsArray<byte>(null);
    }
}
