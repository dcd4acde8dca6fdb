// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A shape element's pose at a key frame; unset values keep the element's own.</summary>
    public class AnimationKeyFrameElement
    {
        public double? OffsetX, OffsetY, OffsetZ;
        public double? RotationX, RotationY, RotationZ;
        public double? StretchX, StretchY, StretchZ;
    }
}
