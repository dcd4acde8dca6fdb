// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public interface IAnimator
    {
        /// <summary>The named attachment point of the shape and its current animated model matrix, or null.</summary>
        AttachmentPointAndPose GetAttachmentPointPose(string code);
    }
}
