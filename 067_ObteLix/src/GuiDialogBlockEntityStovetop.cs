/*
 * Builds the client dialog for a stovetop inventory and keeps it in step with slot changes and
 * progress pushed in from outside. Whenever the vessel, output or ingredient slots change, the
 * dialog is rebuilt from scratch. It uses a small layout with just the vessel slot and temperature
 * when no cooking container is in slot 1 or 2, and a full layout with ingredients, output,
 * progress and text otherwise. The Update methods write into named elements of whichever layout is
 * current, and each does nothing when its element is missing. The event handler added in the
 * constructor is removed in Dispose.
 */
using System;
using Cairo;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace ObteLix
{
    public class GuiDialogBlockEntityStovetop : GuiDialogBlockEntity
    {
        private readonly InventoryBase inventory;
        /// <summary>
        /// Fraction from 0 to 1, last value drawn into the progress arrow; kept so that redraws
        /// happen only on visible change.
        /// </summary>
        private float cookingProgressValue = 0f;

        const int Pad = 15;
        const int ContentY = 35;
        const int SlotSize = 48;
        const int GridCols = 2;
        const int GridRows = 2;
        const int GridW = 102;
        const int GridH = 102;
        const int Gap = 10;
        const int ArrowW = 40; // width reserved for the arrow widget

        public GuiDialogBlockEntityStovetop(
            string dialogTitle,
            InventoryBase inventory,
            BlockPos blockEntityPos,
            ICoreClientAPI capi)
            : base(dialogTitle, inventory, blockEntityPos, capi)
        {
            this.inventory = inventory;
            // Subscribed before the first compose so that any later slot change rebuilds the
            // layout.
            inventory.SlotModified += OnSlotModified;
            ComposeDialog();
        }

        private void OnSlotModified(int slotId)
        {
            // Slot 1 holds the vessel, slot 2 the output and slots 3 to 6 the ingredients. Changes
            // to any other slot id leave the layout as it is.
            if (slotId >= 1 && slotId <= 6) // recalc on vessel + ingredient changes
            {
                ComposeDialog();
            }
        }

        /// <summary>
        /// Checks both the vessel slot and the output slot, so a finished cooked container in the
        /// output still keeps the full layout.
        /// </summary>
        private bool HasCookingContainer()
        {
            return inventory[1]?.Itemstack?.Collectible is BlockCookingContainer
                || inventory[1]?.Itemstack?.Collectible is BlockCookedContainer
                || inventory[2]?.Itemstack?.Collectible is BlockCookedContainer
                || inventory[2]?.Itemstack?.Collectible is BlockCookingContainer
                || inventory[1]?.Itemstack?.Collectible is IInFirepitRendererSupplier
                || inventory[2]?.Itemstack?.Collectible is IInFirepitRendererSupplier;
        }

        /// <summary>
        /// Each compose replaces SingleComposer under a key that includes the block position, so
        /// elements found by name always belong to the layout last built.
        /// </summary>
        private void ComposeDialog()
        {
            if (HasCookingContainer())
                ComposePotLayout();
            else
                ComposeEmptyLayout();
        }

        /// <summary>
        /// Fixed 180 by 130 background. The vessel slot sits at (66, 40) and the temperature line
        /// at y 98, because slotX (40) and circleX (98) are passed as y values.
        /// </summary>
        private void ComposeEmptyLayout()
        {
            int leftX = 66;
            int slotX = ArrowW;
            int circleX = slotX + SlotSize + Gap;

            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog
                .WithAlignment(EnumDialogArea.CenterMiddle);

            ElementBounds bgBounds = ElementBounds.Fixed(0, 0, 180, 130);

            SingleComposer = capi.Gui
                .CreateCompo($"obtelix-stovetop-{BlockEntityPosition}", dialogBounds)
                .AddShadedDialogBG(bgBounds)
                .AddDialogTitleBar(DialogTitle, OnTitleBarClose)
                .AddItemSlotGrid(inventory, SendPacket, 1,
                    new[] { 1 },
                    ElementStdBounds.Slot(leftX, slotX),
                    "cookingpot")
                .AddDynamicText("", CairoFont.WhiteDetailText(),
                    ElementBounds.Fixed(Pad, circleX, 150, 20), "temperature")
                .Compose();
        }

        /// <summary>
        /// Worked positions: centerX = 15 + 48 + 10 = 73 and rightX = 73 + 102 + 4 + 40 + 4 = 223.
        /// Down the page, tempY = 160, recipeY = 178, timeY = 194 and bgH = 224, while bgW = 223 +
        /// 48 + 15 = 286.
        /// </summary>
        private void ComposePotLayout()
        {
            int leftX     = Pad;
            int centerX   = leftX + SlotSize + Gap;
            int rightX    = centerX + GridW + 4 + ArrowW + 4;

            int leftTopY   = 62;
            int rightTopY  = leftTopY;
            int progressY  = 145;
            int tempY      = progressY + Gap + 5;
            int recipeY    = tempY + 18;
            int timeY      = recipeY + 16;
            int bgH        = timeY + 20 + Gap;
            int bgW        = rightX + SlotSize + Pad;

            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog
                .WithAlignment(EnumDialogArea.CenterMiddle);

            ElementBounds bgBounds = ElementBounds.Fixed(0, 0, bgW, bgH);

            
            // The custom draw is added before the slot grids so that the arrow lies on the
            // background beneath them.
            SingleComposer = capi.Gui
                .CreateCompo($"obtelix-stovetop-{BlockEntityPosition}", dialogBounds)
                .AddShadedDialogBG(bgBounds)
                .AddDialogTitleBar(DialogTitle, OnTitleBarClose)

                .AddDynamicCustomDraw(ElementBounds.Fixed(0, 0, bgW, bgH),
                    OnBgDraw, "symbolDrawer")

                .AddItemSlotGrid(inventory, SendPacket, 1,
                    new[] { 1 },
                    ElementStdBounds.Slot(leftX, leftTopY),
                    "cookingpot")
                .AddItemSlotGrid(inventory, SendPacket, 2,
                    new[] { 3, 4, 5, 6 },
                    ElementStdBounds.SlotGrid(EnumDialogArea.None, centerX, ContentY, GridCols, GridRows),
                    "cooking")
                .AddItemSlotGrid(inventory, SendPacket, 1,
                    new[] { 2 },
                    ElementStdBounds.Slot(rightX, rightTopY),
                    "output")

                .AddStatbar(
                    ElementBounds.Fixed(Pad, progressY, bgW - Pad * 2, 10),
                    new[] { 0.2, 0.72, 0.2, 1.0 },
                    "cookingprogress")
                .AddDynamicText("", CairoFont.WhiteDetailText(),
                    ElementBounds.Fixed(Pad, tempY, bgW - Pad * 2, 20), "temperature")
                .AddDynamicText("", CairoFont.WhiteSmallText().WithFontSize(12),
                    ElementBounds.Fixed(Pad, recipeY, bgW - Pad * 2, 20), "recipeName")
                .AddDynamicText("", CairoFont.WhiteSmallText().WithFontSize(12),
                    ElementBounds.Fixed(Pad, timeY, bgW - Pad * 2, 20), "cookingTime")

                .Compose();

            
            // Starts the bar empty on a 0 to 100 scale, matching the percent that
            // UpdateCookingProgress writes.
            SingleComposer.GetStatbar("cookingprogress")?.SetValues(0f, 0f, 100f);
        }

        /// <summary>
        /// Draws an empty arrow in the gap between the ingredient grid and the output slot, then,
        /// if there is progress, a green-filled arrow clipped from the left. Save and Restore keep
        /// the transform and clip from leaking into later drawing.
        /// </summary>
        private void OnBgDraw(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            // 179 is centerX + GridW + 4, just right of the ingredient grid; arrowTop works out to
            // 76.
            int arrowLeft = 179;
            int arrowTop  = unchecked(86 - Gap);
            ctx.Save();
            Matrix m = ctx.Matrix;
            m.Translate(GuiElement.scaled(arrowLeft), GuiElement.scaled(arrowTop));
            m.Scale(GuiElement.scaled(0.2), GuiElement.scaled(0.2));
            ctx.Matrix = m;

            capi.Gui.Icons.DrawArrowRight(ctx, 2);

            if (cookingProgressValue > 0)
            {
                // The clip width is in the arrow's scaled-down units, so progress 0.5 reveals 62.5
                // of 125 units.
                double clipW = 125.0 * cookingProgressValue;
                ctx.Rectangle(5, 0, clipW, 100);
                ctx.Clip();

                LinearGradient grad = new LinearGradient(0, 0, 200, 0);
                grad.AddColorStop(0, new Color(0, 0.4, 0, 1));
                grad.AddColorStop(1, new Color(0.2, 0.65, 0.2, 1));
                ctx.SetSource(grad);
                capi.Gui.Icons.DrawArrowRight(ctx, 0, false, false);
                grad.Dispose();
            }
            ctx.Restore();
        }

        public void UpdateCookingProgress(float currentTime, float maxTime)
        {
            // For example, 30 of 60 seconds gives 0.5 and the bar shows 50; a maxTime of zero or
            // less gives 0, and values past the end are capped at 1.
            float timePercent = maxTime > 0 ? Math.Min(currentTime / maxTime, 1f) : 0;
            SingleComposer?.GetStatbar("cookingprogress")?.SetValue(timePercent * 100f);
            // Redraws the arrow only when progress moves by more than half a percent, not on every
            // update.
            if (Math.Abs(timePercent - cookingProgressValue) > 0.005f)
            {
                cookingProgressValue = timePercent;
                SingleComposer?.GetCustomDraw("symbolDrawer")?.Redraw();
            }
        }

        public void UpdateTemperature(int temperature)
        {
            var text = SingleComposer?.GetDynamicText("temperature");
            if (text != null)
            {
                // Readings of 30 or less show as "Cold".
                string tempDisplay = temperature > 30 ? $"{temperature}°C" : "Cold";
                text.SetNewText($"Temperature: {tempDisplay}");
            }
        }

        public void UpdateCookingTime(float remainingSeconds)
        {
            var text = SingleComposer?.GetDynamicText("cookingTime");
            if (text == null) return;
            // A negative value clears the line, so callers can hide the estimate.
            if (remainingSeconds < 0)
            {
                text.SetNewText("");
                return;
            }
            // Rounded up, so 4.2 seconds left shows as "Est. time: 5s".
            int secs  = (int)Math.Ceiling(remainingSeconds);
            text.SetNewText($"Est. time: {secs}s");
        }

        public void UpdateRecipeName(string recipeName)
        {
            // A null name clears the line.
            SingleComposer?.GetDynamicText("recipeName")?.SetNewText(recipeName ?? "");
        }

        private void OnTitleBarClose() => TryClose();

        private void SendPacket(object obj) => DoSendPacket(obj);

        public override void Dispose()
        {
            inventory.SlotModified -= OnSlotModified;
            base.Dispose();
        }
    }
}
