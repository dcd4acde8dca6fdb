/*
 * Builds the box's client dialog once, when it is constructed. The slot grid is sized from the
 * inventory count and placed under the title bar inside a shaded background, and the whole dialog
 * is anchored to the right middle of the screen. Slot clicks reach the server through the base
 * class's DoSendPacket.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace butchering.src.Client
{
    /// <summary>
    /// The temporal butcher box's inventory dialog: a title bar and its slots in rows of four.
    /// </summary>
    public class GuiDialogTemporalButcherBox : GuiDialogBlockEntity
    {
        private const int Columns = 4;

        public GuiDialogTemporalButcherBox(string dialogTitle, InventoryBase inventory, BlockPos blockEntityPos, ICoreClientAPI capi)
            : base(dialogTitle, inventory, blockEntityPos, capi)
        {
            SetupDialog();
        }

        private void SetupDialog()
        {
            // Ceiling division, so a partly filled last row is still drawn: 9 slots give (9 + 3) /
            // 4 = 3 rows, and an empty inventory gives 0 rows.
            int rows = (Inventory.Count + Columns - 1) / Columns;
            ElementBounds slotBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 0, GuiStyle.TitleBarHeight, Columns, rows);
            ElementBounds bgBounds = ElementStdBounds.DialogBackground().WithChildren(slotBounds);
            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.RightMiddle)
                .WithFixedAlignmentOffset(-GuiStyle.DialogToScreenPadding, 0);

            // The composer key includes the block position, so boxes at different positions get
            // different composer keys.
            SingleComposer = capi.Gui
                .CreateCompo("temporalbutcherbox-" + BlockEntityPosition, dialogBounds)
                .AddShadedDialogBG(bgBounds)
                .AddDialogTitleBar(DialogTitle, OnTitleBarClose)
                .BeginChildElements(bgBounds)
                .AddItemSlotGrid(Inventory, DoSendPacket, Columns, slotBounds, "slots")
                .EndChildElements()
                .Compose();
        }
    }
}
