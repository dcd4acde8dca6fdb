// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public interface IAnimator
    {
        /// <summary>The named attachment point of the shape and its current animated model matrix, or null.</summary>
        AttachmentPointAndPose GetAttachmentPointPose(string code);
        /// <summary>The state of the animation with that code, or null.</summary>
        RunningAnimation GetAnimationState(string code) => null;
        /// <summary>The pose of the shape element with that name, or null.</summary>
        ElementPose GetPosebyName(string name, System.StringComparison stringComparison = System.StringComparison.InvariantCultureIgnoreCase) => null;
    }
}
