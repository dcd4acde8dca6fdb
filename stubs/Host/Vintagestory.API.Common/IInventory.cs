// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.API.Common
{
    public interface IInventory : IReadOnlyCollection<ItemSlot>
    {
        string ClassName { get; }
        string InventoryID { get; }
        ItemSlot this[int slotId] { get; set; }
        bool Empty { get; }
        int CountForNetworkPacket { get; }
        bool IsDirty { get; }
        bool TakeLocked { get; set; }
        bool PutLocked { get; set; }
        void MarkSlotDirty(int slotId);
        int GetSlotId(ItemSlot slot);
        void DiscardAll();
        object Open(IPlayer player);
        bool HasOpened(IPlayer player);
        object Close(IPlayer player);
        void DropAll(Vintagestory.API.MathTools.Vec3d pos, int maxStackSize = 0);
        /// <summary>Fires with the slot id whenever a slot of the inventory is modified.</summary>
        event System.Action<int> SlotModified;
    }
}
