// Stand-in for the host game's API.
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    public delegate GuiDialogBlockEntity CreateDialogDelegate();

    /// <summary>A container a player opens with a right click; the client shows its dialog.</summary>
    public abstract class BlockEntityOpenableContainer : BlockEntityContainer
    {
        protected GuiDialogBlockEntity invDialog;

        public virtual AssetLocation OpenSound => new AssetLocation("sounds/block/chestopen");
        public virtual AssetLocation CloseSound => new AssetLocation("sounds/block/chestclose");

        public abstract bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel);

        /// <summary>Opens the dialog onCreateDialog makes, or closes the one that is open.</summary>
        protected void toggleInventoryDialogClient(IPlayer byPlayer, CreateDialogDelegate onCreateDialog)
        {
            if (invDialog != null)
            {
                invDialog.TryClose();
                return;
            }
            // Unlike the game, whose client also sends the server a packet when this dialog opens
            // and when it closes, this stub sends no packet here and only plays the open and close
            // sounds.
            var dlg = invDialog = onCreateDialog();
            dlg.OnClosed += () =>
            {
                if (CloseSound != null) Api.World.PlaySoundAt(CloseSound, Pos.X + 0.5, Pos.Y + 0.5, Pos.Z + 0.5, byPlayer);
                if (invDialog == dlg) invDialog = null;
            };
            if (OpenSound != null) Api.World.PlaySoundAt(OpenSound, Pos.X + 0.5, Pos.Y + 0.5, Pos.Z + 0.5, byPlayer);
            dlg.TryOpen();
        }

        public override void OnReceivedClientPacket(IPlayer player, int packetid, byte[] data)
        {
            if (packetid == (int)EnumBlockEntityPacketId.Open) player.InventoryManager?.OpenInventory(Inventory);
            if (packetid == (int)EnumBlockEntityPacketId.Close) player.InventoryManager?.CloseInventory(Inventory);
        }

        public override void OnReceivedServerPacket(int packetid, byte[] data)
        {
            if (packetid == (int)EnumBlockContainerPacketId.CloseInventory)
            {
                (Api.World as IClientWorldAccessor)?.Player?.InventoryManager.CloseInventory(Inventory);
                invDialog?.TryClose();
                invDialog = null;
            }
        }
    }
}
