// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public class AttachmentPointAndPose
    {
        /// <summary>Column-major 4x4 matrix placing the point's element in model space (block units).</summary>
        public float[] AnimModelMatrix;
        public AttachmentPoint AttachPoint;
    }
}
