// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>Adds an inset (a sunken frame) to a composer.</summary>
    public static class GuiElementInsetHelper
    {
        public static GuiComposer AddInset(this GuiComposer composer, ElementBounds bounds, int depth = 4, float brightness = 0.85f) => composer.AddInset(bounds, depth, brightness);
    }
}
