// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>The state of one animation of an animator.</summary>
    public class RunningAnimation
    {
        public AnimationMetaData meta;
        public Animation Animation;
        public bool Active;
        public bool Running;
        public float CurrentFrame;
        public int Iterations;
        public float EasingFactor;
        public float AnimProgress => Animation == null || Animation.QuantityFrames <= 0 ? 0 : CurrentFrame / Animation.QuantityFrames;
    }
}
