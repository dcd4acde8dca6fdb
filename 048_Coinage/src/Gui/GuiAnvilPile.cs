/*
 * Client dialog for an anvil pile block entity with two slot grids: the anvil slot is inventory
 * index 0 and the planchet slot is index 1. The constructor opens the inventory for the player and
 * builds the layout. While the dialog is open, each slot change queues a full rebuild on the main
 * thread. Slot actions are sent as block entity packets to the block's position. Closing unhooks
 * the listener and closes both named slot grids before the base class closes the dialog.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Coinage.Gui;

internal class GuiAnvilPile : GuiDialogBlockEntity
{
    public GuiAnvilPile(string DialogTitle, InventoryBase Inventory, BlockPos BlockEntityPosition, ICoreClientAPI capi) : base(DialogTitle, Inventory, BlockEntityPosition, capi)
    {
        // When IsDuplicate is set, the constructor stops before opening the inventory or building
        // any layout.
        if (IsDuplicate)
        {
            return;
        }

        capi.World.Player.InventoryManager.OpenInventory(Inventory);
        SetupDialog();
    }

    void OnInventorySlotModified(int slotid)
    {
        // The rebuild runs as a queued main thread task rather than inside the slot event.
        capi.Event.EnqueueMainThreadTask(SetupDialog, "setupanvilpiledialog");
    }

    private void SetupDialog()
    {
        ItemSlot hoveredSlot = capi.World.Player.InventoryManager.CurrentHoveredSlot;
        // If the mouse is over one of this dialog's slots, the leave event fires before the
        // rebuild. A mouse move is replayed afterwards so the new slot element picks the hover up
        // again.
        if (hoveredSlot != null && hoveredSlot.Inventory == Inventory)
        {
            capi.Input.TriggerOnMouseLeaveSlot(hoveredSlot);
        }
        else
        {
            hoveredSlot = null;
        }

        ElementBounds input = ElementBounds.Fixed(0, 0, 90, 200);
        ElementBounds anvilSlotBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 22, 120, 1, 1);
        ElementBounds planchetSlotBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 22, 50, 1, 1);

        ElementBounds outsideBounds = ElementBounds.Fill.WithFixedPadding(GuiStyle.ElementToDialogPadding);
        outsideBounds.BothSizing = ElementSizing.FitToChildren;
        outsideBounds.WithChildren(input);

        ElementBounds bgBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.RightMiddle).WithFixedAlignmentOffset(-GuiStyle.DialogToScreenPadding, 0);

        // Old composers are cleared first, so each rebuild replaces the layout instead of adding
        // to it.
        ClearComposers();

        SingleComposer = capi.Gui
            .CreateCompo("bepile" + BlockEntityPosition, bgBounds)
            .AddShadedDialogBG(outsideBounds)
            .AddDialogTitleBar(DialogTitle, OnTitleBarClose)
            .BeginChildElements(outsideBounds)
                .AddItemSlotGrid(Inventory, SendInvPacket, 1, new int[] { 0 }, anvilSlotBounds, "anvilSlot")
                .AddItemSlotGrid(Inventory, SendInvPacket, 1, new int[] { 1 }, planchetSlotBounds, "planchetSlot")
            .EndChildElements()
            .Compose();

        if (hoveredSlot != null)
        {
            SingleComposer.OnMouseMove(new MouseEvent(capi.Input.MouseX, capi.Input.MouseY));
        }
    }

    private void SendInvPacket(object p)
    {
        capi.Network.SendBlockEntityPacket(BlockEntityPosition.X, BlockEntityPosition.Y, BlockEntityPosition.Z, p);
    }

    private void OnTitleBarClose()
    {
        TryClose();
    }

    public override void OnGuiOpened()
    {
        base.OnGuiOpened();

        // The listener is attached only while the dialog is open and removed in OnGuiClosed, so
        // slot changes rebuild only a visible dialog.
        Inventory.SlotModified += OnInventorySlotModified;
    }

    public override void OnGuiClosed()
    {
        Inventory.SlotModified -= OnInventorySlotModified;

        SingleComposer.GetSlotGrid("anvilSlot").OnGuiClosed(capi);
        SingleComposer.GetSlotGrid("planchetSlot").OnGuiClosed(capi);

        base.OnGuiClosed();
    }
}
