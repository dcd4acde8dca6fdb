// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;

namespace Vintagestory.API.Client
{
    /// <summary>Position and size of a GUI element, relative to its parent; CalcWorldBounds works out absolute values (on an 1280x800 screen).</summary>
    public class ElementBounds
    {
        public ElementBounds ParentBounds;
        public List<ElementBounds> ChildBounds = new List<ElementBounds>();
        public EnumDialogArea Alignment;
        public ElementSizing horizontalSizing, verticalSizing;
        public ElementSizing BothSizing { set { horizontalSizing = verticalSizing = value; } }
        public double fixedX, fixedY, fixedWidth, fixedHeight, fixedPaddingX, fixedPaddingY, fixedMarginX, fixedMarginY, fixedOffsetX, fixedOffsetY;
        public double percentX, percentY, percentWidth, percentHeight;
        public double absFixedX, absFixedY, absInnerWidth, absInnerHeight, absPaddingX, absPaddingY;
        public double absMarginX, absMarginY, absOffsetX, absOffsetY;
        /// <summary>True once CalcWorldBounds has run.</summary>
        public bool Initialized;
        public string Code;
        public bool IsDrawingSurface;

        public static ElementBounds Empty => Fixed(0, 0, 0, 0);
        public static ElementBounds Fill => new ElementBounds { horizontalSizing = ElementSizing.Percentual, verticalSizing = ElementSizing.Percentual, percentWidth = 1, percentHeight = 1 };
        public static ElementBounds FixedSize(double width, double height) => Fixed(0, 0, width, height);
        public static ElementBounds FixedSize(EnumDialogArea alignment, double width, double height) => Fixed(alignment, 0, 0, width, height);
        public static ElementBounds Fixed(double fixedX, double fixedY) => Fixed(fixedX, fixedY, 0, 0);
        public static ElementBounds Fixed(double fixedX, double fixedY, double fixedWidth, double fixedHeight) => new ElementBounds { fixedX = fixedX, fixedY = fixedY, fixedWidth = fixedWidth, fixedHeight = fixedHeight };
        public static ElementBounds Fixed(EnumDialogArea alignment, double fixedX, double fixedY, double fixedWidth, double fixedHeight) { var b = Fixed(fixedX, fixedY, fixedWidth, fixedHeight); b.Alignment = alignment; return b; }
        public static ElementBounds FixedPos(EnumDialogArea alignment, double fixedX, double fixedY) => Fixed(alignment, fixedX, fixedY, 0, 0);
        public static ElementBounds Percentual(EnumDialogArea alignment, double percentWidth, double percentHeight) => new ElementBounds { Alignment = alignment, horizontalSizing = ElementSizing.Percentual, verticalSizing = ElementSizing.Percentual, percentWidth = percentWidth, percentHeight = percentHeight };

        public double OuterWidth => absInnerWidth + 2 * absPaddingX;
        public double OuterHeight => absInnerHeight + 2 * absPaddingY;
        public int OuterWidthInt => (int)OuterWidth;
        public int OuterHeightInt => (int)OuterHeight;
        public double InnerWidth => absInnerWidth;
        public double InnerHeight => absInnerHeight;
        public double absX => absFixedX;
        public double absY => absFixedY;
        public double drawX => absFixedX + absPaddingX;
        public double drawY => absFixedY + absPaddingY;
        public double renderX => absFixedX;
        public double renderY => absFixedY;
        public double bgDrawX => absFixedX;
        public double bgDrawY => absFixedY;
        public double fixedOuterHeight => fixedHeight + 2 * fixedPaddingY;
        public double fixedOuterWidth => fixedWidth + 2 * fixedPaddingX;

        public ElementBounds WithAlignment(EnumDialogArea alignment) { Alignment = alignment; return this; }
        /// <summary>The size factor the bounds are drawn with.</summary>
        public double Scale = 1;
        public ElementBounds WithScale(double scale) { Scale = scale; return this; }
        public ElementBounds WithFixedPadding(double padding) { fixedPaddingX = fixedPaddingY = padding; return this; }
        public ElementBounds WithFixedPadding(double leftRight, double upDown) { fixedPaddingX = leftRight; fixedPaddingY = upDown; return this; }
        public ElementBounds WithFixedMargin(double margin) { fixedMarginX = fixedMarginY = margin; return this; }
        public ElementBounds WithFixedOffset(double offx, double offy) { fixedOffsetX += offx; fixedOffsetY += offy; return this; }
        public ElementBounds WithFixedAlignmentOffset(double x, double y) { fixedOffsetX = x; fixedOffsetY = y; return this; }
        public ElementBounds WithFixedPosition(double x, double y) { fixedX = x; fixedY = y; return this; }
        public ElementBounds WithFixedSize(double width, double height) { fixedWidth = width; fixedHeight = height; return this; }
        public ElementBounds WithFixedWidth(double width) { fixedWidth = width; return this; }
        public ElementBounds WithFixedX(double x) { fixedX = x; return this; }
        public ElementBounds WithFixedHeight(double height) { fixedHeight = height; return this; }
        public ElementBounds WithSizing(ElementSizing horizontal, ElementSizing vertical) { horizontalSizing = horizontal; verticalSizing = vertical; return this; }
        public ElementBounds WithSizing(ElementSizing sizing) => WithSizing(sizing, sizing);
        public ElementBounds FixedGrow(double width, double height) { fixedWidth += width; fixedHeight += height; return this; }
        public ElementBounds FixedGrow(double amount) => FixedGrow(amount, amount);
        public ElementBounds WithParent(ElementBounds parent) { ParentBounds = parent; return this; }
        public ElementBounds WithChild(ElementBounds child) { ChildBounds.Add(child); child.ParentBounds = this; return this; }
        public ElementBounds WithChildren(params ElementBounds[] children) { foreach (var c in children) WithChild(c); return this; }

