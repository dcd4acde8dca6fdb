// Stand-in for the host game's API.
using System.Collections.Generic;
using Cairo;

namespace Vintagestory.API.Client
{
    /// <summary>Holds child elements and composes, renders and passes mouse events to them.</summary>
    public class GuiElementContainer : GuiElement
    {
        public List<GuiElement> Elements = new List<GuiElement>();
        public GuiElementContainer(ICoreClientAPI capi, ElementBounds bounds) : base(capi, bounds) { }

        public void Add(GuiElement element) => Elements.Add(element);
        public override void BeforeCalcBounds() { foreach (var e in Elements) e.BeforeCalcBounds(); }
        public override void ComposeElements(Context ctx, ImageSurface surface) { foreach (var e in Elements) e.ComposeElements(ctx, surface); }
        public override void RenderInteractiveElements(float deltaTime) { foreach (var e in Elements) e.RenderInteractiveElements(deltaTime); }
        public override void OnMouseDown(ICoreClientAPI api, MouseEvent mouse) { foreach (var e in Elements.ToArray()) e.OnMouseDown(api, mouse); }
        public override void Dispose() { foreach (var e in Elements) e.Dispose(); }
    }
}
