// Stand-in for the host game's API.
using System;
using System.Text.RegularExpressions;
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    public enum EnumFloat { None, Left, Right, Inline }

    /// <summary>One piece of a rich text page (text, icon, spacing); the stand-in lays nothing out.</summary>
    public abstract class RichTextComponentBase
    {
        protected ICoreClientAPI api;
        public EnumFloat Float = EnumFloat.Inline;
        protected RichTextComponentBase(ICoreClientAPI api) { this.api = api; }

        /// <summary>The component's box on each line it spans, set by CalcBounds.</summary>
        public LineRectangled[] BoundsPerLine = new LineRectangled[0];
        public double PaddingLeft;
        public double PaddingRight;

        /// <summary>Places the component in the text flow after offsetX on line lineY.</summary>
        public virtual EnumCalcBoundsResult CalcBounds(TextFlowPath[] flowPath, double currentLineHeight, double offsetX, double lineY, out double nextOffsetX)
        {
            nextOffsetX = offsetX;
            return EnumCalcBoundsResult.Continue;
        }
        /// <summary>The flow section that holds the height y (the last one when none does).</summary>
        protected TextFlowPath GetCurrentFlowPathSection(TextFlowPath[] flowPath, double y)
        {
            foreach (var p in flowPath) if (p.Y1 <= y && y < p.Y2) return p;
            return flowPath.Length > 0 ? flowPath[flowPath.Length - 1] : null;
        }
        public virtual void ComposeElements(Cairo.Context ctx, Cairo.ImageSurface surface) { }
        public virtual void RenderInteractiveElements(float deltaTime, double renderX, double renderY, double renderZ) { }
        public virtual void OnMouseDown(MouseEvent args) { }
        public virtual void Dispose() { }
    }

    public enum EnumCalcBoundsResult { Continue, Nextline, Multiline }

    /// <summary>A horizontal band of a page that text may flow in, from X1 to X2 between heights Y1 and Y2.</summary>
    public class TextFlowPath
    {
        public double X1, Y1, X2, Y2;
        public TextFlowPath() { }
        public TextFlowPath(double x1, double y1, double x2, double y2) { X1 = x1; Y1 = y1; X2 = x2; Y2 = y2; }
    }

    /// <summary>A rectangle of a text line.</summary>
    public class LineRectangled
    {
        public double X, Y, Width, Height;
        public LineRectangled(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public bool PointInside(double x, double y) => x >= X && x < X + Width && y >= Y && y < Y + Height;
    }

    /// <summary>A component that shows item stacks, with the stack tooltip on hover; the stand-in draws nothing.</summary>
    public abstract class ItemstackComponentBase : RichTextComponentBase
    {
        protected ICoreClientAPI capi;
        protected ItemstackComponentBase(ICoreClientAPI capi) : base(capi) { this.capi = capi; }
        protected void RenderItemstackTooltip(ItemSlot slot, double renderX, double renderY, float dt) { }
    }

    public class RichTextComponent : RichTextComponentBase
    {
        public string DisplayText;
        public CairoFont Font;
        public RichTextComponent(ICoreClientAPI api, string displayText, CairoFont font) : base(api) { DisplayText = displayText; Font = font; }
    }

    /// <summary>Ends the floating row and adds a top margin.</summary>
    public class ClearFloatTextComponent : RichTextComponentBase
    {
        public float UnScaledMarginTop;
        public ClearFloatTextComponent(ICoreClientAPI api, float unScaleMarginTop = 0) : base(api) { UnScaledMarginTop = unScaleMarginTop; Float = EnumFloat.None; }
    }

    /// <summary>An item stack icon in the text.</summary>
    public class ItemstackTextComponent : RichTextComponentBase
    {
        public ItemStack Itemstack;
        public ItemstackTextComponent(ICoreClientAPI api, ItemStack itemstack, double unscaledSize, double rightSidePadding = 0, EnumFloat floatType = EnumFloat.Left, Action<ItemStack> onStackClicked = null) : base(api)
        {
            Itemstack = itemstack;
            Float = floatType;
        }
    }

    public static class VtmlUtil
    {
        /// <summary>The text of the markup with its tags taken out, as one text component.</summary>
        public static RichTextComponentBase[] Richtextify(ICoreClientAPI capi, string vtmlCode, CairoFont baseFont, Action<string> didClickLink = null)
            => new RichTextComponentBase[] { new RichTextComponent(capi, Regex.Replace(vtmlCode ?? "", "<[^>]*>", ""), baseFont) };
    }
}
