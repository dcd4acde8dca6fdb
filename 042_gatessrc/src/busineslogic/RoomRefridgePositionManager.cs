using System.Collections.Generic;
using Vintagestory.API.MathTools;

namespace medievalexpansion.src.busineslogic
{
    /// <summary>Per-side singleton with the positions of the blocks that cool their room. Dispose drops it, so the next world starts empty.</summary>
    public class RoomRefridgePositionManager
    {
        private static RoomRefridgePositionManager instance;
        private readonly HashSet<BlockPos> positions = new();

        public static RoomRefridgePositionManager Instance()
        {
            return instance ??= new RoomRefridgePositionManager();
        }

        public static void Dispose()
        {
            instance = null;
        }

        public void Add(BlockPos pos) => positions.Add(pos.Copy());

        public void Remove(BlockPos pos) => positions.Remove(pos);

        public bool Contains(BlockPos pos) => positions.Contains(pos);
    }
}
