// Stand-in for the host game's API.
using System;
using Cairo;

namespace Vintagestory.API.Client
{
    /// <summary>A row of tabs; a click selects the tab and calls the handler with the tab's DataInt.</summary>
    public class GuiElementHorizontalTabs : GuiElement
    {
        public GuiTab[] tabs;
        public int activeElement;
        public double unscaledTabSpacing = 5, unscaledTabPadding = 4;
        readonly Action<int> handler;
        readonly CairoFont font, selectedFont;

        /// <summary>
        /// This stub has no click handling, so only SetValue selects a tab; in the game a click on
        /// a tab selects it and calls the handler.
        /// </summary>
        public GuiElementHorizontalTabs(ICoreClientAPI capi, GuiTab[] tabs, CairoFont font, CairoFont selectedFont, ElementBounds bounds, Action<int> onTabClicked) : base(capi, bounds)
        {
            this.tabs = tabs; this.font = font; this.selectedFont = selectedFont; handler = onTabClicked;
        }

        public override void ComposeElements(Context ctx, ImageSurface surface)
        {
            double x = Bounds.drawX;
            for (int i = 0; i < tabs.Length; i++)
            {
                var f = i == activeElement ? selectedFont : font;
                f.SetupContext(ctx);
                double w = f.GetTextExtents(tabs[i].Name ?? "").Width + 2 * unscaledTabPadding;
                ctx.Rectangle(x, Bounds.drawY, w, Bounds.InnerHeight);
                ctx.Stroke();
                ctx.MoveTo(x + unscaledTabPadding, Bounds.drawY + f.UnscaledFontsize);
                ctx.ShowText(tabs[i].Name ?? "");
                x += w + unscaledTabSpacing;
            }
        }

        /// <summary>Selects the tab at the position and calls the handler.</summary>
        public void SetValue(int index, bool triggerHandler = true)
        {
            if (index < 0 || index >= tabs.Length) return;
            activeElement = index;
            if (triggerHandler) handler?.Invoke(tabs[index].DataInt);
        }
    }
}
