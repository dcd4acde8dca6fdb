// Stand-in for the host game's API.
using System.Collections.Generic;
namespace Vintagestory.API.Common
{
    /// <summary>One key frame of an animation: the pose of each named shape element at that frame.</summary>
    public class AnimationKeyFrame
    {
        public int Frame;
        public Dictionary<string, AnimationKeyFrameElement> Elements;
    }
}
