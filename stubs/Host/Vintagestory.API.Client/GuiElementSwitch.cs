// Stand-in for the host game's API.
using System;
using Cairo;

namespace Vintagestory.API.Client
{
    /// <summary>An on/off switch: a click or Space/Enter flips it and calls the handler with the new state.</summary>
    public class GuiElementSwitch : GuiElementControl
    {
        readonly Action<bool> handler;
        public bool On;
        internal double unscaledPadding;
        internal double unscaledSize;
        public override bool Focusable => true;

        public GuiElementSwitch(ICoreClientAPI capi, Action<bool> onToggle, ElementBounds bounds, double size = 30, double padding = 4) : base(capi, bounds)
        {
            handler = onToggle;
            unscaledSize = size;
            unscaledPadding = padding;
        }

        public override void ComposeElements(Context ctxStatic, ImageSurface surface)
        {
            ctxStatic.SetSourceRGBA(0, 0, 0, 0.2);
            RoundRectangle(ctxStatic, Bounds.drawX, Bounds.drawY, scaled(unscaledSize), scaled(unscaledSize), 1);
            ctxStatic.Fill();
        }

        public override void OnMouseDownOnElement(ICoreClientAPI api, MouseEvent args)
        {
            base.OnMouseDownOnElement(api, args);
            Toggle();
        }

        public override void OnKeyDown(ICoreClientAPI api, KeyEvent args)
        {
            if (!HasFocus || (args.KeyCode != (int)GlKeys.Space && args.KeyCode != (int)GlKeys.Enter)) return;
            args.Handled = true;
            Toggle();
        }

        /// <summary>
        /// This stub flips the switch and calls the handler even when Enabled is false; the game's
        /// switch ignores clicks while disabled.
        /// </summary>
        void Toggle()
        {
            On = !On;
            handler?.Invoke(On);
        }

        public void SetValue(bool on) => On = on;
    }
}
