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
        public float BlendedWeight;
        public bool ShouldPlayTillEnd;
        /// <summary>Playing and not yet faded out.</summary>
        public bool NowPlaying => Running && (Active || EasingFactor > 0);
        /// <summary>Stops playing at once.</summary>
        public void Stop() { Active = false; Running = false; Iterations = 0; EasingFactor = 0; BlendedWeight = 0; ShouldPlayTillEnd = false; }
        public float AnimProgress => Animation == null || Animation.QuantityFrames <= 0 ? 0 : CurrentFrame / Animation.QuantityFrames;
    }
}
