// Replaces the outside plug-in Spinning Wheel: its start, which registers the drop spindle item and the spinning wheel and loom block entities.
using Vintagestory.API.Common;
using SpinningWheel.BlockEntities;
using SpinningWheel.Items;

namespace SpinningWheel
{
    public class SpinningWheelModSystem : ModSystem
    {
        public override void Start(ICoreAPI api)
        {
            api.RegisterItemClass("ItemDropSpindle", typeof(ItemDropSpindle));
            api.RegisterBlockEntityClass("BlockEntitySpinningWheel", typeof(BlockEntitySpinningWheel));
            api.RegisterBlockEntityClass("BlockEntityFlyShuttleLoom", typeof(BlockEntityFlyShuttleLoom));
        }
    }
}
