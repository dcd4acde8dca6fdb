/*
 * Registers the ItemPathfinderWalkingStick class under that code, on both client and server.
 */
using Vintagestory.API.Common;

namespace WalkingStick;

public class WalkingStickModSystem : ModSystem
{
    public override void Start(ICoreAPI api)
    {
        base.Start(api);
        api.RegisterItemClass("ItemPathfinderWalkingStick", typeof(ItemPathfinderWalkingStick));
    }
}