        /// <summary>A copy of the bounds without its children.</summary>
        public ElementBounds FlatCopy() { var b = (ElementBounds)MemberwiseClone(); b.ChildBounds = new List<ElementBounds>(); return b; }
        public ElementBounds CopyOnlySize() => Fixed(0, 0, fixedWidth, fixedHeight);
        public ElementBounds BelowCopy(double fixedDeltaX = 0, double fixedDeltaY = 0, double fixedDeltaWidth = 0, double fixedDeltaHeight = 0)
        {
            var b = FlatCopy(); b.ChildBounds = new List<ElementBounds>();
            b.fixedX += fixedDeltaX; b.fixedY += fixedDeltaY + fixedHeight + 2 * fixedPaddingY; b.fixedWidth += fixedDeltaWidth; b.fixedHeight += fixedDeltaHeight;
            return b;
        }
        public ElementBounds RightCopy(double fixedDeltaX = 0, double fixedDeltaY = 0, double fixedDeltaWidth = 0, double fixedDeltaHeight = 0)
        {
            var b = FlatCopy(); b.ChildBounds = new List<ElementBounds>();
            b.fixedX += fixedDeltaX + fixedWidth + 2 * fixedPaddingX; b.fixedY += fixedDeltaY; b.fixedWidth += fixedDeltaWidth; b.fixedHeight += fixedDeltaHeight;
            return b;
        }
        public ElementBounds CopyOffsetedSibling(double fixedDeltaX = 0, double fixedDeltaY = 0, double fixedDeltaWidth = 0, double fixedDeltaHeight = 0)
        {
            var b = FlatCopy(); b.ChildBounds = new List<ElementBounds>();
            b.fixedX += fixedDeltaX; b.fixedY += fixedDeltaY; b.fixedWidth += fixedDeltaWidth; b.fixedHeight += fixedDeltaHeight;
            return b;
        }
        public ElementBounds FixedUnder(ElementBounds bounds, double spacing = 0) { fixedY += bounds.fixedY + bounds.fixedHeight + 2 * bounds.fixedPaddingY + spacing; return this; }
        public ElementBounds FixedRightOf(ElementBounds leftBounds, double leftSpacing = 0) { fixedX = leftBounds.fixedX + leftBounds.fixedWidth + 2 * leftBounds.fixedPaddingX + leftSpacing; return this; }
        public ElementBounds FixedLeftOf(ElementBounds rightBounds, double rightSpacing = 0) { fixedX = rightBounds.fixedX - fixedWidth - rightSpacing; return this; }
        public ElementBounds FixedAbove(ElementBounds bounds, double spacing = 0) { fixedY = bounds.fixedY - fixedHeight - spacing; return this; }
        public ElementBounds ForkBoundingParent(double leftSpacing = 0, double topSpacing = 0, double rightSpacing = 0, double bottomSpacing = 0)
        {
            var parent = new ElementBounds { Alignment = Alignment, fixedX = fixedX, fixedY = fixedY, fixedWidth = fixedWidth + leftSpacing + rightSpacing, fixedHeight = fixedHeight + topSpacing + bottomSpacing, ParentBounds = ParentBounds };
            fixedX = leftSpacing; fixedY = topSpacing; Alignment = EnumDialogArea.None;
            parent.WithChild(this);
            return parent;
        }
        public ElementBounds ForkChild() => ForkChildOffseted(0, 0, 0, 0);
        public ElementBounds ForkChildOffseted(double offx, double offy, double offw, double offh) { var c = Fixed(offx, offy, fixedWidth + offw, fixedHeight + offh); WithChild(c); return c; }
        public ElementBounds ForkContainingChild(double leftSpacing = 0, double topSpacing = 0, double rightSpacing = 0, double bottomSpacing = 0)
        {
            var c = Fixed(leftSpacing, topSpacing, fixedWidth - leftSpacing - rightSpacing, fixedHeight - topSpacing - bottomSpacing);
            WithChild(c);
            return c;
        }

