using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace VSRoofing
{
    /// <summary>
    /// Lets the collectible be held in the off hand, where frame placing and roof materials look
    /// for it.
    /// </summary>
    public class CollectibleBehaviorOffhand : CollectibleBehavior
    {
        public CollectibleBehaviorOffhand(CollectibleObject collObj) : base(collObj) { }

        public override void Initialize(JsonObject properties)
        {
            base.Initialize(properties);
            collObj.StorageFlags |= EnumItemStorageFlags.Offhand;
        }
    }
}
