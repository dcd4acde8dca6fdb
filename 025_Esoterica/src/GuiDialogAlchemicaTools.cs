/*
 * Client dialog for a three-slot block inventory: two input slots on the left, an output slot on
 * the right, and a progress bar between them that fills as the block's timer advances. The
 * constructor builds the layout once. Update then stores the current and maximum time and resizes
 * and redraws the bar. Slot actions taken in the dialog are sent to the block entity at the
 * dialog's position through SendInvPacket.
 */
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
    public class GuiDialogAlchemicaTools : GuiDialogBlockEntity
    {
        /// <summary>
        /// Current and total time are kept here for the progress-bar draw callback, which reads
        /// them on every redraw.
        /// </summary>
        private float alchemyTime;
        private float maxAlchemyTime;

        public GuiDialogAlchemicaTools(string dialogTitle, InventoryBase inventory, BlockPos blockEntityPos, ICoreClientAPI capi)
            : base(dialogTitle, inventory, blockEntityPos, capi)
        {
            CreateGUI();
        }

        /// <summary>
        /// Resizes the fill element and redraws it using the new ratio. For example, 3 of 12 gives
        /// 0.25, so the fill covers 25 of the 100-pixel track. With a maximum of 0 or less, the
        /// fields are still stored but the bar is left as it was.
        /// </summary>
        public void Update(float alchemyTime, float maxAlchemyTime)
        {
            this.alchemyTime = alchemyTime;
            this.maxAlchemyTime = maxAlchemyTime;

            if (SingleComposer != null && maxAlchemyTime > 0)
            {
                float progress = alchemyTime / maxAlchemyTime;
                GuiElement ctrl = SingleComposer.GetElement("progressfill");
                if (ctrl != null)
                {
                    // The 100 matches the width of the arrow inset the bar sits on.
                    // CalcWorldBounds recomputes the screen bounds before Redraw uses them.
                    ctrl.Bounds.fixedWidth = 100 * progress;
                    ctrl.Bounds.CalcWorldBounds();
                    (ctrl as GuiElementCustomDraw)?.Redraw();
                }
            }
        }

        private void CreateGUI()
        {
            // The whole dialog sizes itself to its content and is centred on screen.
            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);

            ElementBounds bgBounds = ElementBounds.Fill
                .WithFixedPadding(GuiStyle.ElementToDialogPadding);
            // The background grows to fit its child bounds, with the standard dialog padding
            // around them.
            bgBounds.BothSizing = ElementSizing.FitToChildren;

            // 1. Declare standard dimensions
            double slotSize = GuiElementPassiveItemSlot.unscaledSlotSize;

            // 2. Slot 0 is Top-Left
            ElementBounds saltSlotBounds = ElementBounds.Fixed(20, 50, slotSize, slotSize);

            // 3. Slot 1 is Bottom-Left
            ElementBounds otherSlotBounds = ElementBounds.Fixed(20, 105, slotSize, slotSize);

            // 4. Arrow (90-190 width)
            ElementBounds arrowBounds = ElementBounds.Fixed(90, 75, 100, 20);

            // The fill starts at the arrow's origin with zero width, and Update widens it as
            // progress rises.
            ElementBounds progressBarBackground = ElementBounds.Fixed(90, 75, 0, 20);

            // 5. Output Slot (Right side, 210+)
            ElementBounds outputSlotBounds = ElementBounds.Fixed(210, 77, slotSize, slotSize);

            ElementBounds titleBounds = ElementBounds.Fixed(20, 30, 100, 20);

            ElementBounds substanceTextBounds = ElementBounds.Fixed(90, 57, 100, 18);

            ElementBounds substanceSlotBounds = ElementBounds.Fixed(210, 57, 100, 20);

            bgBounds.WithChildren(
                saltSlotBounds,
                otherSlotBounds,
                arrowBounds,
                outputSlotBounds
            );

            // Inventory slots 0, 1 and 2 map to the top input, the bottom input and the output.
            // Each grid is one column wide and reports slot actions to SendInvPacket.
            SingleComposer = capi.Gui
                .CreateCompo("alchemicatools", dialogBounds)
                .AddShadedDialogBG(bgBounds)
                .AddDialogTitleBar("Ithastry Tools", OnTitleBarClose)
                .BeginChildElements(bgBounds)
                    .AddStaticText("Salts", CairoFont.WhiteDetailText(), titleBounds)
                    .AddItemSlotGrid(Inventory, SendInvPacket, 1, new int[] { 0 }, saltSlotBounds)
                    .AddItemSlotGrid(Inventory, SendInvPacket, 1, new int[] { 1 }, otherSlotBounds)
                    .AddStaticText("Sublimating...", CairoFont.WhiteDetailText(), substanceTextBounds)
                    .AddInset(arrowBounds, 2, 0.5f)
                    .AddDynamicCustomDraw(progressBarBackground, delegate (Context ctx, ImageSurface composer, ElementBounds bounds) {
                        // This guards against dividing by zero: with no maximum, the fill has zero
                        // width.
                        double progress = maxAlchemyTime > 0 ? alchemyTime / maxAlchemyTime : 0;
                        double width = 100 * progress;
                        // A fixed colour is packed into an int, then split back into 0–1 channels
                        // because Cairo takes doubles.
                        int color = ColorUtil.ToRgba(255, 180, 220, 150);
                        // Save and Restore keep the colour change from affecting later drawing on
                        // the same context.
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
                    .AddStaticText("Substance:", CairoFont.WhiteDetailText(), substanceSlotBounds)
                    .AddItemSlotGrid(Inventory, SendInvPacket, 1, new int[] { 2 }, outputSlotBounds)
                .EndChildElements()
                .Compose(true);
        }

        private void OnTitleBarClose()
        {
            TryClose();
        }

        /// <summary>
        /// Slot-grid actions come through here and are sent as a packet to the block entity at this
        /// dialog's position, which applies them.
        /// </summary>
        private void SendInvPacket(object packet)
        {
            capi.Network.SendBlockEntityPacket(
                BlockEntityPosition.X, BlockEntityPosition.Y, BlockEntityPosition.Z,
                packet
            );
        }
    }
}
