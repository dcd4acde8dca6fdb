// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using System.Linq;
using Cairo;
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    /// <summary>Builds a dialog from elements; Compose lays out the bounds and draws each element once on a Cairo surface.</summary>
    public class GuiComposer : IDisposable
    {
        public readonly ICoreClientAPI Api;
        public string DialogName;
        public ElementBounds Bounds;
        public bool Composed;
        public bool Enabled = true;
        public Action<bool> OnFocusChanged;
        public readonly List<GuiElement> Elements = new List<GuiElement>();
        public readonly Dictionary<string, GuiElement> ElementsByKey = new Dictionary<string, GuiElement>();
        readonly Stack<ElementBounds> parents = new Stack<ElementBounds>();
        int keyless;

        public GuiComposer(ICoreClientAPI api, ElementBounds bounds, string dialogName) { Api = api; Bounds = bounds; DialogName = dialogName; }
        /// <summary>Background tint of the dialog.</summary>
        public Vintagestory.API.MathTools.Vec4f Color;
        public static GuiComposer CreateEmpty(ICoreClientAPI api) => new GuiComposer(api, ElementBounds.Empty, null);
        /// <summary>Drops every element and starts over with the given bounds.</summary>
        public GuiComposer Clear(ElementBounds bounds) { Elements.Clear(); ElementsByKey.Clear(); staticElements.Clear(); Bounds = bounds; Composed = false; return this; }

        ElementBounds Parent => parents.Count > 0 ? parents.Peek() : Bounds;

        readonly Stack<bool> conditions = new Stack<bool>();
        /// <summary>Elements added until EndIf are left out when the condition is false.</summary>
        public GuiComposer AddIf(bool condition) { conditions.Push(condition); return this; }
        public GuiComposer EndIf() { if (conditions.Count > 0) conditions.Pop(); return this; }

        public GuiComposer AddInteractiveElement(GuiElement element, string key = null)
        {
            if (conditions.Contains(false)) return this;
            if (element.Bounds != null && element.Bounds.ParentBounds == null && element.Bounds != Parent) Parent?.WithChild(element.Bounds);
            Elements.Add(element);
            ElementsByKey[key ?? ("element-" + keyless++)] = element;
            return this;
        }

        /// <summary>The elements drawn once (static texts and other static elements), by key.</summary>
        readonly Dictionary<string, GuiElement> staticElements = new Dictionary<string, GuiElement>();

        public GuiComposer AddStaticElement(GuiElement element, string key = null)
        {
            int before = Elements.Count;
            AddInteractiveElement(element, key);
            if (Elements.Count > before) staticElements[ElementsByKey.First(kv => kv.Value == element).Key] = element;
            return this;
        }
        /// <summary>
        /// In this stub the custom draw is added as an interactive element; the game adds it among
        /// the static elements, which are drawn once into the dialog's static texture.
        /// </summary>
        public GuiComposer AddStaticCustomDraw(ElementBounds bounds, Action<Context, ImageSurface, ElementBounds> onDraw) => AddInteractiveElement(new GuiElementCustomDraw(Api, bounds, onDraw));
        public GuiComposer AddDynamicCustomDraw(ElementBounds bounds, Action<Context, ImageSurface, ElementBounds> onDraw, string key = null) => AddInteractiveElement(new GuiElementCustomDraw(Api, bounds, onDraw), key);
        public GuiComposer AddStatbar(ElementBounds bounds, double[] color, string key = null) => AddInteractiveElement(new GuiElementStatbar(Api, bounds, color), key);

        public GuiComposer BeginChildElements(ElementBounds bounds = null)
        {
            bounds ??= Parent;
            if (bounds != Parent && bounds.ParentBounds == null) Parent?.WithChild(bounds);
            parents.Push(bounds);
            return this;
        }

        /// <summary>Elements added until EndClip are drawn inside the clip bounds (laid out as its children).</summary>
        public GuiComposer BeginClip(ElementBounds clipBounds) => BeginChildElements(clipBounds);
        /// <summary>
        /// Neither BeginClip nor EndClip adds a clip element in this stub, so drawing is not cut to
        /// the clip bounds; in the game a clip element restricts drawing to them.
        /// </summary>
        public GuiComposer EndClip() => EndChildElements();

        public GuiComposer EndChildElements() { if (parents.Count > 0) parents.Pop(); return this; }

        /// <summary>
        /// In this stub both backgrounds join the interactive elements, while the game adds them as
        /// static elements.
        /// </summary>
        public GuiComposer AddShadedDialogBG(ElementBounds bounds, bool withTitleBar = true, double strokeWidth = 5, float alpha = 0.75f) => AddInteractiveElement(new GuiElementDialogBackground(Api, bounds, withTitleBar, strokeWidth, alpha) { Shade = true });
        public GuiComposer AddDialogBG(ElementBounds bounds, bool withTitleBar = true, float alpha = 1) => AddInteractiveElement(new GuiElementDialogBackground(Api, bounds, withTitleBar, 0, alpha));
        public GuiComposer AddDialogTitleBar(string text, Action onClose = null, CairoFont font = null, ElementBounds bounds = null, string key = null) => AddInteractiveElement(new GuiElementDialogTitleBar(Api, text, this, onClose, font, bounds), key);
        public GuiComposer AddStaticText(string text, CairoFont font, ElementBounds bounds, string key = null) => AddStaticElement(new GuiElementStaticText(Api, text, font?.Orientation ?? EnumTextOrientation.Left, bounds, font), key);
        /// <summary>A static text whose bounds grow to fit it.</summary>
        public GuiComposer AddStaticTextAutoBoxSize(string text, CairoFont font, EnumTextOrientation orientation, ElementBounds bounds, string key = null) => AddStaticText(text, font, orientation, bounds, key);
        public GuiComposer AddStaticText(string text, CairoFont font, EnumTextOrientation orientation, ElementBounds bounds, string key = null) => AddStaticElement(new GuiElementStaticText(Api, text, orientation, bounds, font), key);
        public GuiComposer AddDynamicText(string text, CairoFont font, ElementBounds bounds, string key = null) => AddInteractiveElement(new GuiElementDynamicText(Api, text, font, bounds), key);
        public GuiComposer AddRichtext(RichTextComponentBase[] components, ElementBounds bounds, string key = null) => AddInteractiveElement(new GuiElementRichtext(Api, components, bounds), key);
        public GuiComposer AddRichtext(string vtmlCode, CairoFont baseFont, ElementBounds bounds, string key = null) => AddInteractiveElement(new GuiElementRichtext(Api, vtmlCode, baseFont, bounds), key);
        public GuiComposer AddRichtext(string vtmlCode, CairoFont baseFont, ElementBounds bounds, Action<LinkTextComponent> didClickLink, string key = null)
        {
            var rt = new GuiElementRichtext(Api, vtmlCode, baseFont, bounds);
            rt.SetNewText(vtmlCode, baseFont, didClickLink);
            return AddInteractiveElement(rt, key);
        }
        public GuiComposer AddButton(string text, ActionConsumable onClick, ElementBounds bounds, CairoFont buttonFont, EnumButtonStyle style = EnumButtonStyle.Normal, string key = null) => AddInteractiveElement(new GuiElementTextButton(Api, text, buttonFont ?? CairoFont.ButtonText(), onClick, bounds, style), key);
        public GuiComposer AddButton(string text, ActionConsumable onClick, ElementBounds bounds, EnumButtonStyle style = EnumButtonStyle.Normal, string key = null) => AddButton(text, onClick, bounds, CairoFont.ButtonText(), style, key);
        public GuiComposer AddSmallButton(string text, ActionConsumable onClick, ElementBounds bounds, EnumButtonStyle style = EnumButtonStyle.Normal, string key = null) => AddButton(text, onClick, bounds, CairoFont.SmallButtonText(style), style, key);
        public GuiComposer AddToggleButton(string text, CairoFont font, Action<bool> onToggle, ElementBounds bounds, string key = null) => AddInteractiveElement(new GuiElementToggleButton(Api, "", text, font, onToggle, bounds, true), key);
        public GuiComposer AddIconToggleButtons(string[] icons, CairoFont font, Action<int> onToggle, ElementBounds[] bounds, string key = null)
        {
            for (int i = 0; i < icons.Length; i++) { int index = i; AddInteractiveElement(new GuiElementToggleButton(Api, icons[i], "", font, on => onToggle(index), bounds[i], true), key + "-" + i); }
            return this;
        }
        public GuiComposer AddTextInput(ElementBounds bounds, Action<string> onTextChanged, CairoFont font = null, string key = null) => AddInteractiveElement(new GuiElementTextInput(Api, bounds, onTextChanged, font ?? CairoFont.TextInput()), key);
        public GuiComposer AddNumberInput(ElementBounds bounds, Action<string> onTextChanged, CairoFont font = null, string key = null) => AddInteractiveElement(new GuiElementNumberInput(Api, bounds, onTextChanged, font ?? CairoFont.TextInput()), key);
        public GuiComposer AddSlider(ActionConsumable<int> onNewSliderValue, ElementBounds bounds, string key = null) => AddInteractiveElement(new GuiElementSlider(Api, onNewSliderValue, bounds), key);
        public GuiComposer AddVerticalScrollbar(Action<float> onNewScrollbarValue, ElementBounds bounds, string key = null) => AddInteractiveElement(new GuiElementScrollbar(Api, onNewScrollbarValue, bounds), key);
        public GuiComposer AddInset(ElementBounds bounds, int depth = 4, float brightness = 0.85f) => AddInteractiveElement(new GuiElementInset(Api, bounds, depth, brightness));
        public GuiComposer AddImage(ElementBounds bounds, AssetLocation imageAsset) => AddInteractiveElement(new GuiElementImage(Api, bounds, imageAsset));
        public GuiComposer AddItemSlotGrid(IInventory inventory, Action<object> sendPacket, int columns, ElementBounds bounds, string key = null) => AddInteractiveElement(new GuiElementItemSlotGrid(Api, inventory, sendPacket, columns, null, bounds), key);
        public GuiComposer AddItemSlotGrid(IInventory inventory, Action<object> sendPacket, int columns, int[] selectiveSlots, ElementBounds bounds, string key = null) => AddInteractiveElement(new GuiElementItemSlotGrid(Api, inventory, sendPacket, columns, selectiveSlots, bounds), key);

        public GuiElement GetElement(string key) => key != null && ElementsByKey.TryGetValue(key, out var e) ? e : null;
        public GuiElementTextInput GetTextInput(string key) => GetElement(key) as GuiElementTextInput;
        public GuiElementNumberInput GetNumberInput(string key) => GetElement(key) as GuiElementNumberInput;
        public GuiElementSlider GetSlider(string key) => GetElement(key) as GuiElementSlider;
        public GuiElementRichtext GetRichtext(string key) => GetElement(key) as GuiElementRichtext;
        public GuiElementHoverText GetHoverText(string key) => GetElement(key) as GuiElementHoverText;
        public GuiElementDynamicText GetDynamicText(string key) => GetElement(key) as GuiElementDynamicText;
        public GuiElementCustomDraw GetCustomDraw(string key) => GetElement(key) as GuiElementCustomDraw;
        public GuiElementDialogTitleBar GetTitleBar(string key) => GetElement(key) as GuiElementDialogTitleBar;
        public GuiElementStatbar GetStatbar(string key) => GetElement(key) as GuiElementStatbar;
        public GuiElementStaticText GetStaticText(string key) => GetElement(key) as GuiElementStaticText;
        public GuiElementScrollbar GetScrollbar(string key) => GetElement(key) as GuiElementScrollbar;
        public GuiElementToggleButton GetToggleButton(string key) => GetElement(key) as GuiElementToggleButton;
        public GuiElementTextButton GetButton(string key) => GetElement(key) as GuiElementTextButton;
        public GuiElementItemSlotGrid GetSlotGrid(string key) => GetElement(key) as GuiElementItemSlotGrid;
        public GuiElementVerticalTabs GetVerticalTab(string key) => GetElement(key) as GuiElementVerticalTabs;

        /// <summary>The button whose text is given (tests and the start click buttons by their text).</summary>
        public GuiElementTextButton FindButton(string text) => Elements.OfType<GuiElementTextButton>().FirstOrDefault(b => b.text == text);

        public GuiComposer Compose(bool focusFirstElement = true)
        {
            foreach (var e in Elements) e.BeforeCalcBounds();
            Bounds.CalcWorldBounds();
            // Bounds without a parent, or given a parent that doesn't lay them out as its child, are worked out on their own.
            foreach (var e in Elements) if (e.Bounds != null && e.Bounds != Bounds && (e.Bounds.ParentBounds == null || !e.Bounds.ParentBounds.ChildBounds.Contains(e.Bounds))) e.Bounds.CalcWorldBounds();
            int w = Math.Max(1, (int)Math.Min(4096, Bounds.OuterWidth)), h = Math.Max(1, (int)Math.Min(4096, Bounds.OuterHeight));
            // The surface and everything drawn on it are disposed at once, so nothing is kept; the
            // game turns the static elements' drawing into a texture that it renders each frame.
            using (var surface = new ImageSurface(Format.Argb32, w, h))
            using (var ctx = new Context(surface))
            {
                foreach (var e in Elements) e.ComposeElements(ctx, surface);
            }
            if (focusFirstElement) { var f = Elements.FirstOrDefault(e => e.Focusable); f?.OnFocusGained(); }
            Composed = true;
            return this;
        }

        public void ReCompose() => Compose(false);
        /// <summary>
        /// Only the elements' own per-frame drawing runs here, because this stub has no static
        /// texture to draw beneath them.
        /// </summary>
        public void Render(float deltaTime) { foreach (var e in Elements.OrderBy(e => e.DrawOrder).ToList()) e.RenderInteractiveElements(deltaTime); }
        public void PostRender(float deltaTime) { foreach (var e in Elements) e.PostRenderInteractiveElements(deltaTime); }
        public void OnMouseDown(MouseEvent mouse) { foreach (var e in Elements.ToArray()) e.OnMouseDown(Api, mouse); }
        public void OnMouseUp(MouseEvent mouse) { foreach (var e in Elements.ToArray()) e.OnMouseUp(Api, mouse); }
        public void OnMouseMove(MouseEvent mouse) { foreach (var e in Elements.ToArray()) e.OnMouseMove(Api, mouse); }
        /// <summary>
        /// This stub never reads haveFocus, and Tab does not move the focus to the next element as
        /// it does in the game.
        /// </summary>
        public void OnKeyDown(KeyEvent args, bool haveFocus) { foreach (var e in Elements.ToArray()) if (e.HasFocus) e.OnKeyDown(Api, args); }
        public void UnfocusOwnElements() { foreach (var e in Elements) e.OnFocusLost(); }
        /// <summary>Gives the focus to the focusable element with that tab index (the others lose it).</summary>
        public void FocusElement(int tabIndex) { foreach (var e in Elements) { if (e.Focusable && e.TabIndex == tabIndex) e.OnFocusGained(); else e.OnFocusLost(); } }
        public void Dispose() { foreach (var e in Elements) e.Dispose(); }
    }

    public class GuiElementCustomDraw : GuiElement
    {
        readonly Action<Context, ImageSurface, ElementBounds> onDraw;
        public GuiElementCustomDraw(ICoreClientAPI capi, ElementBounds bounds, Action<Context, ImageSurface, ElementBounds> onDraw) : base(capi, bounds) { this.onDraw = onDraw; }
        public override void ComposeElements(Context ctx, ImageSurface surface) => onDraw?.Invoke(ctx, surface, Bounds);

        /// <summary>Draws the element again on a surface of its own size.</summary>
        public void Redraw()
        {
            // In this stub the drawing is thrown away with the surface, whereas the game uploads
            // it to the element's texture for rendering.
            using var surface = new ImageSurface(Format.Argb32, Math.Max(1, (int)Bounds.OuterWidth), Math.Max(1, (int)Bounds.OuterHeight));
            using var ctx = new Context(surface);
            onDraw?.Invoke(ctx, surface, Bounds);
        }
    }
}
