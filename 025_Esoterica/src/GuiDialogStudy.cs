/*
 * Renders the client window for a block entity with two input slots under "Materials:" (inventory
 * indices 0 and 1), a result slot (index 2) and a progress bar. The owning code pushes elapsed and
 * maximum study times into Update, which stores them for the bar's draw delegate and triggers a
 * redraw. Packets from slot clicks pass through SendInvPacket to the block entity at the dialog's
 * position. The element tree is composed once, in the constructor.
 */
using Cairo;
using System;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Esoterica
{
    public class GuiDialogStudy : GuiDialogBlockEntity
    {
        /// <summary>
        /// Stored copies of the last Update values; the bar delegate reads them on each redraw.
        /// </summary>
        private float studyTime;
        private float maxStudyTime;

        public GuiDialogStudy(string dialogTitle, InventoryBase inventory, BlockPos blockEntityPos, ICoreClientAPI capi)
            : base(dialogTitle, inventory, blockEntityPos, capi)
        {
            // Composing in the constructor means Update finds a non-null SingleComposer.
            this.CreateGUI();
        }

        /// <summary>
        /// With a positive maximum, the bar is resized and redrawn. Otherwise only the fields
        /// change and the bar keeps its last drawn state.
        /// </summary>
        public void Update(float studyTime, float maxStudyTime)
        {
            this.studyTime = studyTime;
            this.maxStudyTime = maxStudyTime;
            if (this.SingleComposer != null && maxStudyTime > 0)
            {
                // No clamping: 9 of 12 gives 0.75 and a 75-wide fill, while any time past the
                // maximum yields more than 100.
                float progress = studyTime / maxStudyTime;
                GuiElement progressElement = this.SingleComposer.GetElement("progressfill");
                if (progressElement != null)
                {
                    progressElement.Bounds.fixedWidth = 100f * progress;
                    // Updates world bounds from the changed fixed width ahead of the redraw.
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
            // Overlays the 100-wide inset, starting at zero width until Update sets it.
            ElementBounds progressBarBoundsBg = ElementBounds.Fixed(90, 75, 0, 20);
            ElementBounds outputSlotBounds = ElementBounds.Fixed(210, 77, unscaledSlotPadding, unscaledSlotPadding);
            ElementBounds materialsLabelBounds = ElementBounds.Fixed(20, 30, 100, 20);
            ElementBounds progressLabelBounds = ElementBounds.Fixed(90, 57, 100, 18);
            ElementBounds outputLabelBounds = ElementBounds.Fixed(210, 57, 100, 20);

            // Makes the slot and bar bounds children so the fit-to-children background encloses
            // them.
            bgBounds.WithChildren(new ElementBounds[] { catalystSlotBounds, reagentSlotBounds, progressBarBounds, outputSlotBounds });

            // Slot grids bind inventory indices 0, 1 and 2 to the two input bounds and the output
            // bound. "progressfill" is the lookup key used by Update.
            this.SingleComposer = capi.Gui.CreateCompo("study", dialogBounds)
                .AddShadedDialogBG(bgBounds)
                .AddDialogTitleBar("Study", new Action(this.OnTitleBarClose))
                .BeginChildElements(bgBounds)
                .AddStaticText("Materials:", CairoFont.WhiteDetailText(), materialsLabelBounds)
                .AddItemSlotGrid(Inventory, new Action<object>(this.SendInvPacket), 1, new int[] { 0 }, catalystSlotBounds)
                .AddItemSlotGrid(Inventory, new Action<object>(this.SendInvPacket), 1, new int[] { 1 }, reagentSlotBounds)
                .AddStaticText("Writing...", CairoFont.WhiteDetailText(), progressLabelBounds)
                .AddInset(progressBarBounds, 2, 0.5f)
                .AddDynamicCustomDraw(progressBarBoundsBg, delegate(Context ctx, ImageSurface composer, ElementBounds bounds)
                {
                    // Guards against a non-positive maximum by using 0; for example, 2 of 8 gives
                    // 0.25 and a 25-unit fill.
                    double progress = maxStudyTime > 0 ? (studyTime / maxStudyTime) : 0;
                    double fillWidth = 100.0 * progress;

                    int fillColor = ColorUtil.ToRgba(255, 180, 220, 200);
                    // Save and Restore keep the fill colour and path local to this draw call.
                    ctx.Save();
                    ctx.SetSourceRGBA(
                        ColorUtil.ColorR(fillColor) / 200.0,
                        ColorUtil.ColorG(fillColor) / 200.0,
                        ColorUtil.ColorB(fillColor) / 255.0,
                        ColorUtil.ColorA(fillColor) / 255.0
                    );
                    // Fills from the delegate's local origin across the computed width and the
                    // full height.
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
        /// Runs when the title bar's close button is pressed.
        /// </summary>
        private void OnTitleBarClose()
        {
            this.TryClose();
        }

        /// <summary>
        /// Routes a slot grid's packet to the block entity at this dialog's coordinates.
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
