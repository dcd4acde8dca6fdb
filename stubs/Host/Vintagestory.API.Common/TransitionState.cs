// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>Where one stack stands in one transition.</summary>
    public class TransitionState
    {
        public TransitionableProperties Props;
        public float FreshHours;
        public float TransitionHours;
        public float TransitionedHours;
        public float FreshHoursLeft;
        public float TransitionLevel;
    }
}
