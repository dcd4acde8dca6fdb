/*
 * Shows two slot columns for a vessel, inputs on the left and outputs on the right. Each column
 * has as many rows as the caller's id array has entries. Unlike the stove dialogs it reads no
 * attributes and does not listen to slot changes. The constructor composes once, and OnGuiOpened
 * composes again after reserving a "smallblockgui" screen side.
 */
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace IndustrialStory
{
    public class GuiDialogStoveVessel : GuiDialogBlockEntity
    {
        private readonly int[] inputIds;
        private readonly int[] outputIds;

        private GuiDialog.EnumPosFlag screenPos;

        /// <summary>
        /// Returning null leaves the dialog without a toggle key combination.
        /// </summary>
        public override string ToggleKeyCombinationCode => null;

        public GuiDialogStoveVessel(
            string dialogTitle,
            InventoryBase inventory,
            BlockPos bePos,
            int[] inputIds,
            int[] outputIds,
            ICoreClientAPI capi) : base(dialogTitle, inventory, bePos, capi)
        {
            this.inputIds = inputIds;
            this.outputIds = outputIds;

            // The first composition in the constructor uses the default screenPos. The one in
            // OnGuiOpened uses the reserved side.
            if (IsDuplicate) return;

            SetupDialog();
        }

        private void SetupDialog()
        {
            // One column step is the slot size plus the grid padding. The output column starts one
            // step plus a 28-unit gap from the left.
            double unscaledSlotWithPadding = GuiElementPassiveItemSlot.unscaledSlotSize + GuiElementItemSlotGridBase.unscaledSlotPadding;
            double unscaledGapBetweenInitialFinal = 28;

            // Left slots

            ElementBounds inputSlotsBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 0, 30, 1, inputIds.Length);
            // Each grid is one slot wide, so three output ids give a column three rows high.
            ElementBounds outputSlotsBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, unscaledSlotWithPadding + unscaledGapBetweenInitialFinal, 30, 1, outputIds.Length);


            ElementBounds containerBounds = ElementBounds.Fill.WithFixedPadding(GuiStyle.ElementToDialogPadding);
            containerBounds.BothSizing = ElementSizing.FitToChildren;
            containerBounds.WithChildren(inputSlotsBounds, outputSlotsBounds);

            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog.WithFixedAlignmentOffset(IsRight(screenPos) ? -GuiStyle.DialogToScreenPadding : GuiStyle.DialogToScreenPadding, 0.0).WithAlignment((!IsRight(screenPos)) ? EnumDialogArea.LeftFixed : EnumDialogArea.RightFixed);


            // The composer key uses only the block position.
            SingleComposer = capi.Gui.CreateCompo("stovevesselgui-" + BlockEntityPosition, dialogBounds)
                .AddShadedDialogBG(containerBounds)
                .AddDialogTitleBar(DialogTitle, OnTitleBarClose)
                .BeginChildElements(containerBounds)
                .AddItemSlotGrid(Inventory, SendInvPacket, 1, inputIds, inputSlotsBounds, "inputslots")
                .AddItemSlotGrid(Inventory, SendInvPacket, 1, outputIds, outputSlotsBounds, "outputslots")
                .EndChildElements()
                .Compose(true)
            ;
        }


        private void OnTitleBarClose()
        {
            TryClose();
        }

        private void SendInvPacket(object packet)
        {
            capi.Network.SendBlockEntityPacket(BlockEntityPosition.X, BlockEntityPosition.Y, BlockEntityPosition.Z, packet);
        }

        public override void OnGuiOpened()
        {
            base.OnGuiOpened();

            screenPos = GetFreePos("smallblockgui");
            OccupyPos("smallblockgui", screenPos);

            SetupDialog();
        }

        public override void OnGuiClosed()
        {
            // Both slot grids are notified before the base class closes, and the reserved side is
            // released last.
            SingleComposer.GetSlotGrid("inputslots")?.OnGuiClosed(capi);
            SingleComposer.GetSlotGrid("outputslots")?.OnGuiClosed(capi);

            base.OnGuiClosed();
            FreePos("smallblockgui", screenPos);
        }
    }
}
