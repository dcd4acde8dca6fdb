// Stand-in for the host game's API.
using System;
using Cairo;

namespace Vintagestory.API.Client
{
    /// <summary>A drop down list of values shown by their names; selecting an entry calls the handler with its value.</summary>
    public class GuiElementDropDown : GuiElement
    {
        public string[] Values, Names;
        public int SelectedIndex;
        readonly SelectionChangedDelegate onSelectionChanged;
        readonly CairoFont font;

        public GuiElementDropDown(ICoreClientAPI capi, string[] values, string[] names, int selectedIndex, SelectionChangedDelegate onSelectionChanged, ElementBounds bounds, CairoFont font, bool multiSelect) : base(capi, bounds)
        {
            Values = values; Names = names; SelectedIndex = selectedIndex; this.onSelectionChanged = onSelectionChanged; this.font = font;
        }

        public string SelectedValue => SelectedIndex >= 0 && SelectedIndex < Values.Length ? Values[SelectedIndex] : null;

        /// <summary>Shows the entry without calling the handler.</summary>
        public void SetSelectedIndex(int selectedIndex) => SelectedIndex = selectedIndex;

        /// <summary>Shows the (first found) entry of the value without calling the handler.</summary>
        public void SetSelectedValue(params string[] value)
        {
            int index = value == null || value.Length == 0 ? -1 : Array.IndexOf(Values, value[0]);
            if (index >= 0) SelectedIndex = index;
        }

        /// <summary>Picks the entry as a click in the open list would, and calls the handler.</summary>
        public void Select(int index)
        {
            if (index < 0 || index >= Values.Length) return;
            SelectedIndex = index;
            onSelectionChanged?.Invoke(Values[index], true);
        }

        public override void ComposeElements(Context ctx, ImageSurface surface)
        {
            ctx.Rectangle(Bounds.drawX, Bounds.drawY, Bounds.InnerWidth, Bounds.InnerHeight);
            ctx.Stroke();
            if (SelectedIndex < 0 || SelectedIndex >= Names.Length) return;
            font.SetupContext(ctx);
            ctx.MoveTo(Bounds.drawX + 4, Bounds.drawY + font.UnscaledFontsize);
            ctx.ShowText(Names[SelectedIndex] ?? "");
        }
    }
}
