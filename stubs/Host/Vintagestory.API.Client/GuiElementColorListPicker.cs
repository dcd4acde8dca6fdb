// Stand-in for the host game's API.
using System;
using Cairo;

namespace Vintagestory.API.Client
{
    /// <summary>One colour swatch of a colour list; a click selects it and calls the handler with its index.</summary>
    public class GuiElementColorListPicker : GuiElement
    {
        public int Color;
        public bool On;
        public bool ShowToolTip;
        public string TooltipText;
        public int Index;
        readonly Action<int> handler;

        public GuiElementColorListPicker(ICoreClientAPI capi, int color, int index, Action<int> onToggle, ElementBounds bounds) : base(capi, bounds) { Color = color; Index = index; handler = onToggle; }

        public override void ComposeElements(Context ctx, ImageSurface surface)
        {
            ctx.SetSourceRGBA(((Color >> 16) & 0xff) / 255.0, ((Color >> 8) & 0xff) / 255.0, (Color & 0xff) / 255.0, 1);
            ctx.Rectangle(Bounds.drawX, Bounds.drawY, Bounds.InnerWidth, Bounds.InnerHeight);
            ctx.Fill();
        }

        public override void OnMouseDownOnElement(ICoreClientAPI api, MouseEvent args) { args.Handled = true; handler?.Invoke(Index); }
    }
}