        /// <summary>Works out absolute position and size from the parent (or the screen) and lays out the children.</summary>
        public virtual void CalcWorldBounds()
        {
            double pw = ParentBounds?.absInnerWidth ?? 1280, ph = ParentBounds?.absInnerHeight ?? 800;
            double px = ParentBounds == null ? 0 : ParentBounds.absFixedX + ParentBounds.absPaddingX;
            double py = ParentBounds == null ? 0 : ParentBounds.absFixedY + ParentBounds.absPaddingY;
            // Fixed sizes and paddings enter these sums as given, whereas the game first
            // multiplies them by its GUI scale.
            absPaddingX = fixedPaddingX; absPaddingY = fixedPaddingY;
            absInnerWidth = horizontalSizing == ElementSizing.Percentual ? pw * percentWidth - 2 * absPaddingX : fixedWidth;
            absInnerHeight = verticalSizing == ElementSizing.Percentual ? ph * percentHeight - 2 * absPaddingY : fixedHeight;
            if (horizontalSizing == ElementSizing.FitToChildren || verticalSizing == ElementSizing.FitToChildren)
            {
                foreach (var c in ChildBounds) { c.ParentBounds = this; c.CalcWorldBounds(); }
                if (horizontalSizing == ElementSizing.FitToChildren) absInnerWidth = ChildBounds.Select(c => c.fixedX + c.OuterWidth).DefaultIfEmpty(0).Max();
                if (verticalSizing == ElementSizing.FitToChildren) absInnerHeight = ChildBounds.Select(c => c.fixedY + c.OuterHeight).DefaultIfEmpty(0).Max();
            }
            double x = fixedX + fixedOffsetX, y = fixedY + fixedOffsetY;
            string a = Alignment.ToString();
            if (a.StartsWith("Center")) x += (pw - OuterWidth) / 2;
            else if (a.StartsWith("Right")) x += pw - OuterWidth;
            if (a.EndsWith("Middle")) y += (ph - OuterHeight) / 2;
            else if (a.EndsWith("Bottom")) y += ph - OuterHeight;
            absFixedX = px + x; absFixedY = py + y;
            Initialized = true;
            foreach (var c in ChildBounds) { c.ParentBounds = this; c.CalcWorldBounds(); }
        }

        /// <summary>Bounds are worked out anew on every Compose, so nothing is kept to mark here.</summary>
        public void MarkDirtyRecursive() { }

        /// <summary>The point relative to the bounds' top left, or null when it lies outside.</summary>
        public Vintagestory.API.MathTools.Vec2d PositionInside(int x, int y) => PointInside(x, y) ? new Vintagestory.API.MathTools.Vec2d(x - absFixedX, y - absFixedY) : null;

        public bool PointInside(double x, double y) => x >= absFixedX && y >= absFixedY && x < absFixedX + OuterWidth && y < absFixedY + OuterHeight;
    }

    public static class ElementStdBounds
    {
        public static ElementBounds AutosizedMainDialog => ElementBounds.Fixed(0, 0, 0, 0).WithAlignment(EnumDialogArea.CenterMiddle).WithFixedAlignmentOffset(0, 0).WithSizing(ElementSizing.FitToChildren);
        public static ElementBounds DialogBackground() => ElementBounds.Fill.WithFixedPadding(GuiStyle.ElementToDialogPadding).WithSizing(ElementSizing.FitToChildren);
        public static ElementBounds VerticalScrollbar(ElementBounds leftElement) => ElementBounds.Fixed(leftElement.fixedX + leftElement.fixedWidth + 3, leftElement.fixedY, 20, leftElement.fixedHeight);
        public static ElementBounds Slot(double x = 0, double y = 0) => ElementBounds.Fixed(x, y, GuiElementPassiveItemSlot.unscaledSlotSize, GuiElementPassiveItemSlot.unscaledSlotSize);
        public static ElementBounds SlotGrid(EnumDialogArea alignment, double x, double y, int cols, int rows) => ElementBounds.Fixed(alignment, x, y, cols * (GuiElementPassiveItemSlot.unscaledSlotSize + GuiElementItemSlotGridBase.unscaledSlotPadding), rows * (GuiElementPassiveItemSlot.unscaledSlotSize + GuiElementItemSlotGridBase.unscaledSlotPadding));
        public static ElementBounds Rowed(double heightPadding, double y, EnumDialogArea alignment = EnumDialogArea.None) => ElementBounds.Fixed(0, heightPadding + y * 35, 0, 30).WithAlignment(alignment);
        public static ElementBounds Statbar(EnumDialogArea alignment, double width) => ElementBounds.Fixed(alignment, 0, 0, width, 10);
        public static ElementBounds MenuButton(float rowIndex, EnumDialogArea alignment = EnumDialogArea.CenterFixed) => ElementBounds.Fixed(0, 82 + rowIndex * 43, 310, 30).WithAlignment(alignment);
    }
}
