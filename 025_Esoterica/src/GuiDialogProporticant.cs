/*
 * Builds and drives the client window for a block entity with two input slots (inventory indices 0
 * and 1), a result slot (index 2) and a progress bar between them. The owning code calls Update
 * with the elapsed and maximum times, which are stored in fields that the bar's draw delegate
 * reads on each redraw. The slot grids turn slot clicks into packets, and SendInvPacket forwards
 * them to the block entity at the dialog's position. The layout is composed once, from the
 * constructor.
 */
using Cairo;
using System;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Esoterica
{
    public class GuiDialogProporticant : GuiDialogBlockEntity
    {
        /// <summary>
        /// Elapsed and total time from the last Update call. The bar delegate reads both on every
        /// redraw, so they must be set before Redraw runs.
        /// </summary>
        private float proporticantTime;
        private float maxProporticantTime;
        
        public GuiDialogProporticant(string dialogTitle, InventoryBase inventory, BlockPos blockEntityPos, ICoreClientAPI capi)
            : base(dialogTitle, inventory, blockEntityPos, capi)
        {
            // Composing here means SingleComposer already exists before any Update call arrives.
            this.CreateGUI();
        }

        /// <summary>
        /// Stores both times and, only when the maximum is positive, resizes and redraws the bar.
        /// With a maximum of zero or less, the fields still change but nothing is redrawn.
        /// </summary>
        public void Update(float proporticantTime, float maxProporticantTime)
        {
            this.proporticantTime = proporticantTime;
            this.maxProporticantTime = maxProporticantTime;
            if (this.SingleComposer != null && maxProporticantTime > 0)
            {
                // The ratio is not clamped: 4 of 10 gives 0.4 and a 40-wide fill, while 12 of 10
                // gives 1.2 and a 120-wide fill.
                float progress = proporticantTime / maxProporticantTime;
                GuiElement progressElement = this.SingleComposer.GetElement("progressfill");
                if (progressElement != null)
                {
                    progressElement.Bounds.fixedWidth = 100f * progress;
                    // Recomputes the element's world bounds from the new fixed width before the
                    // redraw uses them.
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
            ElementBounds fuelSlotBounds = ElementBounds.Fixed(20, 105, unscaledSlotPadding, unscaledSlotPadding);
            ElementBounds progressBarBounds = ElementBounds.Fixed(90, 75, 100, 20);
            // Sits exactly over the 100-wide inset but starts at width 0; Update widens it.
            ElementBounds progressBarBoundsBg = ElementBounds.Fixed(90, 75, 0, 20);
            ElementBounds outputSlotBounds = ElementBounds.Fixed(210, 77, unscaledSlotPadding, unscaledSlotPadding);
            ElementBounds catalystLabelBounds = ElementBounds.Fixed(20, 30, 100, 20);
            ElementBounds progressLabelBounds = ElementBounds.Fixed(90, 57, 100, 18);
            ElementBounds outputLabelBounds = ElementBounds.Fixed(210, 57, 100, 20);

            // Registers the slot and bar bounds as children so FitToChildren can size the
            // background around them.
            bgBounds.WithChildren(new ElementBounds[] { catalystSlotBounds, fuelSlotBounds, progressBarBounds, outputSlotBounds });

            // Each slot grid binds one fixed inventory index to its bounds. "progressfill" is the
            // key Update uses to look the bar element up again.
            this.SingleComposer = capi.Gui.CreateCompo("proporticant", dialogBounds)
                .AddShadedDialogBG(bgBounds)
                .AddDialogTitleBar("Proporticant", new Action(this.OnTitleBarClose))
                .BeginChildElements(bgBounds)
                .AddStaticText("Catalyst:", CairoFont.WhiteDetailText(), catalystLabelBounds)
                .AddItemSlotGrid(Inventory, new Action<object>(this.SendInvPacket), 1, new int[] { 0 }, catalystSlotBounds)
                .AddItemSlotGrid(Inventory, new Action<object>(this.SendInvPacket), 1, new int[] { 1 }, fuelSlotBounds)
                .AddStaticText("Transforming...", CairoFont.WhiteDetailText(), progressLabelBounds)
                .AddInset(progressBarBounds, 2, 0.5f)
                .AddDynamicCustomDraw(progressBarBoundsBg, delegate(Context ctx, ImageSurface composer, ElementBounds bounds)
                {
                    // Falls back to 0 when the maximum is not positive, so no division by zero
                    // happens; for example, 3 of 6 gives 0.5 and a 50-unit fill.
                    double progress = maxProporticantTime > 0 ? (proporticantTime / maxProporticantTime) : 0;
                    double fillWidth = 100.0 * progress;

                    int fillColor = ColorUtil.ToRgba(255, 255, 20, 200);
                    // Save and Restore bracket the colour and path change so they do not carry
                    // into later drawing on this context.
                    ctx.Save();
                    // Each 0–255 channel is divided by 255 to fit Cairo's 0–1 colour range.
                    ctx.SetSourceRGBA(
                        ColorUtil.ColorR(fillColor) / 255.0,
                        ColorUtil.ColorG(fillColor) / 255.0,
                        ColorUtil.ColorB(fillColor) / 255.0,
                        ColorUtil.ColorA(fillColor) / 255.0
                    );
                    // Fills from the delegate's local origin across the computed width and the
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
        /// Wired to the title bar's close button.
        /// </summary>
        private void OnTitleBarClose()
        {
            this.TryClose();
        }

        /// <summary>
        /// Forwards a packet produced by a slot grid to the block entity at this dialog's
        /// coordinates.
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
