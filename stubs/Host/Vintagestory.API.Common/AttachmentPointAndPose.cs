// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public class AttachmentPointAndPose
    {
        /// <summary>Column-major 4x4 matrix placing the point's element in model space (block units).</summary>
        public float[] AnimModelMatrix;
        public AttachmentPoint AttachPoint;

        /// <summary>Multiplies the matrix by the point's pose.</summary>
        public void Mul(Vintagestory.API.MathTools.Matrixf m)
        {
            if (AnimModelMatrix != null) m.Mul(AnimModelMatrix);
        }
    }
}
