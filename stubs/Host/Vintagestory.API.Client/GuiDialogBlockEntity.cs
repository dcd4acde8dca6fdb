// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Client
{
    /// <summary>The dialog of a block entity's inventory: opening it opens the inventory for the client's player, closing closes it.</summary>
    public class GuiDialogBlockEntity : GuiDialogGeneric
    {
        public InventoryBase Inventory { get; }
        public BlockPos BlockEntityPosition { get; }

        public GuiDialogBlockEntity(string dialogTitle, InventoryBase inventory, BlockPos blockEntityPos, ICoreClientAPI capi) : base(dialogTitle, capi)
        {
            Inventory = inventory;
            BlockEntityPosition = blockEntityPos;
            IsDuplicate = capi.Gui.OpenedGuis.Exists(g => g is GuiDialogBlockEntity d && d.BlockEntityPosition != null && d.BlockEntityPosition.Equals(blockEntityPos));
        }

        /// <summary>Where the dialog floats over its block (height) and how it aligns there.</summary>
        protected virtual double FloatyDialogPosition => 0.75;
        protected virtual double FloatyDialogAlign => 0.75;

        /// <summary>A dialog for the same block is open already.</summary>
        public bool IsDuplicate { get; }

        /// <summary>Opens (closes) the block's inventory for the player; a dialog without an inventory opens none.</summary>
        public override void OnGuiOpened() { if (Inventory != null) capi.World.Player?.InventoryManager.OpenInventory(Inventory); }
        /// <summary>Closing also tells the server's block entity (packet Close, 1001).</summary>
        public override void OnGuiClosed()
        {
            if (Inventory != null) capi.World.Player?.InventoryManager.CloseInventory(Inventory);
            if (BlockEntityPosition != null) capi.Network.SendBlockEntityPacket(BlockEntityPosition, (int)EnumBlockEntityPacketId.Close);
        }

        /// <summary>Slot clicks go to the server as packets; the stand-in's client and server share no inventory sync, so this sends nothing.</summary>
        protected void DoSendPacket(object packet) { }
    }
}
