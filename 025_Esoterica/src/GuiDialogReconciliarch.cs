/*
 * Shows the client window for a block entity with two input slots (inventory indices 0 and 1), an
 * output slot (index 2) and a progress bar. Update receives the current and maximum reconcile
 * times from the owning code and stores them. The draw delegate reads those fields each time the
 * bar is redrawn. Slot interactions go from the item slot grids through SendInvPacket to the block
 * entity at the dialog's position. All elements are composed once, when the dialog is constructed.
 */
using Cairo;
using System;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Esoterica
{
    public class GuiDialogReconciliarch : GuiDialogBlockEntity
    {
        /// <summary>
        /// Read by the bar delegate on every redraw, so Update must set them before triggering
        /// Redraw.
        /// </summary>
        private float reconcileTime;
        private float maxReconcileTime;

        public GuiDialogReconciliarch(string dialogTitle, InventoryBase inventory, BlockPos blockEntityPos, ICoreClientAPI capi)
            : base(dialogTitle, inventory, blockEntityPos, capi)
        {
            // Builds the composer immediately, so SingleComposer is ready for the first Update.
            this.CreateGUI();
        }

        /// <summary>
        /// Only a positive maximum resizes and redraws the bar. Otherwise the new times are stored
        /// but stay invisible until some later redraw.
        /// </summary>
        public void Update(float reconcileTime, float maxReconcileTime)
        {
            this.reconcileTime = reconcileTime;
            this.maxReconcileTime = maxReconcileTime;
            if (this.SingleComposer != null && maxReconcileTime > 0)
            {
                // Not clamped: 5 of 20 gives 0.25 and a 25-wide fill, but a time above the maximum
                // widens the fill past 100.
                float progress = reconcileTime / maxReconcileTime;
                GuiElement progressElement = this.SingleComposer.GetElement("progressfill");
                if (progressElement != null)
                {
                    progressElement.Bounds.fixedWidth = 100f * progress;
                    // Recalculates world bounds after the width change so the redraw uses the new
                    // size.
                    progressElement.Bounds.CalcWorldBounds();
                    (progressElement as GuiElementCustomDraw)?.Redraw();
                }
            }
        }

        private void CreateGUI()
        {
            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);

            ElementBounds bgBounds = ElementBounds.Fill.WithFixedPadding(GuiStyle.ElementToDialogPadding);
            bgBounds.BothSizing = ElementSizing.FitToChildren;

            double unscaledSlotPadding = GuiElementPassiveItemSlot.unscaledSlotSize;
            ElementBounds catalystSlotBounds = ElementBounds.Fixed(20, 50, unscaledSlotPadding, unscaledSlotPadding);
            ElementBounds reagentSlotBounds = ElementBounds.Fixed(20, 105, unscaledSlotPadding, unscaledSlotPadding);
            ElementBounds progressBarBounds = ElementBounds.Fixed(90, 75, 100, 20);
            // The same position as the 100-wide inset, but with zero width until Update stretches
            // it.
            ElementBounds progressBarBoundsBg = ElementBounds.Fixed(90, 75, 0, 20);
            ElementBounds outputSlotBounds = ElementBounds.Fixed(210, 77, unscaledSlotPadding, unscaledSlotPadding);
            ElementBounds reagentLabelBounds = ElementBounds.Fixed(20, 30, 100, 20);
            ElementBounds progressLabelBounds = ElementBounds.Fixed(90, 57, 100, 18);
            ElementBounds outputLabelBounds = ElementBounds.Fixed(210, 57, 100, 20);

            // Lists the slot and bar bounds as children so the FitToChildren background grows to
            // enclose them.
            bgBounds.WithChildren(new ElementBounds[] { catalystSlotBounds, reagentSlotBounds, progressBarBounds, outputSlotBounds });

            // The slot grids map inventory indices 0, 1 and 2 to the upper input, lower input and
            // output bounds. "progressfill" names the bar so Update can find it.
            this.SingleComposer = capi.Gui.CreateCompo("reconciliarch", dialogBounds)
                .AddShadedDialogBG(bgBounds)
                .AddDialogTitleBar("Reconciliarch", new Action(this.OnTitleBarClose))
                .BeginChildElements(bgBounds)
                .AddStaticText("Unknown", CairoFont.WhiteDetailText(), reagentLabelBounds)
                .AddItemSlotGrid(Inventory, new Action<object>(this.SendInvPacket), 1, new int[] { 0 }, catalystSlotBounds)
                .AddItemSlotGrid(Inventory, new Action<object>(this.SendInvPacket), 1, new int[] { 1 }, reagentSlotBounds)
                .AddStaticText("Studying...", CairoFont.WhiteDetailText(), progressLabelBounds)
                .AddInset(progressBarBounds, 2, 0.5f)
                .AddDynamicCustomDraw(progressBarBoundsBg, delegate(Context ctx, ImageSurface composer, ElementBounds bounds)
                {
                    // A maximum of zero or less yields progress 0, so the division is skipped; for
                    // example, 6 of 8 gives 0.75 and a 75-unit fill.
                    double progress = maxReconcileTime > 0 ? (reconcileTime / maxReconcileTime) : 0;
                    double fillWidth = 100.0 * progress;

                    int fillColor = ColorUtil.ToRgba(255, 200, 100, 180);
                    // Saving and restoring the context keeps this colour and rectangle path from
                    // leaking into later drawing.
                    ctx.Save();
                    ctx.SetSourceRGBA(
                        ColorUtil.ColorR(fillColor) / 105.0,
                        ColorUtil.ColorG(fillColor) / 105.0,
                        ColorUtil.ColorB(fillColor) / 205.0,
                        ColorUtil.ColorA(fillColor) / 255.0
                    );
                    // Draws from the delegate's local origin across the computed width and the
                    // full bar height.
                    ctx.Rectangle(0, 0, fillWidth, bounds.fixedHeight);
                    ctx.Fill();
                    ctx.Restore();
                }, "progressfill")
                .AddStaticText("Result:", CairoFont.WhiteDetailText(), outputLabelBounds)
                .AddItemSlotGrid(Inventory, new Action<object>(this.SendInvPacket), 1, new int[] { 2 }, outputSlotBounds)
                .EndChildElements()
                .Compose();
        }

        /// <summary>
        /// Handler for the title bar's close button.
        /// </summary>
        private void OnTitleBarClose()
        {
            this.TryClose();
        }

        /// <summary>
        /// Sends a slot grid's packet to the block entity at this dialog's position.
        /// </summary>
        private void SendInvPacket(object packet)
        {
            capi.Network.SendBlockEntityPacket(
                BlockEntityPosition.X,
                BlockEntityPosition.Y,
                BlockEntityPosition.Z,
                packet
            );
        }
    }
}
