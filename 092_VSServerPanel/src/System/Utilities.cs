/*
 * Sizes a composer's scrollbar from a viewport bounds and a dynamic text found by key. The
 * viewport-to-content ratio is capped at 1; for example, 250 over 1000 gives 0.25.
 */
using Vintagestory.API.Client;

namespace VSServerPanel.System;

public abstract class Utilities
{
    public static void UpdateScrollBar(ElementBounds bounds, string scrollBarKey, string dynamicTextKey,
        GuiComposer composer)
    {
        var scrollbar = composer.GetScrollbar(scrollBarKey);
        var contentHeight = (float)composer.GetDynamicText(dynamicTextKey).Bounds.InnerHeight;
        var viewportHeight = (float)bounds.InnerHeight;
        var handleHeight = viewportHeight / contentHeight;
        if (handleHeight > 1) handleHeight = 1;
        scrollbar.SetHeights(handleHeight, (float)bounds.fixedHeight);
        // When the content fits, this second call replaces the heights just set.
        if (contentHeight <= viewportHeight) scrollbar.SetHeights(500, (float)bounds.fixedHeight);
    }
}
