// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    /// <summary>How a collectible changes over time: hours it stays fresh, then hours the change takes.</summary>
    public class TransitionableProperties
    {
        public EnumTransitionType Type;
        public NatFloat FreshHours;
        public NatFloat TransitionHours;
    }
}
