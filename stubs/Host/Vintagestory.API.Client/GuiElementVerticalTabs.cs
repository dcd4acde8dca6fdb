// Stand-in for the host game's API.
using System;
using System.Runtime.CompilerServices;
using Cairo;

namespace Vintagestory.API.Client
{
    /// <summary>A column of tabs, one under the other, TabHeight apart; a click selects the tab and calls the handler with its position.</summary>
    public class GuiElementVerticalTabs : GuiElement
    {
        public const double TabHeight = 25;
        GuiTab[] tabs;
        readonly Action<int, GuiTab> handler;
        public int ActiveElement;

        public GuiElementVerticalTabs(ICoreClientAPI capi, GuiTab[] tabs, ElementBounds bounds, Action<int, GuiTab> onTabClicked) : base(capi, bounds)
        {
            this.tabs = tabs;
            handler = onTabClicked;
        }

        /// <summary>The tabs shown, in order.</summary>
        public GuiTab[] Tabs => tabs;

        public override void ComposeElements(Context ctx, ImageSurface surface)
        {
            for (int i = 0; i < tabs.Length; i++)
            {
                ctx.Rectangle(Bounds.drawX, Bounds.drawY + i * TabHeight + tabs[i].PaddingTop, Bounds.InnerWidth, TabHeight - 2);
                ctx.Stroke();
            }
        }

        public override void OnMouseDownOnElement(ICoreClientAPI api, MouseEvent args)
        {
            int index = (int)((args.Y - Bounds.absY) / TabHeight);
            if (index >= 0 && index < tabs.Length) { SetValue(index); args.Handled = true; }
        }

        /// <summary>Selects the tab at the position and calls the handler.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetValue(int index) => SetValue(index, true);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetValue(int index, bool triggerHandler)
        {
            ActiveElement = index;
            for (int i = 0; i < tabs.Length; i++) tabs[i].Active = i == index;
            if (triggerHandler) handler?.Invoke(index, tabs[index]);
        }
    }
}
