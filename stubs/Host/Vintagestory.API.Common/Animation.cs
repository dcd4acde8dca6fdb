// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public class Animation
    {
        public string Code;
        public int QuantityFrames;
        public AnimationKeyFrame[] KeyFrames;
        public EnumEntityAnimationEndHandling OnAnimationEnd = EnumEntityAnimationEndHandling.Repeat;
    }
}
