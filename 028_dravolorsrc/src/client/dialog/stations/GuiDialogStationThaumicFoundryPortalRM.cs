/*
 * Builds the portal's inventory window each time it opens and gives its screen position back when
 * it closes. The constructor only stores the player, portal entity and synced attributes.
 * OnGuiOpened must claim a free "smallblockgui" position before SetupDialog runs, because
 * SetupDialog reads screenPos to choose left or right docking. OnGuiClosed then frees that same
 * position.
 */
using dravolor.src.common.blockentity.station.extra;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.dialog.stations
{
    /// <summary>
    /// The thaumic foundry portal's window: its inventory as a 4 x 4 slot grid, docked beside the
    /// screen's other small block windows. Slot changes go to the block entity as packets.
    /// </summary>
    public class GuiDialogStationThaumicFoundryPortalRM : GuiDialogBlockEntity
    {
        public EntityPlayer OwningPlayer { get; set; }
        public BlockEntityStationThaumicFoundryPortalRM FoundryPortal { get; set; }
        /// <summary>
        /// Holds the "smallblockgui" position claimed in OnGuiOpened. OnGuiClosed hands the same
        /// value back.
        /// </summary>
        private EnumPosFlag screenPos;

        protected override double FloatyDialogPosition => 0.6;
        protected override double FloatyDialogAlign => 0.8;
        public override double DrawOrder => 0.2;

        protected string GuiDialogThaumicFoundryPortalTextOnly { get; } = "gui-dialog-thaumicfoundryportal_rm";

        public GuiDialogStationThaumicFoundryPortalRM(string dialogTitleIn, EntityPlayer playerIn, BlockEntityStationThaumicFoundryPortalRM portalIn, InventoryBase inventoryIn, BlockPos blockEntityPositionIn, SyncedTreeAttribute treeIn, ICoreClientAPI capiIn)
            : base(dialogTitleIn, inventoryIn, blockEntityPositionIn, capiIn)
        {
            // A dialog the base marks as a duplicate returns before storing anything, so its
            // player, portal and attributes stay unset.
            if (IsDuplicate) { return; }
            OwningPlayer = playerIn;
            FoundryPortal = portalIn;
            Attributes = treeIn;
        }

        private void SetupDialog()
        {
            // The grid has 4 columns and 4 rows and starts 30 units down, which leaves room for
            // the title bar above it.
            ElementBounds slotBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 0, 30, 4, 4);
            ElementBounds bgBounds = ElementBounds.Fill.WithFixedPadding(GuiStyle.ElementToDialogPadding);
            // The background fits itself to the slot grid, so changing the grid's column or row
            // count also resizes the window.
            bgBounds.BothSizing = ElementSizing.FitToChildren;
            bgBounds.WithChildren(slotBounds);
            // The window docks at the right-middle or left-middle of the screen, matching the
            // claimed position, and is pushed inward by the standard screen padding.
            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog
                .WithAlignment(IsRight(screenPos) ? EnumDialogArea.RightMiddle : EnumDialogArea.LeftMiddle)
                .WithFixedAlignmentOffset(IsRight(screenPos) ? -GuiStyle.DialogToScreenPadding : GuiStyle.DialogToScreenPadding, 0);

            // Clearing first means each reopen rebuilds the window. The composer key includes the
            // block position, so portals at different positions get separate composers.
            ClearComposers();
            SingleComposer = capi.Gui.CreateCompo(GuiDialogThaumicFoundryPortalTextOnly + BlockEntityPosition, dialogBounds)
                .AddShadedDialogBG(bgBounds)
                .AddDialogTitleBar(DialogTitle, OnTitleBarClose)
                .BeginChildElements(bgBounds)
                .AddItemSlotGrid(Inventory, DoSendPacket, 4, slotBounds, "portalslots")
                .EndChildElements()
                .Compose();
        }

        public override void OnGuiOpened()
        {
            base.OnGuiOpened();
            // This must come before SetupDialog, because the layout depends on screenPos.
            screenPos = GetFreePos("smallblockgui");
            OccupyPos("smallblockgui", screenPos);
            SetupDialog();
        }

        public override void OnGuiClosed()
        {
            base.OnGuiClosed();
            FreePos("smallblockgui", screenPos);
        }
    }
}
