// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Vintagestory.API.Client
{
    public static class GuiComposerHelpers
    {
        /// <summary>Adds a column of tabs under the key; onTabClicked gets the clicked tab's position in the column.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GuiComposer AddVerticalTabs(this GuiComposer composer, GuiTab[] tabs, ElementBounds bounds, Action<int, GuiTab> onTabClicked, string key = null)
        {
            return composer.AddInteractiveElement(new GuiElementVerticalTabs(composer.Api, tabs, bounds, onTabClicked), key);
        }

        public static GuiComposer AddHorizontalTabs(this GuiComposer composer, GuiTab[] tabs, ElementBounds bounds, Action<int> onTabClicked, CairoFont font, CairoFont selectedFont, string key = null)
            => composer.AddInteractiveElement(new GuiElementHorizontalTabs(composer.Api, tabs, font, selectedFont, bounds, onTabClicked), key);
        public static GuiElementHorizontalTabs GetHorizontalTabs(this GuiComposer composer, string key) => composer.GetElement(key) as GuiElementHorizontalTabs;

        public static GuiComposer AddDropDown(this GuiComposer composer, string[] values, string[] names, int selectedIndex, SelectionChangedDelegate onSelectionChanged, ElementBounds bounds, string key = null)
            => composer.AddInteractiveElement(new GuiElementDropDown(composer.Api, values, names, selectedIndex, onSelectionChanged, bounds, CairoFont.WhiteSmallText(), false), key);
        public static GuiComposer AddDropDown(this GuiComposer composer, string[] values, string[] names, int selectedIndex, SelectionChangedDelegate onSelectionChanged, ElementBounds bounds, CairoFont font, string key = null)
            => composer.AddInteractiveElement(new GuiElementDropDown(composer.Api, values, names, selectedIndex, onSelectionChanged, bounds, font, false), key);
        public static GuiElementDropDown GetDropDown(this GuiComposer composer, string key) => composer.GetElement(key) as GuiElementDropDown;

        public static GuiComposer AddFlatList(this GuiComposer composer, ElementBounds bounds, Action<int> onleftClick = null, List<IFlatListItem> stacks = null, string key = null)
            => composer.AddInteractiveElement(new GuiElementFlatList(composer.Api, bounds, onleftClick, stacks), key);
        public static GuiElementFlatList GetFlatList(this GuiComposer composer, string key) => composer.GetElement(key) as GuiElementFlatList;

        /// <summary>The same as GuiComposer.AddDialogTitleBar, for callers that name the helper class.</summary>
        public static GuiComposer AddDialogTitleBar(this GuiComposer composer, string text, Action onClose, CairoFont font, ElementBounds bounds, string key) => composer.AddDialogTitleBar(text, onClose, font, bounds, key);
        /// <summary>The same as GuiComposer.AddShadedDialogBG, for callers that name the helper class.</summary>
        public static GuiComposer AddShadedDialogBG(this GuiComposer composer, ElementBounds bounds, bool withTitleBar, double strokeWidth, float alpha) => composer.AddShadedDialogBG(bounds, withTitleBar, strokeWidth, alpha);
        /// <summary>An element drawn each frame by the handler.</summary>
        public static GuiComposer AddCustomRender(this GuiComposer composer, ElementBounds bounds, RenderDelegateWithBounds onRender, string key = null) => composer.AddInteractiveElement(new GuiElementCustomRender(composer.Api, bounds, onRender), key);
        /// <summary>A hover text that fits its height to the text.</summary>
        public static GuiComposer AddAutoSizeHoverText(this GuiComposer composer, string text, CairoFont font, int width, ElementBounds bounds, string key = null) => composer.AddHoverText(text, font, width, bounds, key);
        public static GuiComposer AddHoverText(this GuiComposer composer, string text, CairoFont font, int width, ElementBounds bounds, string key = null)
            => composer.AddInteractiveElement(new GuiElementHoverText(composer.Api, text, font, width, bounds), key);

        /// <summary>One swatch per colour, laid out in rows from the start bounds (wrapping at maxLineWidth), under the keys key-0, key-1 ...</summary>
        public static GuiComposer AddColorListPicker(this GuiComposer composer, int[] colors, Action<int> onToggle, ElementBounds startBounds, int maxLineWidth, string key = null)
        {
            double w = startBounds.fixedWidth + 5, h = startBounds.fixedHeight + 5;
            int perRow = Math.Max(1, (int)(maxLineWidth / w));
            for (int i = 0; i < colors.Length; i++)
            {
                var b = startBounds.FlatCopy().WithFixedPosition(startBounds.fixedX + i % perRow * w, startBounds.fixedY + i / perRow * h);
                composer.AddInteractiveElement(new GuiElementColorListPicker(composer.Api, colors[i], i, index => { composer.ColorListPickerSetValue(key, index); onToggle?.Invoke(index); }, b), key + "-" + i);
            }
            return composer;
        }
        public static GuiElementColorListPicker GetColorListPicker(this GuiComposer composer, string key) => composer.GetElement(key) as GuiElementColorListPicker;
        /// <summary>Marks the swatch of the index as the selected one of the list.</summary>
        public static void ColorListPickerSetValue(this GuiComposer composer, string key, int selectedIndex)
        {
            for (int i = 0; composer.GetColorListPicker(key + "-" + i) is GuiElementColorListPicker p; i++) p.On = i == selectedIndex;
        }
    }
}
