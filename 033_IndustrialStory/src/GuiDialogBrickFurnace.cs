/*
 * Shows a furnace block entity's dialog, built from a synced attribute tree and the entity's
 * inventory. Opening the dialog subscribes to slot changes, claims a free screen position and
 * composes the layout. Each slot change queues a rebuild on the main thread. The rebuild only
 * refreshes the output text if the cooking-container flag is unchanged, and otherwise recomposes
 * everything. Attribute changes update the two temperature labels and redraw the fuel flame and
 * progress arrow at most twice a second. Closing unsubscribes, closes every slot grid and frees
 * the screen position.
 */
using System;
using System.Text;
using Cairo;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace IndustrialStory
{
    public class GuiDialogBrickFurnace : GuiDialogBlockEntity
    {
        /// <summary>
        /// Flag the current layout was composed with; a change forces a full recompose, because the
        /// ingredient grid is only added under AddIf.
        /// </summary>
        bool haveCookingContainer;
        /// <summary>
        /// Output text last pushed into the "outputText" element.
        /// </summary>
        private string currentOutputText;

        protected override double FloatyDialogPosition => 0.6;
        protected override double FloatyDialogAlign => 0.8;
        public override double DrawOrder => 0.2;

        /// <summary>
        /// Shared by SetupDialog and OnBgDraw; the draw callback takes its vertical origin from
        /// this grid's bottom edge, so SetupDialog assigns it before Compose.
        /// </summary>
        ElementBounds cookingSlotsSlotBounds;

        /// <summary>
        /// Timestamp of the last symbol redraw, used to throttle redraws from attribute changes to
        /// one per 500 ms.
        /// </summary>
        long lastRedrawMs;

        /// <summary>
        /// Screen slot claimed in OnGuiOpened; SetupDialog reads it to choose the left or right
        /// alignment and the offset direction.
        /// </summary>
        EnumPosFlag screenPos;

        public GuiDialogBrickFurnace(string dlgTitle, InventoryBase Inventory, BlockPos bePos, SyncedTreeAttribute tree, ICoreClientAPI capi) : base(dlgTitle, Inventory, bePos, capi)
        {
            // A duplicate instance leaves before registering the tree listener and setting
            // Attributes.
            if (IsDuplicate)
            {
                return;
            }

            // The listener stays registered on the tree, so OnAttributesModified checks IsOpened
            // itself.
            tree.OnModified.Add(new TreeModifiedListener { listener = new System.Action(OnAttributesModified) });
            Attributes = tree;
        }

        private void OnInventorySlotModified(int slotid)
        {
            // Deferred to the main thread under a named task code, because the rebuild touches the
            // composer.
            capi.Event.EnqueueMainThreadTask(SetupDialog, "setupbrickfurnacedlg");
        }

        private void SetupDialog()
        {
            // The hovered slot is remembered only if it belongs to this inventory; after a full
            // rebuild a synthetic mouse move restores the hover state.
            ItemSlot hoveredSlot = capi.World.Player.InventoryManager.CurrentHoveredSlot;
            if (hoveredSlot != null)
            {
                if (hoveredSlot.Inventory?.InventoryID != Inventory?.InventoryID)
                {
                    hoveredSlot = null;
                }
            }

            var outputText = Attributes.GetString("outputText", "");
            var haveCookingContainer = Attributes.GetInt("haveCookingContainer", 0) > 0;

            // Fast path: same container state and an existing composer, so only the text and
            // symbols are refreshed.
            if (this.haveCookingContainer == haveCookingContainer && SingleComposer != null)
            {
                GuiElementDynamicText text = SingleComposer.GetDynamicText("outputText");
                // Reset to 14 first, because an earlier long text may have shrunk the font to 12.
                text.Font.WithFontSize(14);
                text.SetNewText(outputText);

                SingleComposer.GetCustomDraw("symbolDrawer").Redraw();

                this.haveCookingContainer = haveCookingContainer;
                currentOutputText = outputText;

                text.Bounds.fixedOffsetY = 0;
                if (text.QuantityTextLines > 2)
                {
                    // More than two lines shifts the text up by 0.65 of a line height in unscaled
                    // units and drops to size 12; e.g. an 18 px line at GUIScale 1 gives an offset
                    // of -11.7.
                    text.Bounds.fixedOffsetY = -text.Font.GetFontExtents().Height / RuntimeEnv.GUIScale * 0.65;
                    text.Font.WithFontSize(12);
                    text.RecomposeText();
                }

                text.Bounds.CalcWorldBounds();
                return;
            }

            this.haveCookingContainer = haveCookingContainer;
            currentOutputText = outputText;

            // Rows are quantityCookingSlots / 4 in integer division with four columns: the default
            // 4 gives one row, and 8 gives two.
            int quantityCookingSlots = Attributes.GetInt("quantityCookingSlots", 4);

            ElementBounds slotsSizing = ElementBounds.Fixed(0, 0, 210, 250);
            cookingSlotsSlotBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 0, 75, 4, quantityCookingSlots / 4);
            // Adds a 10-unit gap under the ingredient grid, which everything below is placed
            // against.
            cookingSlotsSlotBounds.fixedHeight += 10;

            // The bounds are computed even when there is no container, so the lower slots keep the
            // same position either way.
            double slotTop = cookingSlotsSlotBounds.fixedHeight + cookingSlotsSlotBounds.fixedY;
            ElementBounds fuelSlotBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 0, slotTop, 1, 1);
            // The left column holds slot 1 at slotTop and slot 0 at 110 below it. The right column
            // at x 153 stacks slots 2, 7 and 8 at 55-unit steps.
            ElementBounds fuelTempBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 0, 110 + slotTop, 1, 1);

            ElementBounds outputSlotBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 153, slotTop, 1, 1);
            ElementBounds outputSlotBounds2 = ElementStdBounds.SlotGrid(EnumDialogArea.None, 153, slotTop + 55, 1, 1);
            ElementBounds ashSlotBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 153, slotTop + 110, 1, 1);

            ElementBounds mainBounds = ElementBounds.Fill.WithFixedPadding(GuiStyle.ElementToDialogPadding);
            mainBounds.BothSizing = ElementSizing.FitToChildren;
            mainBounds.WithChildren(slotsSizing);

            ElementBounds bgBounds = ElementStdBounds.AutosizedMainDialog
                .WithFixedAlignmentOffset(IsRight(screenPos) ? -GuiStyle.DialogToScreenPadding : GuiStyle.DialogToScreenPadding, 0.0)
                .WithAlignment(IsRight(screenPos) ? EnumDialogArea.RightMiddle : EnumDialogArea.LeftMiddle);

            if (!capi.Settings.Bool["immersiveMouseMode"])
            {
                // Without immersive mouse mode the dialog is pushed away from the center by its
                // own size in the direction given by screenPos. It moves 25 units further
                // vertically when the ingredient grid is shown.
                bgBounds.fixedOffsetY += (slotsSizing.fixedHeight + 65 + (haveCookingContainer ? 25 : 0)) * YOffsetMul(screenPos);
                bgBounds.fixedOffsetX += (slotsSizing.fixedWidth + 10) * XOffsetMul(screenPos);
            }

            int[] cookingSlotIds = new int[quantityCookingSlots];
            // Cooking slots start at inventory id 3, after the single slots 0–2. With the default
            // 4 they take ids 3–6, just below output slot 7 and slot 8.
            for (int i = 0; i < quantityCookingSlots; i++)
            {
                cookingSlotIds[i] = 3 + i;
            }

            // The composer key includes the block position, so each furnace gets its own composer.
            SingleComposer = capi.Gui.CreateCompo("blockentitybrickfurnace" + BlockEntityPosition, bgBounds)
                .AddShadedDialogBG(mainBounds)
                .AddDialogTitleBar(DialogTitle, OnTitleBarClose)
                .BeginChildElements(mainBounds)
                .AddDynamicCustomDraw(slotsSizing, OnBgDraw, "symbolDrawer")
                .AddDynamicText("", CairoFont.WhiteDetailText(), ElementBounds.Fixed(0, 30, 210, 45), "outputText")
                .AddIf(haveCookingContainer)
                .AddItemSlotGrid(Inventory, SendInvPacket, 4, cookingSlotIds, cookingSlotsSlotBounds, "ingredientSlots")
                .EndIf()
                .AddItemSlotGrid(Inventory, SendInvPacket, 1, new int[] { 0 }, fuelTempBounds, "fuelslot")
                .AddDynamicText("", CairoFont.WhiteDetailText(), fuelTempBounds.RightCopy(17, 16, 0, 0).WithFixedSize(60, 30), "fueltemp")
                .AddItemSlotGrid(Inventory, SendInvPacket, 1, new int[] { 1 }, fuelSlotBounds, "oreslot")
                .AddDynamicText("", CairoFont.WhiteDetailText(), fuelSlotBounds.RightCopy(23, 16, 0, 0).WithFixedSize(60, 30), "oretemp")
                .AddItemSlotGrid(Inventory, SendInvPacket, 1, new int[] { 2 }, outputSlotBounds, "outputslot")
                .AddItemSlotGrid(Inventory, SendInvPacket, 1, new int[] { 7 }, outputSlotBounds2, "outputslot2")
                .AddItemSlotGrid(Inventory, SendInvPacket, 1, new int[] { 8 }, ashSlotBounds, "ashslot")
                .EndChildElements()
                .Compose();

            // Reset the redraw throttle, since the symbols were just drawn by Compose.
            lastRedrawMs = capi.ElapsedMilliseconds;
            if (hoveredSlot != null)
            {
                // A fake mouse move at the current cursor lets the new slot grids pick up the
                // hover that existed before the rebuild.
                SingleComposer.OnMouseMove(new MouseEvent(capi.Input.MouseX, capi.Input.MouseY));
            }

            GuiElementDynamicText outputTextElem = SingleComposer.GetDynamicText("outputText");
            outputTextElem.SetNewText(currentOutputText);
            outputTextElem.Bounds.fixedOffsetY = 0;
            // This is the same overflow handling as the fast path; the element here was just
            // created with its initial font.
            if (outputTextElem.QuantityTextLines > 2)
            {
                outputTextElem.Bounds.fixedOffsetY = -outputTextElem.Font.GetFontExtents().Height / RuntimeEnv.GUIScale * 0.65;
                outputTextElem.Font.WithFontSize(12);
                outputTextElem.RecomposeText();
            }

            outputTextElem.Bounds.CalcWorldBounds();
        }

        private void OnAttributesModified()
        {
            if (!IsOpened())
            {
                return;
            }

            float temp = Attributes.GetFloat("furnaceTemperature", 0);
            float oreTemp = Attributes.GetFloat("oreTemperature", 0);

            // The "#" format rounds to an integer and gives an empty string for 0, so the "°C"
            // suffix is only added to non-empty text.
            string tempString = temp.ToString("#");
            string oreTempString = oreTemp.ToString("#");

            tempString += (tempString.Length > 0 ? "°C" : "");
            oreTempString += (oreTempString.Length > 0 ? "°C" : "");

            // Values above 0 and up to 20 read "Cold": 0 stays blank, 15.4 shows Cold, and 850.6
            // shows 851°C.
            if (temp > 0 && temp <= 20) tempString = Lang.Get("Cold");
            if (oreTemp > 0 && oreTemp <= 20) oreTempString = Lang.Get("Cold");

            SingleComposer.GetDynamicText("fueltemp").SetNewText(tempString);
            SingleComposer.GetDynamicText("oretemp").SetNewText(oreTempString);

            // Important to update the fuel and progress bars
            if (capi.ElapsedMilliseconds - lastRedrawMs > 500)
            {
                SingleComposer?.GetCustomDraw("symbolDrawer").Redraw();
                lastRedrawMs = capi.ElapsedMilliseconds;
            }
        }

        private void OnBgDraw(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            // Same vertical origin as slotTop in SetupDialog, so the symbols line up with the
            // slots.
            double top = cookingSlotsSlotBounds.fixedHeight + cookingSlotsSlotBounds.fixedY;


            // === 1. Fire icon - first step === 
            {
                ctx.Save();
                Matrix m = ctx.Matrix;
                m.Translate(GuiElement.scaled(5), GuiElement.scaled(53 + top));
                // Drawing below uses flame-icon units at quarter scale, so the clip rectangle's
                // 210/200 sizes are in those units.
                m.Scale(GuiElement.scaled(0.25), GuiElement.scaled(0.25));
                ctx.Matrix = m;

                capi.Gui.Icons.DrawFlame(ctx, 3, true, true);

                double progress = Attributes.GetFloat("fuelBurnTime") / Attributes.GetFloat("maxFuelBurnTime", 1);
                // The fill rises from the bottom. At progress 0.25 the clip starts at y 157.5 and
                // is 52.5 high, and at progress 1 it covers the full 210.
                double width = (210 - 210 * progress);
                ctx.Rectangle(0, width, 200, 210 - width);
                ctx.Clip();


                // The gradient runs from yellow at the bottom (y 250) to red at the top.
                var lg2 = new LinearGradient(0, GuiElement.scaled(250), 0, 0);
                lg2.AddColorStop(0, new Color(1, 1, 0, 1));
                lg2.AddColorStop(1, new Color(1, 0, 0, 1));

                ctx.SetSource(lg2);
                capi.Gui.Icons.DrawFlame(ctx, 0, false, false);
                lg2.Dispose();

                ctx.Restore();
            }

            // === 2. Progress arrow using DrawArrowRight ===
            {
                ctx.Save();
                Matrix m = ctx.Matrix;
                // This is placed 63 units right of the origin and just below the ingredient grid,
                // at 0.6 scale.
                m.Translate(GuiElement.scaled(63), GuiElement.scaled(top + 2));
                m.Scale(GuiElement.scaled(0.6), GuiElement.scaled(0.6));
                ctx.Matrix = m;

                // Background arrow
                capi.Gui.Icons.DrawArrowRight(ctx, 2, true, true);

                // The arrow fill is the cooking time divided by maxCookTime, which defaults to 1
                // when the attribute is absent.
                double progress = Attributes.GetFloat("inputStackCookingTime") / Attributes.GetFloat("maxCookTime", 1);

                // Foreground arrow, cropped
                ctx.Rectangle(5, 0, 125 * progress, 100);
                ctx.Clip();

                LinearGradient lg2 = new LinearGradient(0, 0, 200, 0);
                lg2.AddColorStop(0, new Color(0, 0.4, 0, 1));
                lg2.AddColorStop(1, new Color(0.2, 0.6, 0.2, 1));

                ctx.SetSource(lg2);

                capi.Gui.Icons.DrawArrowRight(ctx, 0, false, false);
                lg2.Dispose();

                ctx.Restore();
            }
        }

        private void SendInvPacket(object packet)
        {
            // Slot interaction packets go to the server addressed by the block entity's
            // coordinates.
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
            // The screen position must be claimed before SetupDialog, which reads screenPos for
            // alignment.
            screenPos = GetFreePos("smallblockgui");
            OccupyPos("smallblockgui", screenPos);
            SetupDialog();
        }

        /// <summary>
        /// Undoes OnGuiOpened: unsubscribes, closes each grid, then frees the claimed position
        /// after the base close.
        /// </summary>
        public override void OnGuiClosed()
        {
            Inventory.SlotModified -= OnInventorySlotModified;

            SingleComposer.GetSlotGrid("fuelslot").OnGuiClosed(capi);
            SingleComposer.GetSlotGrid("oreslot").OnGuiClosed(capi);
            SingleComposer.GetSlotGrid("outputslot").OnGuiClosed(capi);
            SingleComposer.GetSlotGrid("outputslot2").OnGuiClosed(capi);
            SingleComposer.GetSlotGrid("ashslot").OnGuiClosed(capi);
            // Null-conditional because this grid only exists when the container flag was set at
            // compose time.
            SingleComposer.GetSlotGrid("ingredientSlots")?.OnGuiClosed(capi);
            base.OnGuiClosed();
            FreePos("smallblockgui", screenPos);
        }
    }
}
