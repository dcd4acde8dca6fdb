// Stand-in for the host game's API.
using Cairo;

namespace Vintagestory.API.Client
{
    /// <summary>A text shown while the mouse is over the bounds.</summary>
    public class GuiElementHoverText : GuiElementTextBase
    {
        public int MaxWidth;
        public bool IsVisible;
        public GuiElementHoverText(ICoreClientAPI capi, string text, CairoFont font, int maxWidth, ElementBounds bounds) : base(capi, text, font, bounds) { MaxWidth = maxWidth; }
        public void SetNewText(string text) => this.text = text;
        public override void OnMouseMove(ICoreClientAPI api, MouseEvent args) => IsVisible = IsPositionInside(args.X, args.Y);
    }
}
