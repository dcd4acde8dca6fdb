// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A named point on a shape element; position in 1/16 block units.</summary>
    public class AttachmentPoint
    {
        public string Code;
        public double PosX;
        public double PosY;
        public double PosZ;
        public double RotationX;
        public double RotationY;
        public double RotationZ;
    }
}
