// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    public enum EnumGroundStorageLayout { SingleCenter, Halves, WallHalves, Quadrants, Messy12, Stacking }

    /// <summary>How a stack is laid down on the ground.</summary>
    public class GroundStorageProperties
    {
        public EnumGroundStorageLayout Layout = EnumGroundStorageLayout.SingleCenter;
    }

    /// <summary>A collectible that can be laid on the ground (shift + right click); its "layout" property says how.</summary>
    public class CollectibleBehaviorGroundStorable : CollectibleBehavior
    {
        public GroundStorageProperties StorageProps;

        public CollectibleBehaviorGroundStorable(CollectibleObject collObj) : base(collObj) { }

        public override void Initialize(JsonObject properties)
        {
            base.Initialize(properties);
            StorageProps = properties?.AsObject<GroundStorageProperties>() ?? new GroundStorageProperties();
        }
    }
}
