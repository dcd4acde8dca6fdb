// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A seat's settings as an entity's JSON gives them.</summary>
    public class SeatConfig
    {
        public string SeatId;
        public bool Controllable;
        public float BodyYawLimit;
        public string Animation;
        /// <summary>The shape's attachment point the seat sits at, and an extra offset.</summary>
        public string APName;
        public Vintagestory.API.MathTools.Vec3f MountOffset;
    }
}
