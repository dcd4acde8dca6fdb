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
        /// <summary>What the collectible turns into.</summary>
        public JsonItemStack TransitionedStack;
        public float TransitionRatio = 1;

        public TransitionableProperties Clone() => new TransitionableProperties
        {
            Type = Type,
            FreshHours = FreshHours?.Clone(),
            TransitionHours = TransitionHours?.Clone(),
            TransitionedStack = TransitionedStack?.Clone(),
            TransitionRatio = TransitionRatio
        };
    }
}
