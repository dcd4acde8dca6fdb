/*
 * Client dialog for an easel block with five inventory slots and a progress bar between the inputs
 * and the output. The inputs are two stick slots, a parchment slot and a substance slot, and there
 * is one output slot. The constructor builds the layout once, and Update stores the painting time
 * and redraws the bar from it. The requirements text is fixed and only shown to the player; the
 * dialog itself checks no recipe. Slot actions are forwarded to the block entity at the dialog's
 * position.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Cairo;
using Vintagestory.API.Util;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;
using Vintagestory.API.MathTools;
using Vintagestory.API.Config;
using Vintagestory.API.Server;

namespace Esoterica
{
    public class GuiDialogEasel : GuiDialogBlockEntity
    {
        /// <summary>
        /// Current and total painting time are read by the draw callback on every redraw.
        /// </summary>
        private float paintingTime;
        private float maxPaintingTime;

        public GuiDialogEasel(string dialogTitle, InventoryBase inventory, BlockPos blockEntityPos, ICoreClientAPI capi)
            : base(dialogTitle, inventory, blockEntityPos, capi)
        {
            CreateGUI();
        }

        /// <summary>
        /// For example, 30 of 40 gives 0.75, so the bar is 90 of 120 pixels wide. A maximum of 0 or
        /// less still stores the values but skips the resize.
        /// </summary>
        public void Update(float paintingTime, float maxPaintingTime)
        {
            this.paintingTime = paintingTime;
            this.maxPaintingTime = maxPaintingTime;

            if (SingleComposer != null && maxPaintingTime > 0)
            {
                float progress = paintingTime / maxPaintingTime;
                GuiElement ctrl = SingleComposer.GetElement("progressfill");
                if (ctrl != null)
                {
                    // The 120 matches the width of the arrow inset, so a finished timer covers it
                    // exactly.
                    ctrl.Bounds.fixedWidth = 120 * progress;
                    ctrl.Bounds.CalcWorldBounds();
                    (ctrl as GuiElementCustomDraw)?.Redraw();
                }
            }
        }

        private void CreateGUI()
        {
            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);

            ElementBounds bgBounds = ElementBounds.Fill
                .WithFixedPadding(GuiStyle.ElementToDialogPadding);
            bgBounds.BothSizing = ElementSizing.FitToChildren;

            // 1. Declare standard dimensions
            double slotSize = GuiElementPassiveItemSlot.unscaledSlotSize;

            // 2. Requirements text at top
            ElementBounds requirementsTextBounds = ElementBounds.Fixed(20, 30, 350, 20);

            // Forty pixels are reserved for the requirements list below its heading.
            ElementBounds requirementsListBounds = ElementBounds.Fixed(20, 50, 350, 40);

            // 3. Stick slots - first row
            ElementBounds stickSlot1Bounds = ElementBounds.Fixed(20, 105, slotSize, slotSize);
            // Slot columns sit at x 20 and 80 and rows at y 105 and 165, so inputs form a
            // two-by-two block with 60 pixels between slot origins.
            ElementBounds stickSlot2Bounds = ElementBounds.Fixed(80, 105, slotSize, slotSize);
            
            // 4. Parchment and Substance slots - second row
            ElementBounds parchmentSlotBounds = ElementBounds.Fixed(20, 165, slotSize, slotSize);
            ElementBounds substanceSlotBounds = ElementBounds.Fixed(80, 165, slotSize, slotSize);
            
            // 5. Arrow (Right side, between input and output)
            ElementBounds arrowBounds = ElementBounds.Fixed(160, 127, 120, 25);
            // Has the same origin and height as the arrow but starts at zero width until Update
            // widens it.
            ElementBounds progressBarBackground = ElementBounds.Fixed(160, 127, 0, 25);
            
            // 6. Progress text above arrow
            ElementBounds progressTextBounds = ElementBounds.Fixed(160, 107, 120, 20);
            
            // 7. Output Slot (Right side, 300+)
            ElementBounds outputSlotBounds = ElementBounds.Fixed(300, 130, slotSize, slotSize);
            // The label sits 20 pixels above the output slot, in the same column.
            ElementBounds masterpieceTextBounds = ElementBounds.Fixed(300, 110, 100, 20);

            bgBounds.WithChildren(
                requirementsListBounds,
                stickSlot1Bounds,
                stickSlot2Bounds,
                parchmentSlotBounds,
                substanceSlotBounds,
                arrowBounds,
                outputSlotBounds
            );

            // Inventory indices 0 and 1 are the stick slots, 2 is parchment, 3 is substance and 4
            // is the output. The custom draw is added after the inset, so the fill is drawn on top
            // of the arrow track.
            SingleComposer = capi.Gui
                .CreateCompo("easel", dialogBounds)
                .AddShadedDialogBG(bgBounds)
                .AddDialogTitleBar("Easel", OnTitleBarClose)
                .BeginChildElements(bgBounds)
                    .AddStaticText("Requirements (any order):", CairoFont.WhiteSmallText().WithWeight(Cairo.FontWeight.Bold), requirementsTextBounds)
                    .AddStaticText("4 Sticks • 1 Parchment • 1 Substance • Lore (8+)", CairoFont.WhiteDetailText(), requirementsListBounds)
                    .AddItemSlotGrid(Inventory, SendInvPacket, 1, new int[] { 0 }, stickSlot1Bounds)
                    .AddItemSlotGrid(Inventory, SendInvPacket, 1, new int[] { 1 }, stickSlot2Bounds)
                    .AddItemSlotGrid(Inventory, SendInvPacket, 1, new int[] { 2 }, parchmentSlotBounds)
                    .AddItemSlotGrid(Inventory, SendInvPacket, 1, new int[] { 3 }, substanceSlotBounds)
                    .AddStaticText("Painting...", CairoFont.WhiteDetailText(), progressTextBounds)
                    .AddInset(arrowBounds, 2, 0.5f)
                    .AddDynamicCustomDraw(progressBarBackground, delegate (Context ctx, ImageSurface composer, ElementBounds bounds) {
                        // This guards against dividing by zero, and the width uses the same
                        // 120-pixel scale as Update.
                        double progress = maxPaintingTime > 0 ? paintingTime / maxPaintingTime : 0;
                        double width = 120 * progress;
                        // The colour is packed and then unpacked into 0–1 channels for Cairo, and
                        // Save and Restore keep it limited to this draw.
                        int color = ColorUtil.ToRgba(255, 150, 180, 220);
                        ctx.Save();
                        ctx.SetSourceRGBA(
                            ColorUtil.ColorR(color) / 255.0,
                            ColorUtil.ColorG(color) / 255.0,
                            ColorUtil.ColorB(color) / 255.0,
                            ColorUtil.ColorA(color) / 255.0
                        );
                        ctx.Rectangle(0, 0, width, bounds.fixedHeight);
                        ctx.Fill();
                        ctx.Restore();
                        }, "progressfill")
                    .AddStaticText("Masterpiece:", CairoFont.WhiteDetailText(), masterpieceTextBounds)
                    .AddItemSlotGrid(Inventory, SendInvPacket, 1, new int[] { 4 }, outputSlotBounds)
                .EndChildElements()
                .Compose(true);
        }

        /// <summary>
        /// Closing from the title bar goes through TryClose, so the normal dialog close handling
        /// runs.
        /// </summary>
        private void OnTitleBarClose()
        {
            TryClose();
        }

        private void SendInvPacket(object packet)
        {
            // The packet is sent to the block entity at this dialog's position, which handles it.
            capi.Network.SendBlockEntityPacket(
                BlockEntityPosition.X, BlockEntityPosition.Y, BlockEntityPosition.Z,
                packet
            );
        }
    }
}
