/*
 * Plain property holders: one carries closed, open and static frame boxes, open and close
 * animation names, and a window flag that defaults to true; the other carries the matching
 * collision boxes.
 */
using Vintagestory.API.MathTools;

namespace WindowStorageLib
{
    public class FrameBoxGroup
    {
        public bool IsWindow { get; set; } = true;
        public string AnimOpen { get; set; }
        public string AnimClose { get; set; }
        public Cuboidf ClosedFrameBox { get; set; }
        public Cuboidf OpenFrameBox { get; set; }
        public Cuboidf[] StaticFrameBoxes { get; set; }
    }

    public class CollisionBoxGroup
    {
        public Cuboidf ClosedCollisionBox { get; set; }
        public Cuboidf OpenCollisionBox { get; set; }
        public Cuboidf[] StaticCollisionBoxes { get; set; }
    }
}
