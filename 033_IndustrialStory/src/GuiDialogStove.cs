/*
 * Shows a stove's single fuel slot (inventory slot 0), a flame icon filled in proportion to the
 * remaining burn time, and a temperature readout. The temperature and burn values come from a
 * synced tree attribute that the constructor subscribes to. A change there refreshes the text and
 * redraws the flame. A change to any inventory slot instead rebuilds the whole composer on the
 * main thread. Opening subscribes to slot changes, reserves a free "smallblockgui" screen side and
 * then composes. Closing undoes these steps in reverse.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace IndustrialStory
{
    public class GuiDialogStove : GuiDialogBlockEntity
    {
        private GuiDialog.EnumPosFlag screenPos;

        protected override double FloatyDialogPosition => 0.6;

        protected override double FloatyDialogAlign => 0.8;

        public override double DrawOrder
        {
            get { return 0.2; }
        }

        public GuiDialogStove(string dlgTitle, InventoryBase inventory, BlockPos bePos, SyncedTreeAttribute tree, ICoreClientAPI capi)
            : base(dlgTitle, inventory, bePos, capi)
        {
            // For a duplicate dialog the constructor returns before subscribing, so this instance
            // never receives attribute updates and Attributes stays unassigned.
            if (IsDuplicate) return;

            tree.OnModified.Add(new TreeModifiedListener { listener = OnAttributesModified });
            Attributes = tree;
        }

        private void OnInventorySlotModified(int slotid)
        {
            // The rebuild is queued as a main-thread task under the code "setupstovedlg" instead
            // of being composed inside the slot event.
            capi.Event.EnqueueMainThreadTask(SetupDialog, "setupstovedlg");
        }

        private void SetupDialog()
        {
            ItemSlot hoveredSlot = capi.World.Player.InventoryManager.CurrentHoveredSlot;
            // The hovered slot is kept only if it belongs to this dialog's inventory. It is only
            // used to decide whether to replay the mouse position after recomposing.
            if (hoveredSlot != null && hoveredSlot.Inventory?.InventoryID != Inventory?.InventoryID)
            {
                hoveredSlot = null;
            }

            ElementBounds flameBounds = ElementBounds.Fixed(8, 30, 40, 60);
            ElementBounds fuelSlotBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 55.0, 34.0, 1, 1);
            ElementBounds textBounds = fuelSlotBounds.RightCopy(20, 16).WithFixedSize(90, 30);

            ElementBounds containerBounds = ElementBounds.Fill.WithFixedPadding(GuiStyle.ElementToDialogPadding);
            containerBounds.BothSizing = ElementSizing.FitToChildren;
            containerBounds.WithChildren(flameBounds, fuelSlotBounds, textBounds);

            // The dialog is pinned to whichever screen edge screenPos names and pushed inward by
            // DialogToScreenPadding, which is why the offset is negative on the right edge.
            // OnGuiOpened must set screenPos before this runs.
            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog.WithFixedAlignmentOffset(IsRight(screenPos) ? -GuiStyle.DialogToScreenPadding : GuiStyle.DialogToScreenPadding, 0.0).WithAlignment((!IsRight(screenPos)) ? EnumDialogArea.LeftFixed : EnumDialogArea.RightFixed);

            // The composer key includes the block position, so stoves at different positions get
            // distinct composers.
            SingleComposer = capi.Gui.CreateCompo("stovedlg" + BlockEntityPosition, dialogBounds)
                .AddShadedDialogBG(containerBounds)
                .AddDialogTitleBar(DialogTitle, OnTitleBarClose)
                .BeginChildElements(containerBounds)
                .AddDynamicCustomDraw(flameBounds, OnFlameDraw, "flameDrawer")
                .AddItemSlotGrid(Inventory, SendInvPacket, 1, new int[] { 0 }, fuelSlotBounds, "fuelSlot")
                .AddDynamicText("", CairoFont.WhiteDetailText(), textBounds, "temp")
                .EndChildElements()
                .Compose(true);

            if (hoveredSlot != null)
            {
                // Replaying a mouse move at the current cursor restores hover state on the freshly
                // composed slot grid.
                SingleComposer.OnMouseMove(new MouseEvent(capi.Input.MouseX, capi.Input.MouseY));
            }

            UpdateTemperatureText();
        }

        private void OnAttributesModified()
        {
            if (!IsOpened()) return;
            UpdateTemperatureText();
            SingleComposer?.GetCustomDraw("flameDrawer")?.Redraw();

        }

        private void UpdateTemperatureText()
        {
            // At or below 20 the localized "Cold" is shown. Above 20 the "#" format rounds to a
            // whole number, so 153.6 becomes "154°C".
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
        }

                private void OnFlameDraw(Cairo.Context ctx, Cairo.ImageSurface surface, ElementBounds currentBounds)
        {
            // The burn fraction is fuelBurnTime / maxFuelBurnTime, so 30 / 120 gives 0.25. A
            // maximum of 0 or less yields 0, which avoids a division by zero.
            float maxBurnTime = Attributes.GetFloat("maxFuelBurnTime", 1f);
            float burnTime = maxBurnTime > 0 ? Attributes.GetFloat("fuelBurnTime", 0f) / maxBurnTime : 0f;

                    ctx.Save();
            Cairo.Matrix m = ctx.Matrix;
            // Everything below is drawn at 0.2 of the icon's own coordinates. The first DrawFlame
            // call draws the full flame in its default style.
            m.Scale(GuiElement.scaled(0.2), GuiElement.scaled(0.2));
            ctx.Matrix = m;
            capi.Gui.Icons.DrawFlame(ctx, 3, true, true);
            
            // The clip keeps only the bottom part of the 210-unit-high icon. At 0.25, flameHeight
            // is 157.5 and the clip is 52.5 high. At 1 the whole flame shows, and at 0 the clip
            // has zero height, so nothing is filled.
            double flameHeight = 210 - 210 * burnTime;

            ctx.Rectangle(0, flameHeight, 200, 210 - flameHeight);
            ctx.Clip();

            // The gradient runs from y = scaled(250) up to 0, so colour stop 0 (yellow) lies at
            // the bottom.
            Cairo.LinearGradient gradient = new Cairo.LinearGradient(0, GuiElement.scaled(250), 0, 0);
            gradient.AddColorStop(0, new Cairo.Color(1, 1, 0, 1)); // Yellow at the bottom
            gradient.AddColorStop(1, new Cairo.Color(1, 0, 0, 1)); // Red at the top

            ctx.SetSource(gradient);
            capi.Gui.Icons.DrawFlame(ctx, 0, false, false);
            gradient.Dispose();

                    // Restore drops the scale and the clip so they do not leak into later drawing
                    // on this context.
                    ctx.Restore();
            }

        private void SendInvPacket(object packet)
        {
            // Slot interactions are forwarded as packets to the block entity at this dialog's
            // position.
            capi.Network.SendBlockEntityPacket(BlockEntityPosition.X, BlockEntityPosition.Y, BlockEntityPosition.Z, packet);
        }

        private void OnTitleBarClose()
        {
            TryClose();
        }

        public override void OnGuiOpened()
        {
            base.OnGuiOpened();

            // This handler is paired with the removal in OnGuiClosed, so a closed dialog stops
            // rebuilding itself.
            Inventory.SlotModified += OnInventorySlotModified;

            // GetFreePos picks an unused side and OccupyPos reserves it. FreePos in OnGuiClosed
            // releases it again.
            screenPos = GetFreePos("smallblockgui");
            OccupyPos("smallblockgui", screenPos);

            SetupDialog();
        }

        public override void OnGuiClosed()
        {
            Inventory.SlotModified -= OnInventorySlotModified;

            SingleComposer.GetSlotGrid("fuelSlot")?.OnGuiClosed(capi);

            base.OnGuiClosed();
            FreePos("smallblockgui", screenPos);
        }
    }
}
