// Stand-in for the host game's API.
using System;
using Cairo;
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    public class GuiElementSlider : GuiElement
    {
        public ActionConsumable<int> onNewSliderValue;
        public bool ShowTextWhenResting;
        public SliderTooltipDelegate OnSliderTooltip;
        int currentValue, minValue, maxValue = 100, step = 1;
        bool triggerOnMouseUp, movedSinceMouseUp;
        public GuiElementSlider(ICoreClientAPI capi, ActionConsumable<int> onNewSliderValue, ElementBounds bounds) : base(capi, bounds) { this.onNewSliderValue = onNewSliderValue; }
        /// <summary>
        /// The unit argument is dropped in this stub, whereas the game's slider keeps it and shows
        /// it after the value.
        /// </summary>
        public void SetValues(int currentValue, int minValue, int maxValue, int step, string unit = "") { this.minValue = minValue; this.maxValue = maxValue; this.step = step; this.currentValue = Math.Clamp(currentValue, minValue, maxValue); }
        public void SetValue(int value) => currentValue = Math.Clamp(value, minValue, maxValue);
        public int GetValue() => currentValue;
        /// <summary>Moves the handle as a drag would: clamps, then calls the handler.</summary>
        public void TriggerOnlySetValue(int value) { currentValue = Math.Clamp(value, minValue, maxValue); if (triggerOnMouseUp) movedSinceMouseUp = true; else onNewSliderValue?.Invoke(currentValue); }
        /// <summary>From now on a drag only moves the handle; the handler is called once, when the mouse is released.</summary>
        public void TriggerOnlyOnMouseUp(bool trigger = true) => triggerOnMouseUp = trigger;
        public override void OnMouseUp(ICoreClientAPI api, MouseEvent args) { if (!movedSinceMouseUp) return; movedSinceMouseUp = false; onNewSliderValue?.Invoke(currentValue); }
    }

    public class GuiElementScrollbar : GuiElement
    {
        public static int DefaultScrollbarWidth = 20;
        public Action<float> onNewScrollbarValue;
        public float visibleHeight, totalHeight, currentHandlePosition;
        public GuiElementScrollbar(ICoreClientAPI capi, Action<float> onNewScrollbarValue, ElementBounds bounds) : base(capi, bounds) { this.onNewScrollbarValue = onNewScrollbarValue; }
        public float CurrentYPosition { get => currentHandlePosition; set => currentHandlePosition = value; }
        public void SetHeights(float visibleHeight, float totalHeight) { this.visibleHeight = visibleHeight; this.totalHeight = totalHeight; }
        public void SetNewTotalHeight(float totalHeight) => this.totalHeight = totalHeight;
        public void SetScrollbarPosition(int pos) { currentHandlePosition = pos; onNewScrollbarValue?.Invoke(pos); }
        public void TriggerChanged() => onNewScrollbarValue?.Invoke(currentHandlePosition);
        public void ScrollToBottom() => SetScrollbarPosition((int)Math.Max(0, totalHeight - visibleHeight));
    }

    public delegate void RenderDelegateWithBounds(float deltaTime, ElementBounds bounds);

    /// <summary>Calls its render delegate with its bounds each frame.</summary>
    public class GuiElementCustomRender : GuiElement
    {
        readonly RenderDelegateWithBounds onRender;
        public GuiElementCustomRender(ICoreClientAPI capi, ElementBounds bounds, RenderDelegateWithBounds onRender) : base(capi, bounds) { this.onRender = onRender; }
        public override void RenderInteractiveElements(float deltaTime) => onRender?.Invoke(deltaTime, Bounds);
    }

    public class GuiElementInset : GuiElement
    {
        /// <summary>
        /// This stub ignores depth and brightness and draws nothing; the game draws a sunken frame
        /// using them.
        /// </summary>
        public GuiElementInset(ICoreClientAPI capi, ElementBounds bounds, int depth, float brightness) : base(capi, bounds) { }
    }

    public class GuiElementDialogBackground : GuiElement
    {
        public bool Shade;
        /// <summary>
        /// This stub ignores withTitleBar, strokeWidth and alpha; the game uses them when drawing
        /// the background.
        /// </summary>
        public GuiElementDialogBackground(ICoreClientAPI capi, ElementBounds bounds, bool withTitleBar, double strokeWidth = 0, float alpha = 1) : base(capi, bounds) { }
        public override void ComposeElements(Context ctx, ImageSurface surface)
        {
            ctx.SetSourceRGBA(GuiStyle.DialogDefaultBgColor[0], GuiStyle.DialogDefaultBgColor[1], GuiStyle.DialogDefaultBgColor[2], GuiStyle.DialogDefaultBgColor[3]);
            ctx.Rectangle(Bounds.bgDrawX, Bounds.bgDrawY, Bounds.OuterWidth, Bounds.OuterHeight);
            ctx.Fill();
        }
    }

    public class GuiElementDialogTitleBar : GuiElementTextBase
    {
        public Action OnClose;
        public GuiElementDialogTitleBar(ICoreClientAPI capi, string text, GuiComposer composer, Action onClose = null, CairoFont font = null, ElementBounds bounds = null) : base(capi, text, font, bounds ?? ElementBounds.Fixed(0, 0, 300, GuiStyle.TitleBarHeight)) { OnClose = onClose; }
    }

    public class GuiElementImage : GuiElement
    {
        public AssetLocation imageAsset;
        /// <summary>
        /// This stub draws nothing, whereas the game draws the image asset into the bounds.
        /// </summary>
        public GuiElementImage(ICoreClientAPI capi, ElementBounds bounds, AssetLocation imageAsset) : base(capi, bounds) { this.imageAsset = imageAsset; }
    }

    public class GuiElementItemSlotGrid : GuiElementItemSlotGridBase
    {
        public IInventory inventory;
        public Action<object> SendPacketHandler;
        public int cols;
        /// <summary>Whether the slot of that index may be clicked.</summary>
        public Func<int, bool> CanClickSlot;
        /// <summary>
        /// This stub ignores visibleSlots; the game's grid shows only the listed slots.
        /// </summary>
        public GuiElementItemSlotGrid(ICoreClientAPI capi, IInventory inventory, Action<object> sendPacketHandler, int cols, int[] visibleSlots, ElementBounds bounds) : base(capi, bounds) { this.inventory = inventory; SendPacketHandler = sendPacketHandler; this.cols = cols; }
        /// <summary>The dialog closed: the stand-in holds no slot state to let go of.</summary>
        public void OnGuiClosed(ICoreClientAPI api) { }
    }
}
