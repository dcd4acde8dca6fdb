/*
 * Builds the client window for a totem block entity, labelled from a totem type string passed in
 * by the caller. It has an input slot under "Lore:" (inventory index 0), an output slot (index 1),
 * a third slot under an empty label (index 2) and a 120-wide progress bar. Update stores the
 * elapsed and maximum processing times, which the bar's draw delegate reads on each redraw.
 * SendInvPacket forwards slot-grid packets to the block entity at the dialog's position. The
 * layout is composed once, in the constructor.
 */
using Cairo;
using System;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Esoterica
{
    public class GuiDialogTotem : GuiDialogBlockEntity
    {
        /// <summary>
        /// Last values from Update; the bar delegate reads them on each redraw.
        /// </summary>
        private float processingTime;
        private float maxProcessingTime;
        /// <summary>
        /// Must be set before CreateGUI runs, because the title and requirement text are built from
        /// it.
        /// </summary>
        private string totemType;

        public GuiDialogTotem(string dialogTitle, InventoryBase inventory, BlockPos blockEntityPos, ICoreClientAPI capi, string totemType)
            : base(dialogTitle, inventory, blockEntityPos, capi)
        {
            // Assigned before CreateGUI, which reads it to build the display name.
            this.totemType = totemType;
            this.CreateGUI();
        }

        /// <summary>
        /// Resizes and redraws only when the maximum is positive; otherwise just the fields change.
        /// </summary>
        public void Update(float processingTime, float maxProcessingTime)
        {
            this.processingTime = processingTime;
            this.maxProcessingTime = maxProcessingTime;
            if (this.SingleComposer != null && maxProcessingTime > 0)
            {
                // Not clamped: 30 of 60 gives 0.5 and a 60-wide fill. A time above the maximum
                // makes the fill wider than the 120-wide bar.
                float progress = processingTime / maxProcessingTime;
                GuiElement progressElement = this.SingleComposer.GetElement("progressfill");
                if (progressElement != null)
                {
                    // Uses 120, matching this dialog's wider bar, rather than 100.
                    progressElement.Bounds.fixedWidth = 120f * progress;
                    // Recomputes world bounds from the new width before the redraw.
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
            ElementBounds requirementsBounds = ElementBounds.Fixed(20, 30, 350, 20);
            ElementBounds statusBounds = ElementBounds.Fixed(20, 50, 350, 40);
            ElementBounds itemSlotBounds = ElementBounds.Fixed(40, 105, unscaledSlotPadding, unscaledSlotPadding);
            ElementBounds loreLabelBounds = ElementBounds.Fixed(40, 85, 100, 20);
            ElementBounds progressBarBounds = ElementBounds.Fixed(120, 115, 120, 25);
            // The same place and height as the 120-wide inset, but zero width until Update widens
            // it.
            ElementBounds progressBarBoundsBg = ElementBounds.Fixed(120, 115, 0, 25);
            ElementBounds progressLabelBounds = ElementBounds.Fixed(120, 95, 120, 20);
            ElementBounds outputSlotBounds = ElementBounds.Fixed(260, 95, unscaledSlotPadding, unscaledSlotPadding);
            ElementBounds outputLabelBounds = ElementBounds.Fixed(260, 75, 100, 20);
            ElementBounds scrollSlotBounds = ElementBounds.Fixed(260, 145, unscaledSlotPadding, unscaledSlotPadding);
            ElementBounds scrollLabelBounds = ElementBounds.Fixed(260, 125, 100, 20);

            // Registers the status text, slots and bar as children so the FitToChildren background
            // grows around them.
            bgBounds.WithChildren(new ElementBounds[] { statusBounds, itemSlotBounds, progressBarBounds, outputSlotBounds, scrollSlotBounds });

            // Capitalises only the first character, so "fire" becomes "Fire". A null or empty
            // totemType throws here, because index 0 is read directly.
            string totemDisplayName = char.ToUpper(totemType[0]) + totemType.Substring(1);

            // Slot grids map inventory index 0 to the Lore input, 1 to Output, and 2 to the lower
            // right slot. "progressfill" is the key Update looks up.
            this.SingleComposer = capi.Gui.CreateCompo("totem", dialogBounds)
                .AddShadedDialogBG(bgBounds)
                .AddDialogTitleBar(totemDisplayName + " Totem", new Action(this.OnTitleBarClose))
                .BeginChildElements(bgBounds)
                .AddStaticText("Requires:", CairoFont.WhiteSmallText().WithWeight(Cairo.FontWeight.Bold), requirementsBounds)
                .AddStaticText(totemDisplayName + " Lore 6+", CairoFont.WhiteDetailText(), statusBounds)
                .AddStaticText("Lore:", CairoFont.WhiteDetailText(), loreLabelBounds)
                .AddItemSlotGrid(Inventory, new Action<object>(this.SendInvPacket), 1, new int[] { 0 }, itemSlotBounds)
                .AddStaticText("Eroding...", CairoFont.WhiteDetailText(), progressLabelBounds)
                .AddInset(progressBarBounds, 2, 0.5f)
                .AddDynamicCustomDraw(progressBarBoundsBg, delegate(Context ctx, ImageSurface composer, ElementBounds bounds)
                {
                    // A non-positive maximum yields 0 and skips the division; 45 of 90 gives 0.5
                    // and a 60-unit fill.
                    double progress = maxProcessingTime > 0 ? (processingTime / maxProcessingTime) : 0;
                    double fillWidth = 120.0 * progress;

                    int fillColor = ColorUtil.ToRgba(255, 150, 200, 255);
                    // Save and Restore keep this colour and path out of later drawing on the
                    // shared context.
                    ctx.Save();
                    // Dividing each 0–255 channel by 255 maps it to Cairo's 0–1 range.
                    ctx.SetSourceRGBA(
                        ColorUtil.ColorR(fillColor) / 255.0,
                        ColorUtil.ColorG(fillColor) / 255.0,
                        ColorUtil.ColorB(fillColor) / 255.0,
                        ColorUtil.ColorA(fillColor) / 255.0
                    );
                    ctx.Rectangle(0, 0, fillWidth, bounds.fixedHeight);
                    ctx.Fill();
                    ctx.Restore();
                }, "progressfill")
                .AddStaticText("Output:", CairoFont.WhiteDetailText(), outputLabelBounds)
                .AddItemSlotGrid(Inventory, new Action<object>(this.SendInvPacket), 1, new int[] { 1 }, outputSlotBounds)
                .AddStaticText("", CairoFont.WhiteDetailText(), scrollLabelBounds)
                .AddItemSlotGrid(Inventory, new Action<object>(this.SendInvPacket), 1, new int[] { 2 }, scrollSlotBounds)
                .EndChildElements()
                .Compose();
        }

        /// <summary>
        /// Bound to the title bar's close button.
        /// </summary>
        private void OnTitleBarClose()
        {
            this.TryClose();
        }

        /// <summary>
        /// Sends a slot grid's packet to the block entity at this dialog's coordinates.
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
