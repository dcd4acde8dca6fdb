/*
 * Shows a reaction vessel's dialog. A preview text line sits above a row with an input column, a
 * progress arrow and an output column. Progress and preview text are polled from an IVesselState
 * every 100 ms while open, not taken from synced attributes. The constructor opens the inventory
 * and composes once. OnGuiOpened recomposes using the claimed screen position and starts the poll,
 * and OnGuiClosed stops it.
 */
using Cairo;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace IndustrialStory
{
    public class GuiDialogReactionVessel : GuiDialogBlockEntity
    {
        /// <summary>
        /// Inventory ids for the input column; default {0, 1, 2}.
        /// </summary>
        private readonly int[] inputIds;
        /// <summary>
        /// Inventory ids for the output column; default {3, 4, 5}.
        /// </summary>
        private readonly int[] outputIds;
        /// <summary>
        /// Source of progress and preview text; when null, RefreshFromEntity leaves both unchanged.
        /// </summary>
        private readonly IVesselState stateProvider;

        EnumPosFlag screenPos;
        long refreshListenerId;
        /// <summary>
        /// Last polled progress, read by OnArrowDraw to size the fill; 0 draws no fill and 1 fills
        /// 125 arrow units.
        /// </summary>
        float progress;

        public override string ToggleKeyCombinationCode => null;

        public GuiDialogReactionVessel(
            string dialogTitle,
            InventoryBase inventory,
            BlockPos bePos,
            ICoreClientAPI capi,
            IVesselState stateProvider, 
            int[] inputIds = null,
            int[] outputIds = null)
            : base(dialogTitle, inventory, bePos, capi)
        {
            this.stateProvider = stateProvider;
            this.inputIds = inputIds ?? new[] { 0, 1, 2 };
            this.outputIds = outputIds ?? new[] { 3, 4, 5 };

            if (IsDuplicate)
            {
                return;
            }

            // The inventory is opened for the player before the slot grids are composed over it.
            capi.World.Player.InventoryManager.OpenInventory(inventory);
            // At this point screenPos still holds its default value; OnGuiOpened composes again
            // after claiming a real position.
            SetupDialog();
        }

        private void SetupDialog()
        {
            // One slot cell in unscaled units: slot size plus grid padding.
            double slotSize = GuiElementPassiveItemSlot.unscaledSlotSize + GuiElementItemSlotGridBase.unscaledSlotPadding;

            double arrowWidth = slotSize + 6;
            double slotX = 0;
            double arrowX = slotX + arrowWidth;
            double arrowRightEdge = arrowX + 95;
            double slotsRowHeight = 58;
            double inputY = 30;
            // With inputY 30 and row height 58, both slot columns start at y 92, below the preview
            // text.
            double outputY = inputY + slotsRowHeight + 4;

            ElementBounds previewBounds = ElementBounds.Fixed(0, inputY, arrowRightEdge + slotSize, slotsRowHeight);
            ElementBounds inputSlotBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 0, outputY, 1, 3);
            ElementBounds arrowBounds = ElementBounds.Fixed(arrowX, outputY + 10, 130, 90);
            // Each column is laid out as 1 wide by 3 high regardless of the length of the id
            // arrays.
            ElementBounds outputSlotBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, arrowRightEdge, outputY, 1, 3);

            ElementBounds mainBounds = ElementBounds.Fill.WithFixedPadding(GuiStyle.ElementToDialogPadding);
            mainBounds.BothSizing = ElementSizing.FitToChildren;
            mainBounds.WithChildren(previewBounds, inputSlotBounds, arrowBounds, outputSlotBounds);

            ElementBounds bgBounds = ElementStdBounds.AutosizedMainDialog
                .WithFixedAlignmentOffset(IsRight(screenPos) ? -GuiStyle.DialogToScreenPadding : GuiStyle.DialogToScreenPadding, 0.0)
                .WithAlignment(IsRight(screenPos) ? EnumDialogArea.RightMiddle : EnumDialogArea.LeftMiddle);
            if (!capi.Settings.Bool["immersiveMouseMode"])
            {
                bgBounds.fixedOffsetY += (outputY + slotSize * 3 + 65) * YOffsetMul(screenPos);
                // Horizontal offset is the content width plus 10, enlarged by 10%, in the
                // direction given by screenPos.
                bgBounds.fixedOffsetX += (arrowRightEdge + slotSize + 10) * 1.1 * XOffsetMul(screenPos);
            }

            SingleComposer = capi.Gui.CreateCompo("reactionvesselgui-" + BlockEntityPosition, bgBounds)
                .AddShadedDialogBG(mainBounds)
                .AddDialogTitleBar(DialogTitle, OnTitleBarClose)
                .BeginChildElements(mainBounds)
                .AddDynamicText("", CairoFont.WhiteSmallText(), previewBounds, "preview")
                .AddItemSlotGrid(Inventory, SendInvPacket, 1, this.inputIds, inputSlotBounds, "inputslots")
                .AddDynamicCustomDraw(arrowBounds, OnArrowDraw, "arrow")
                .AddItemSlotGrid(Inventory, SendInvPacket, 1, this.outputIds, outputSlotBounds, "outputslots")
                .EndChildElements()
                .Compose();

            // Fill the arrow and preview immediately instead of waiting for the first tick.
            RefreshFromEntity();
        }

        private void OnArrowDraw(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            ctx.Save();
            Matrix m = ctx.Matrix;
            m.Translate(0, GuiElement.scaled(2));
            m.Scale(GuiElement.scaled(0.6), GuiElement.scaled(0.6));
            ctx.Matrix = m;

            capi.Gui.Icons.DrawArrowRight(ctx, 2, true, true);

            // The clip sits inside the 0.6-scaled matrix; only the part of the arrow covered by
            // 125 * progress units receives the orange gradient.
            ctx.Rectangle(GuiElement.scaled(5), 0, GuiElement.scaled(125 * progress), GuiElement.scaled(100));
            ctx.Clip();
            LinearGradient lg = new LinearGradient(0, 0, GuiElement.scaled(200), 0);
            lg.AddColorStop(0, new Color(0.8, 0.5, 0.1, 1));
            lg.AddColorStop(1, new Color(1, 0.75, 0.2, 1));

            ctx.SetSource(lg);
            capi.Gui.Icons.DrawArrowRight(ctx, 0, false, false);
            lg.Dispose();

            ctx.Restore();
        }

        private void OnRefreshTick(float dt)
        {
            RefreshFromEntity();
        }

        private void RefreshFromEntity()
        {
            if (stateProvider == null) return;

            progress = stateProvider.VesselProgress;

            // Null-conditional because the tick can run while no composer or element exists.
            SingleComposer?.GetCustomDraw("arrow")?.Redraw();
            SingleComposer?.GetDynamicText("preview")?.SetNewText(stateProvider.VesselPreviewOutput);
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
            // Polls the vessel every 100 ms; the id is kept so OnGuiClosed can unregister it.
            refreshListenerId = capi.Event.RegisterGameTickListener(OnRefreshTick, 100);
        }

        public override void OnGuiClosed()
        {
            capi.Event.UnregisterGameTickListener(refreshListenerId);

            SingleComposer.GetSlotGrid("inputslots")?.OnGuiClosed(capi);
            SingleComposer.GetSlotGrid("outputslots")?.OnGuiClosed(capi);
            base.OnGuiClosed();
            FreePos("smallblockgui", screenPos);
        }
    }
}
