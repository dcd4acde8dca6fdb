// Stand-in for the host game's API.
using System;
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
    }
}
