// Stand-in for the host game's API.
using Cairo;

namespace Vintagestory.API.Client
{
    /// <summary>
    /// Describes a text font (face, weight, size, colour, stroke, alignment, line height) that the
    /// chainable With methods change in place, returning the same instance. Text is measured by
    /// applying the font to a throwaway one-pixel Cairo surface: SetupContext feeds
    /// UnscaledFontsize to Cairo as it stands, and AutoBoxSize takes the width from the text's
    /// advance and the height from the size times the line-height multiplier times the number of
    /// lines.
    /// </summary>
    public class CairoFont
    {
        public double[] Color = (double[])GuiStyle.DialogDefaultTextColor.Clone();
        public string Fontname = GuiStyle.StandardFontName;
        public FontWeight FontWeight = FontWeight.Normal;
        public double UnscaledFontsize = 14;
        public EnumTextOrientation Orientation = EnumTextOrientation.Left;
        public double[] StrokeColor;
        public double StrokeWidth;
        public bool RenderTwice;
        public double LineHeightMultiplier = 1;

        public CairoFont() { }
        public CairoFont(double unscaledFontSize, string fontName) { UnscaledFontsize = unscaledFontSize; Fontname = fontName; }
        public CairoFont(double unscaledFontSize, string fontName, double[] color, double[] strokeColor = null) { UnscaledFontsize = unscaledFontSize; Fontname = fontName; Color = color; StrokeColor = strokeColor; }

        public static CairoFont WhiteSmallText() => new CairoFont(GuiStyle.SmallFontSize, GuiStyle.StandardFontName);
        public static CairoFont WhiteSmallishText() => new CairoFont(GuiStyle.SmallishFontSize, GuiStyle.StandardFontName);
        public static CairoFont WhiteMediumText() => new CairoFont(GuiStyle.SubNormalFontSize, GuiStyle.StandardFontName);
        public static CairoFont WhiteDetailText() => new CairoFont(GuiStyle.DetailFontSize, GuiStyle.StandardFontName);
        public static CairoFont ButtonText() => new CairoFont(GuiStyle.SmallishFontSize, GuiStyle.StandardFontName, (double[])GuiStyle.ButtonTextColor.Clone());
        public static CairoFont SmallButtonText(EnumButtonStyle style = EnumButtonStyle.Normal) => new CairoFont(GuiStyle.SmallFontSize, GuiStyle.StandardFontName, (double[])GuiStyle.ButtonTextColor.Clone());
        public static CairoFont TextInput() => new CairoFont(GuiStyle.SmallFontSize, GuiStyle.StandardFontName);

        public CairoFont WithColor(double[] color) { Color = (double[])color.Clone(); return this; }
        public CairoFont WithFont(string fontname) { Fontname = fontname; return this; }
        public CairoFont WithFontSize(float fontSize) { UnscaledFontsize = fontSize; return this; }
        public CairoFont WithWeight(FontWeight weight) { FontWeight = weight; return this; }
        public CairoFont WithOrientation(EnumTextOrientation orientation) { Orientation = orientation; return this; }
        public CairoFont WithStroke(double[] color, double width) { StrokeColor = color; StrokeWidth = width; return this; }
        public CairoFont WithRenderTwice() { RenderTwice = true; return this; }
        public CairoFont WithLineHeightMultiplier(double lineHeightMul) { LineHeightMultiplier = lineHeightMul; return this; }
        public CairoFont Clone() { var f = (CairoFont)MemberwiseClone(); f.Color = (double[])Color.Clone(); return f; }

        /// <summary>The font's ascent, descent and height at its size.</summary>
        public FontExtents GetFontExtents()
        {
            using var surface = new ImageSurface(Format.Argb32, 1, 1);
            using var ctx = new Context(surface);
            SetupContext(ctx);
            return ctx.FontExtents;
        }

        public void SetupContext(Context ctx)
        {
            ctx.SelectFontFace(Fontname, FontSlant.Normal, FontWeight);
            ctx.SetFontSize(UnscaledFontsize);
            ctx.SetSourceRGBA(Color[0], Color[1], Color[2], Color.Length > 3 ? Color[3] : 1);
        }

        /// <summary>Sizes the bounds to the text (one line when wrapping is off); with onlyGrow it never shrinks them.</summary>
        public void AutoBoxSize(string text, ElementBounds bounds, bool onlyGrow = false)
        {
            var ext = GetTextExtents(text);
            double w = ext.XAdvance, h = UnscaledFontsize * LineHeightMultiplier * System.Math.Max(1, (text ?? "").Split('\n').Length);
            bounds.fixedWidth = onlyGrow ? System.Math.Max(bounds.fixedWidth, w) : w;
            bounds.fixedHeight = onlyGrow ? System.Math.Max(bounds.fixedHeight, h) : h;
        }

        /// <summary>The size of the text in this font, measured by Cairo.</summary>
        public TextExtents GetTextExtents(string text)
        {
            using (var surface = new ImageSurface(Format.Argb32, 1, 1))
            using (var ctx = new Context(surface))
            {
                SetupContext(ctx);
                return ctx.TextExtents(text ?? "");
            }
        }
    }
}
