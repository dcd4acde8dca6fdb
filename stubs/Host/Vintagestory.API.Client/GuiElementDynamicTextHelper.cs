// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>Adds and finds dynamic text elements of a composer.</summary>
    public static class GuiElementDynamicTextHelper
    {
        public static GuiComposer AddDynamicText(this GuiComposer composer, string text, CairoFont font, ElementBounds bounds, string key = null)
            => composer.AddInteractiveElement(new GuiElementDynamicText(composer.Api, text, font, bounds), key);

        public static GuiElementDynamicText GetDynamicText(this GuiComposer composer, string key) => composer.GetElement(key) as GuiElementDynamicText;
    }
}
