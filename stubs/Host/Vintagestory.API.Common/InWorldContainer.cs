// Stand-in for the host game's API.
using System;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace Vintagestory.API.Common
{
    /// <summary>A placed container's inventory in the world: the room it stands in sets the perish rate (a closed room keeps food like a cellar, at half the rate), and each tick updates the stacks' transitions.</summary>
    public class InWorldContainer
    {
        readonly Func<InventoryBase> inventorySupplier;
        readonly string treeAttrKey;
        ICoreAPI api;
        Func<BlockPos> positionProvider;
        Action onRequireSyncToClient;
        /// <summary>The room found by the last ReloadRoom (null outside any).</summary>
        public Room Room;

        public InWorldContainer(Func<InventoryBase> inventorySupplier, string treeAttrKey)
        {
            this.inventorySupplier = inventorySupplier;
            this.treeAttrKey = treeAttrKey;
        }

        public void Init(ICoreAPI api, Func<BlockPos> positionProvider, Action onRequireSyncToClient)
        {
            this.api = api;
            this.positionProvider = positionProvider;
            this.onRequireSyncToClient = onRequireSyncToClient;
        }

        public void ReloadRoom()
        {
            var pos = positionProvider?.Invoke();
            Room = pos == null ? null : api?.ModLoader.GetModSystem<RoomRegistry>()?.GetRoomForPosition(pos);
        }

        public float GetPerishRate() => Room != null && Room.ExitCount == 0 ? 0.5f : 1f;

        /// <summary>Updates every stack's transitions (spoiling, ripening); a stack that changed is synced to the client.</summary>
        public void OnTick(float dt)
        {
            var inv = inventorySupplier?.Invoke();
            if (inv == null || api == null) return;
            ReloadRoom();
            bool changed = false;
            foreach (var slot in inv)
            {
                if (slot.Empty) continue;
                var before = slot.Itemstack;
                slot.Itemstack.Collectible.UpdateAndGetTransitionStates(api.World, slot);
                changed |= slot.Itemstack != before;
            }
            if (changed) onRequireSyncToClient?.Invoke();
        }
    }
}
