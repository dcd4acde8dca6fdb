/*
 * Shows one cooking station of a block. The caller supplies the station index and the slot ids, so
 * several stations can share one inventory; the index is appended to the attribute keys
 * "maxCookTime", "cookTime" and "outputText". The layout has four ingredient slots in a row, an
 * input slot under them, an output slot to the right, and an arrow between input and output filled
 * left to right by cook progress. Below these sit an output message and the temperature. Attribute
 * changes refresh the texts and redraw the arrow. Slot changes rebuild the composer on the main
 * thread.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace IndustrialStory
{
    public class GuiDialogStovePot : GuiDialogBlockEntity
    {
        private readonly int station;
        private readonly int inputSlotId;
        private readonly int[] ingredientSlotIds;
        private readonly int outputSlotId;

        private GuiDialog.EnumPosFlag screenPos;

        protected override double FloatyDialogPosition => 0.6;

        protected override double FloatyDialogAlign => 0.8;

        public override double DrawOrder
        {
            get { return 0.2; }
        }

        public GuiDialogStovePot(string dlgTitle, InventoryBase inventory, BlockPos bePos, SyncedTreeAttribute tree, int station, int inputSlotId, int[] ingredientSlotIds, int outputSlotId, ICoreClientAPI capi)
            : base(dlgTitle, inventory, bePos, capi)
        {
            // The fields are assigned before the duplicate check, so even a duplicate instance
            // keeps its station and slot ids.
            this.station = station;
            this.inputSlotId = inputSlotId;
            this.ingredientSlotIds = ingredientSlotIds;
            this.outputSlotId = outputSlotId;

            if (IsDuplicate) return;

            tree.OnModified.Add(new TreeModifiedListener { listener = OnAttributesModified });
            Attributes = tree;
        }

        private void OnInventorySlotModified(int slotid)
        {
            capi.Event.EnqueueMainThreadTask(SetupDialog, "setupstovepotdlg");
        }

        private void SetupDialog()
        {
            ItemSlot hoveredSlot = capi.World.Player.InventoryManager.CurrentHoveredSlot;
            if (hoveredSlot != null && hoveredSlot.Inventory?.InventoryID != Inventory?.InventoryID)
            {
                hoveredSlot = null;
            }

            // The ingredient grid is four columns by one row at y = 30. The input slot sits at the
            // left edge at y = 90, and the output slot sits on the same row at x = 153.
            ElementBounds ingredientSlotBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 0, 30.0, 4, 1);
            ElementBounds inputSlotBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 0, 90.0, 1, 1);
            ElementBounds outputSlotBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 153.0, 90.0, 1, 1);

            // The 210 by 150 drawing area overlaps the slot rows, and the arrow is painted inside
            // it. The output text starts at y = 145 and the temperature at y = 190, and the
            // container sizes itself to fit all of them.
            ElementBounds symbolBounds = ElementBounds.Fixed(0, 0, 210, 150);
            ElementBounds outputTextBounds = ElementBounds.Fixed(0, 145, 210, 40);
            ElementBounds tempTextBounds = ElementBounds.Fixed(0, 190, 210, 30);

            ElementBounds containerBounds = ElementBounds.Fill.WithFixedPadding(GuiStyle.ElementToDialogPadding);
            containerBounds.BothSizing = ElementSizing.FitToChildren;
            containerBounds.WithChildren(symbolBounds, ingredientSlotBounds, inputSlotBounds, outputSlotBounds, outputTextBounds, tempTextBounds);

            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog.WithFixedAlignmentOffset(IsRight(screenPos) ? -GuiStyle.DialogToScreenPadding : GuiStyle.DialogToScreenPadding, 0.0).WithAlignment((!IsRight(screenPos)) ? EnumDialogArea.LeftFixed : EnumDialogArea.RightFixed);

            // The composer key combines the station index and the block position, so each station
            // at one block gets its own composer.
            SingleComposer = capi.Gui.CreateCompo("stovepotdlg" + station + BlockEntityPosition, dialogBounds)
                .AddShadedDialogBG(containerBounds)
                .AddDialogTitleBar(DialogTitle, OnTitleBarClose)
                .BeginChildElements(containerBounds)
                .AddDynamicCustomDraw(symbolBounds, OnBgDraw, "symbolDrawer")
                .AddItemSlotGrid(Inventory, SendInvPacket, 4, ingredientSlotIds, ingredientSlotBounds, "ingredientSlots")
                .AddItemSlotGrid(Inventory, SendInvPacket, 1, new int[] { inputSlotId }, inputSlotBounds, "inputSlot")
                .AddItemSlotGrid(Inventory, SendInvPacket, 1, new int[] { outputSlotId }, outputSlotBounds, "outputSlot")
                .AddDynamicText("", CairoFont.WhiteDetailText(), outputTextBounds, "outputText")
                .AddDynamicText("", CairoFont.WhiteDetailText(), tempTextBounds, "temp")
                .EndChildElements()
                .Compose(true);

            // As in the stove dialog, a mouse move is replayed to restore hover state on the
            // rebuilt slot grids, but only when the cursor was over this inventory.
            if (hoveredSlot != null)
            {
                SingleComposer.OnMouseMove(new MouseEvent(capi.Input.MouseX, capi.Input.MouseY));
            }

            UpdateTexts();
        }

        private void OnAttributesModified()
        {
            if (!IsOpened()) return;
            // UpdateTexts refreshes both dynamic texts before the arrow is redrawn.
            UpdateTexts();
            SingleComposer?.GetCustomDraw("symbolDrawer")?.Redraw();
        }


            private void UpdateTexts()
        {
            float temperature = Attributes.GetFloat("furnaceTemperature");

            string temperatureText;
            if (temperature <= 20)
            {
                temperatureText = Lang.Get("Cold");
            }
            else
            {
                temperatureText = $"{temperature:#}°C";
            }

            SingleComposer?.GetDynamicText("temp")?.SetNewText(temperatureText, false, false, false);
            // The output message is read from "outputText" plus the station index and defaults to
            // an empty string.
            SingleComposer?.GetDynamicText("outputText")?.SetNewText(Attributes.GetString($"outputText{station}", ""), false, false, false);
        }

        private void OnBgDraw(Cairo.Context ctx, Cairo.ImageSurface surface, ElementBounds currentBounds)
        {
            // Save the original state
            ctx.Save();

            // Translate to the point where we want to draw
            var matrix = ctx.Matrix;
            // Translate is followed by Scale, so the arrow is drawn at 0.6 size with its origin at
            // scaled (63, 96), between the input and output slots.
            matrix.Translate(GuiElement.scaled(63f), GuiElement.scaled(96f));
            matrix.Scale(GuiElement.scaled(0.6), GuiElement.scaled(0.6));
            ctx.Matrix = matrix;

            // This first call draws the whole arrow in its default style. The filled part is drawn
            // over it after clipping.
            capi.Gui.Icons.DrawArrowRight(ctx, 2, true, true);

            float maxCookTime = Attributes.GetFloat($"maxCookTime{station}", 0f);
            // The cook progress is cookTime / maxCookTime, so 5 / 20 gives 0.25. A missing or zero
            // maximum yields 0 instead of dividing by zero.
            float cookTime = maxCookTime > 0 ? Attributes.GetFloat($"cookTime{station}", 0f) / maxCookTime : 0f;

            // The clip starts at x = 5 and is 125 × progress wide in arrow coordinates. At 0.25 it
            // is 31.25 wide, so only the left part of the arrow gets the green fill.
            ctx.Rectangle(5, 0, 125f * cookTime, 100);
            ctx.Clip();

            // A horizontal gradient from x = 0 to 200 shades the fill from dark to light green
            // along the arrow.
            Cairo.LinearGradient gradient = new Cairo.LinearGradient(0, 0, 200, 0);
            
            gradient.AddColorStop(0, new Cairo.Color(0, 0.4, 0, 1)); // Dark green at the start
            gradient.AddColorStop(1, new Cairo.Color(0.2, 0.6, 0.2, 1)); // Light green at the end

            ctx.SetSource(gradient);
            capi.Gui.Icons.DrawArrowRight(ctx, 0, false, false);
            gradient.Dispose();

            // Restore removes the translate, the scale and the clip before the context is reused.
            ctx.Restore();
        }

        private void SendInvPacket(object packet)
        {
            capi.Network.SendBlockEntityPacket(BlockEntityPosition.X, BlockEntityPosition.Y, BlockEntityPosition.Z, packet);
        }

        private void OnTitleBarClose()
        {
            TryClose();
        }

        public override void OnGuiOpened()
        {
            base.OnGuiOpened();

            Inventory.SlotModified += OnInventorySlotModified;

            screenPos = GetFreePos("smallblockgui");
            OccupyPos("smallblockgui", screenPos);

            SetupDialog();
        }

        public override void OnGuiClosed()
        {
            Inventory.SlotModified -= OnInventorySlotModified;

            // Each of the three slot grids is told about the close before the base class closes
            // and the screen side is freed.
            SingleComposer.GetSlotGrid("ingredientSlots")?.OnGuiClosed(capi);
            SingleComposer.GetSlotGrid("inputSlot")?.OnGuiClosed(capi);
            SingleComposer.GetSlotGrid("outputSlot")?.OnGuiClosed(capi);

            base.OnGuiClosed();
            FreePos("smallblockgui", screenPos);
        }
    }
}
