// Stand-in for the host game's API.
using System;
using System.Linq;
using Cairo;
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    /// <summary>Text elements: static, dynamic and rich text hold their text; buttons call their handler on Click.</summary>
    public class GuiElementTextBase : GuiElement
    {
        public CairoFont Font;
        public string text;
        public GuiElementTextBase(ICoreClientAPI capi, string text, CairoFont font, ElementBounds bounds) : base(capi, bounds) { this.text = text; Font = font ?? CairoFont.WhiteSmallText(); }
        public virtual string GetText() => text;
        public string Text { get => text; set => text = value; }
        public override void ComposeElements(Context ctx, ImageSurface surface)
        {
            Font.SetupContext(ctx);
            ctx.MoveTo(Bounds.drawX, Bounds.drawY + Font.UnscaledFontsize);
            ctx.ShowText(text ?? "");
        }
    }

    public class GuiElementStaticText : GuiElementTextBase
    {
        public EnumTextOrientation orientation;
        public GuiElementStaticText(ICoreClientAPI capi, string text, EnumTextOrientation orientation, ElementBounds bounds, CairoFont font) : base(capi, text, font, bounds) { this.orientation = orientation; }
        public void SetValue(string text) => this.text = text;
    }

    public class GuiElementDynamicText : GuiElementTextBase
    {
        public GuiElementDynamicText(ICoreClientAPI capi, string text, CairoFont font, ElementBounds bounds) : base(capi, text, font, bounds) { }
        /// <summary>
        /// This stub only stores the text; the game's dynamic text also redraws it and, with
        /// autoHeight, resizes its bounds to fit.
        /// </summary>
        public void SetNewText(string text, bool autoHeight = false, bool forceRedraw = false, bool async = false) => this.text = text;
        public void RecomposeText(bool async = false) { }
        /// <summary>How many lines the text takes (its line breaks; the stand-in does not wrap).</summary>
        public int QuantityTextLines => (text ?? "").Split('\n').Length;
    }

    public class GuiElementRichtext : GuiElementTextBase
    {
        /// <summary>The links of the text (its &lt;a href="..."&gt; tags), each calling the link handler when triggered.</summary>
        public LinkTextComponent[] Links = new LinkTextComponent[0];
        public GuiElementRichtext(ICoreClientAPI capi, string vtmlCode, CairoFont font, ElementBounds bounds) : base(capi, vtmlCode, font, bounds) { SetNewText(vtmlCode, font); }
        /// <summary>The components the text was made of (empty when made from VTML).</summary>
        public RichTextComponentBase[] Components = new RichTextComponentBase[0];
        /// <summary>Rich text from components: the text is that of its text components, in order.</summary>
        public GuiElementRichtext(ICoreClientAPI capi, RichTextComponentBase[] components, ElementBounds bounds) : base(capi, "", null, bounds) { SetNewComponents(components); }
        public void SetNewComponents(RichTextComponentBase[] components)
        {
            Components = components ?? new RichTextComponentBase[0];
            text = string.Concat(Components.OfType<RichTextComponent>().Select(c => c.DisplayText));
        }
        public double MaxLineWidth => Bounds.InnerWidth;
        /// <summary>
        /// This stub estimates the height as line breaks times font size times 1.3; the game's rich
        /// text measures its laid-out, wrapped lines.
        /// </summary>
        public double TotalHeight => (text ?? "").Split('\n').Length * Font.UnscaledFontsize * 1.3;
        public void SetNewText(string vtmlCode, CairoFont baseFont, Action<LinkTextComponent> didClickLink = null)
        {
            // This stub keeps the raw VTML as the text and only pulls out the link targets; the
            // game parses the VTML into text components.
            text = vtmlCode; Font = baseFont ?? Font;
            Links = System.Text.RegularExpressions.Regex.Matches(vtmlCode ?? "", "<a href=\"([^\"]*)\"").Select(m => new LinkTextComponent { Href = m.Groups[1].Value, onLinkClicked = didClickLink }).ToArray();
        }
        public void CalcHeightAndPositions() { }
        public void RecomposeText() { }
        public void BeforeCalcBounds() { }
    }

    public class LinkTextComponent : RichTextComponent
    {
        public LinkTextComponent() : base(null, null, null) { }
        public LinkTextComponent(ICoreClientAPI api, string displayText, CairoFont font, Action<LinkTextComponent> onLinkClicked) : base(api, displayText, font) { this.onLinkClicked = onLinkClicked; }
        public string Href;
        public Action<LinkTextComponent> onLinkClicked;
        /// <summary>Acts as a click on the link.</summary>
        public void Trigger() => onLinkClicked?.Invoke(this);
    }

    public class GuiElementTextButton : GuiElementTextBase
    {
        public ActionConsumable OnClick;
        public EnumButtonStyle Style;
        public bool Enabled = true;
        public CairoFont HoverFont;
        public GuiElementTextButton(ICoreClientAPI capi, string text, CairoFont font, ActionConsumable onClick, ElementBounds bounds, EnumButtonStyle style) : base(capi, text, font, bounds) { OnClick = onClick; Style = style; }
        public GuiElementTextButton(ICoreClientAPI capi, string text, CairoFont font, CairoFont hoverFont, ActionConsumable onClick, ElementBounds bounds, EnumButtonStyle style) : this(capi, text, font, onClick, bounds, style) { HoverFont = hoverFont; }
        /// <summary>
        /// This stub does nothing here; the game's button switches to its active, pressed look.
        /// </summary>
        public void SetActive(bool active) { }
        public bool Click() => Enabled && OnClick != null && OnClick();
    }

    public class GuiElementToggleButton : GuiElementTextBase
    {
        public Action<bool> handler;
        public bool On;
        public bool Toggleable;
        public GuiElementToggleButton(ICoreClientAPI capi, string icon, string text, CairoFont font, Action<bool> onToggle, ElementBounds bounds, bool toggleable = false) : base(capi, text, font, bounds) { handler = onToggle; Toggleable = toggleable; }
        public void SetValue(bool on) => On = on;
        public void Toggle() { On = Toggleable ? !On : On; handler?.Invoke(On); }
        public override void OnMouseDownOnElement(ICoreClientAPI api, MouseEvent args) => Toggle();
    }

    public class GuiElementTextInput : GuiElementTextBase
    {
        public Action<string> OnTextChanged;
        public string placeholder;
        protected LoadedTexture highlightTexture;
        protected ElementBounds highlightBounds;
        public override bool Focusable => true;
        public GuiElementTextInput(ICoreClientAPI capi, ElementBounds bounds, Action<string> onTextChanged, CairoFont font) : base(capi, "", font, bounds) { OnTextChanged = onTextChanged; highlightTexture = new LoadedTexture(capi); }
        public override void ComposeElements(Context ctx, ImageSurface surface) => ComposeTextElements(ctx, surface);
        /// <summary>Draws the input's frame and text.</summary>
        public virtual void ComposeTextElements(Context ctx, ImageSurface surface) => base.ComposeElements(ctx, surface);
        public void SetValue(string text, bool setCaretPosToEnd = true) { this.text = text ?? ""; OnTextChanged?.Invoke(this.text); }
        public void SetPlaceHolderText(string text) => placeholder = text;
        /// <summary>
        /// This stub ignores the limit; the game's input refuses text longer than maxLength.
        /// </summary>
        public void SetMaxLength(int maxLength) { }
    }

    public class GuiElementNumberInput : GuiElementTextInput
    {
        /// <summary>Whole numbers only.</summary>
        public bool IntMode;
        public GuiElementNumberInput(ICoreClientAPI capi, ElementBounds bounds, Action<string> onTextChanged, CairoFont font) : base(capi, bounds, onTextChanged, font) { }
        public float GetValue() => float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : 0;
        public void SetValue(float value) => SetValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }
}
