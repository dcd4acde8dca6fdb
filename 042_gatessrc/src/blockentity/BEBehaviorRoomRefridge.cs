using medievalexpansion.src.busineslogic;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace medievalexpansion.src.blockentity
{
    /// <summary>Marks its block as a cooling source of the room: the position is kept by RoomRefridgePositionManager while the block stands.</summary>
    public class BEBehaviorRoomRefridge : BlockEntityBehavior
    {
        public BEBehaviorRoomRefridge(BlockEntity blockentity) : base(blockentity) { }

        public override void Initialize(ICoreAPI api, JsonObject properties)
        {
            base.Initialize(api, properties);
            RoomRefridgePositionManager.Instance().Add(Pos);
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
            RoomRefridgePositionManager.Instance().Remove(Pos);
        }

        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
            RoomRefridgePositionManager.Instance().Remove(Pos);
        }
    }
}
