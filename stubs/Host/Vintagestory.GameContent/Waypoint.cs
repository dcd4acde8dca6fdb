// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A player's marker on the world map.</summary>
    public class Waypoint
    {
        public Vec3d Position = new Vec3d();
        public string Title;
        public string Icon = "circle";
        public int Color;
        public bool Pinned;
        public string OwningPlayerUid;
        public string Guid;
    }
}
