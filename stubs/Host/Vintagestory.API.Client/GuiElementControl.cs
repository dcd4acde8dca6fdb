// Stand-in for the host game's API.
using Cairo;

namespace Vintagestory.API.Client
{
    /// <summary>An element the player can use, which can be switched off (enabled).</summary>
    public class GuiElementControl : GuiElement
    {
        protected bool enabled = true;
        public virtual bool Enabled { get => enabled; set => enabled = value; }

        public GuiElementControl(ICoreClientAPI capi, ElementBounds bounds) : base(capi, bounds) { }

        /// <summary>A drawing context on the surface.</summary>
        protected Context genContext(ImageSurface surface) => new Context(surface);
    }
}
