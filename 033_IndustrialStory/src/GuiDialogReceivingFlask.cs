/*
 * Shows a two-slot dialog for a flask block entity. Slot 0 is on the left and slot 1 on the right,
 * with a static background arrow between them that shows no progress. Slot interactions are sent
 * to the block entity by its position. The constructor opens the inventory and composes, and
 * OnGuiOpened recomposes after claiming a screen position that closing frees again.
 */
using Cairo;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace IndustrialStory
{
    public class GuiDialogReceivingFlask : GuiDialogBlockEntity
    {
        EnumPosFlag screenPos;

        public override string ToggleKeyCombinationCode => null;

        public GuiDialogReceivingFlask(string dialogTitle, InventoryBase inventory, BlockPos bePos, ICoreClientAPI capi)
            : base(dialogTitle, inventory, bePos, capi)
        {
            if (IsDuplicate)
            {
                return;
            }

            // The inventory is opened for the player before the slot grids are built over it.
            capi.World.Player.InventoryManager.OpenInventory(inventory);
            SetupDialog();
        }

        private void SetupDialog()
        {
            double slotSize = GuiElementPassiveItemSlot.unscaledSlotSize + GuiElementItemSlotGridBase.unscaledSlotPadding;

            // The arrow starts one slot width plus 6 units to the right, and the right slot sits
            // 95 units further on.
            double arrowWidth = slotSize + 6;
            double slotX = 0;
            double arrowX = slotX + arrowWidth;
            double arrowRightEdge = arrowX + 95;
            double slotsY = 30;

            ElementBounds inputSlotBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 0, slotsY, 1, 1);
            ElementBounds arrowBounds = ElementBounds.Fixed(arrowX, slotsY, 130, 90);
            ElementBounds outputSlotBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, arrowRightEdge, slotsY, 1, 1);

            // Spans the whole layout, so fillBounds, sized to fit its children, is large enough to
            // hold both slots and the arrow.
            ElementBounds mainBounds = ElementBounds.Fixed(0, 0, arrowRightEdge + slotSize, slotsY + slotSize);
            ElementBounds fillBounds = ElementBounds.Fill.WithFixedPadding(GuiStyle.ElementToDialogPadding);
            fillBounds.BothSizing = ElementSizing.FitToChildren;
            fillBounds.WithChildren(mainBounds);

            ElementBounds bgBounds = ElementStdBounds.AutosizedMainDialog
                .WithFixedAlignmentOffset(IsRight(screenPos) ? -GuiStyle.DialogToScreenPadding : GuiStyle.DialogToScreenPadding, 0.0)
                .WithAlignment(IsRight(screenPos) ? EnumDialogArea.RightMiddle : EnumDialogArea.LeftMiddle);
            if (!capi.Settings.Bool["immersiveMouseMode"])
            {
                // Both offsets scale the content size by 1.5 and push the dialog away from the
                // center in the direction given by screenPos.
                bgBounds.fixedOffsetY += (slotsY + slotSize + 65) * 1.5 * YOffsetMul(screenPos);
                bgBounds.fixedOffsetX += (arrowRightEdge + slotSize + 10) * 1.5 * XOffsetMul(screenPos);
            }

            SingleComposer = capi.Gui.CreateCompo("receivingflaskgui-" + BlockEntityPosition, bgBounds)
                .AddShadedDialogBG(fillBounds)
                .AddDialogTitleBar(DialogTitle, OnTitleBarClose)
                .BeginChildElements(fillBounds)
                .AddItemSlotGrid(Inventory, SendInvPacket, 1, new int[] { 0 }, inputSlotBounds, "waterslot")
                .AddDynamicCustomDraw(arrowBounds, OnArrowDraw, "arrow")
                .AddItemSlotGrid(Inventory, SendInvPacket, 1, new int[] { 1 }, outputSlotBounds, "productslot")
                .EndChildElements()
                .Compose();
        }

        private void OnArrowDraw(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            ctx.Save();
            Matrix m = ctx.Matrix;
            m.Translate(0, GuiElement.scaled(2));
            m.Scale(GuiElement.scaled(0.6), GuiElement.scaled(0.6));
            ctx.Matrix = m;

            // Only the background arrow is drawn; no fill is clipped or layered on top.
            capi.Gui.Icons.DrawArrowRight(ctx, 2, true, true);
            ctx.Restore();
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
            // The position is claimed before SetupDialog, which reads screenPos for alignment.
            screenPos = GetFreePos("smallblockgui");
            OccupyPos("smallblockgui", screenPos);
            SetupDialog();
        }

        public override void OnGuiClosed()
        {
            // Closes both grids before the base close, then releases the screen position.
            SingleComposer.GetSlotGrid("waterslot")?.OnGuiClosed(capi);
            SingleComposer.GetSlotGrid("productslot")?.OnGuiClosed(capi);
            base.OnGuiClosed();
            FreePos("smallblockgui", screenPos);
        }
    }
}
